/*
 * Runs one round of a bar-by-bar trading game. Start reads the player's settings and launches the
 * Setup coroutine. Setup picks at random a price series this user has not yet traded, downloads
 * its comma-separated lines and creates a Parse session row. Once dataIsReady is set, Update
 * reveals one candle per time step, recomputes the marked-to-market score and saves the session
 * about every two seconds. buy and sell trade from data[index+1] and hold at most one fixed-size
 * position, drawing a TradeTracker at the entry price that is removed when the position closes.
 * When the bars run out, GameOver saves the final row and later shows the self-assessment panel,
 * whose submit saves again and returns to the menu.
 */
using UnityEngine;
using System.Collections;
using UnityEngine.UI;
using System.Collections.Generic;
using System.Threading.Tasks;
using Parse;

public class TimeSeries : MonoBehaviour{

	public Text thetext;
	
	public Color plGreen,plRed;
	public Material tradeTrackerGreen, tradeTrackerRed, tradeTrackerGrizzay;
	public GameObject candlePrefab;
	List<Candle> candles;
	/// <summary>
	/// Lines of the downloaded series. Columns 1 to 5 of each line are read as open, high, low,
	/// close and volume, and the last element is never played as a bar.
	/// </summary>
	public string[] data;
	public float pscale;
	public float ppscale;
	public GameObject everyplaypanel;

	/// <summary>
	/// Time the last bar was shown. Update adds a bar once more than secIncrements seconds have
	/// passed since then.
	/// </summary>
	float t;
	public float totaltime=8f,secIncrements=1f;
	/// <summary>
	/// View multiplier kept in PlayerPrefs. ChangeView cycles it through 0.5, 1, 2 and 4, and
	/// SetView turns it into pscale.
	/// </summary>
	float mult;

	/// <summary>
	/// Index of the next line Update will show. buy and sell price their trades from data[index+1].
	/// </summary>
	int index;
	public Text the_position,the_pl,the_time;
	public Slider speed,scale_slider,timeleft_slider;

	/// <summary>
	/// Dollar value of each trade. size_shr turns it into a fixed share count using the first bar's
	/// open.
	/// </summary>
	float size_usd=1000000f;
	public float direction=-1f,oldClose=-1f;

	public GameObject arrow,tradeTrackerPrefab,plScorePrefab;
	public Button button_buy,button_sell;
	public string trades;
	public string version;
	public GameObject most_recent_candle;

	public GameObject SelfAssessment;

	public GameObject buyEffect, sellEffect,plUpEffect,plDownEffect;
	public ParticleSystem sellEffectParticles,buyEffectParticles,plUpParticles,plDownParticles;

	public AudioSource[] sounds;

	public float difficulty;

	public Image pauseImage;
	public Text pauseText;
	string tracktype,ticker;

	bool gameOver;

	bool dataIsReady;

	private bool playSoundFX,playTradeFX,playPLFX;

	/// <summary>
	/// Running totals of shares and dollars bought (lng) and sold (sht). The position is long when
	/// lng_shr is greater than sht_shr, short when it is lower, and flat when they are equal.
	/// </summary>
	float lng_usd=0f,sht_usd=0f,lng_shr=0f,sht_shr=0f;
	float curr_p;
	float size_shr;

	float pl;

	/// <summary>
	/// Running extremes of the shown bars' highs and lows. Setup sets them to 10000 and 0 so that
	/// the first bar replaces both.
	/// </summary>
	float mmax,mmin;

	string experiment_id = "Tamsin";

	ParseObject currentGameSession;
	TradeTracker tradeTracker;

	public bool paused;

	public bool multiColorBars;

	public Slider skillSlider, improvementSlider;
	public Text commentsInputField;

	/// <summary>
	/// Open and close of the last shown bar, written by Update's TryParse and read to place this
	/// object. buy and sell use locals of the same names instead.
	/// </summary>
	float open,close;
	/// <summary>
	/// Best and worst score of the round, both starting at 0, saved as high and low.
	/// </summary>
	float highPL;
	float lowPL;

	public Image[] changeViewButtons;
	public Color c1 , c2;

	/// <summary>
	/// Close of the most recent trade, which Update uses to judge whether the open position is
	/// winning.
	/// </summary>
	float lastTradePrice;

	float lastDBWrite;

	float startTime;

	/// <summary>
	/// Toggles between stopped time (timeScale 0) and normal time, flipping the alpha of the pause
	/// image and text; Update also returns early while paused.
	/// </summary>
	public void pause()
	{
	if (!paused) {
			Time.timeScale = 0f;
			paused=true;
			pauseImage.color=new Color(pauseImage.color.r,pauseImage.color.g,pauseImage.color.b,0f);
			pauseText.color=new Color(pauseText.color.r,pauseText.color.g,pauseText.color.b,0f);
		}
		else {
			Time.timeScale=1f;
			paused=false;
			pauseImage.color=new Color(pauseImage.color.r,pauseImage.color.g,pauseImage.color.b,1f);
			pauseText.color=new Color(pauseText.color.r,pauseText.color.g,pauseText.color.b,1f);
		}
	}

	public void reset()
	{
		// Reloads the scene at build index 0, discarding all round state.
		Application.LoadLevel(0);
	}

	/// <summary>
	/// Unhooks the static Everyplay events so a reloaded scene does not leave handlers on a
	/// destroyed object, and restarts time that pause stopped.
	/// </summary>
	void OnDestroy() {
			
		Everyplay.RecordingStarted -= RecordingStarted;
		Everyplay.RecordingStopped -= RecordingStopped;
		Time.timeScale=1f;

	}

	void RecordingStarted() {
	}
	
	void RecordingStopped() {

	}

	void Start () 
	{
		// initialize Everyplay
		if(Application.platform == RuntimePlatform.IPhonePlayer || Application.platform == RuntimePlatform.Android){
			everyplaypanel.SetActive(true);
		}else{
			everyplaypanel.SetActive(false);
		}
		
		Everyplay.RecordingStarted += RecordingStarted;
		Everyplay.RecordingStopped += RecordingStopped;	
		
		Everyplay.StartRecording();
		
		
		SelfAssessment.SetActive(false);
		candles = new List<Candle>();
		dataIsReady=false;
		the_pl.text="Reading data . . . ";
		// A missing speed key reads as 0, which Update turns into the slowest pace: 60 seconds for
		// the whole series.
		speed.value=PlayerPrefs.GetFloat("speed");

		

		// Each flag is stored as 1 to turn an effect off, so a missing key (default 0) leaves the
		// effect on.
		playSoundFX=PlayerPrefs.GetInt("muteSounds",0)==0;
		playTradeFX=PlayerPrefs.GetInt("killTradeFX",0)==0;
		playPLFX=PlayerPrefs.GetInt("bKillPLFX",0)==0;

		version=PlayerPrefs.GetString("version",string.Empty);
		mult =PlayerPrefs.GetFloat("mult",1f);
		// Runs after mult is loaded so the highlighted view button matches the saved multiplier.
		SetView();
		if (playSoundFX) sounds[4].Play();
		// Setup runs as a coroutine so the Parse query and the download can be polled across
		// frames without blocking.
		StartCoroutine(Setup());
	}

	IEnumerator Setup()
	{
		ParseUser.CurrentUser.TryGetValue<bool>("multiColorCandles", out multiColorBars);

		// find out which patterns this user has already traded
		tracktype="Instinct";
		// Collects up to 1000 session rows this user saved on this track; their iddd fields hold
		// the ids of patterns already played.
		var patternsAlreadyTraded =ParseObject.GetQuery("trading_data")
			.WhereEqualTo("username", ParseUser.CurrentUser.Username)
				.WhereEqualTo("track", tracktype)
				.Limit (1000);
		// find out what the next game to play should be
		var nextPatternToTrade = ParseObject.GetQuery("data").WhereEqualTo("track","Instinct_GC")
			.WhereDoesNotMatchesKeyInQuery("objectId","iddd",patternsAlreadyTraded);
		// Candidates are patterns on track Instinct_GC whose objectId matches no iddd in that
		// query. The task is polled once per frame because the coroutine cannot await it.
		Task<IEnumerable<ParseObject>> findTask=nextPatternToTrade.FindAsync();
		while(!findTask.IsCompleted)
		{
			yield return null;
		}
		// A failed or cancelled query shows an error and leaves dataIsReady false, so Update keeps
		// returning early and the round never starts.
		if(findTask.IsFaulted || findTask.IsCanceled)
		{
			the_pl.text="Error reading data . . . ";
		}else{
		

		IEnumerable<ParseObject> results=findTask.Result;
			int length=0;
			foreach(ParseObject p in results)
			{
				length++;
			}

			// Random.Range with int bounds excludes the upper bound, so 3 results give 0, 1 or 2.
			// With no results the loop below never runs and the round never starts.
			int stoppage=Random.Range(0,length);

			length=0;

			foreach(ParseObject p in results)
			{	
				if(length==stoppage)
				{
					// figure out the ticker
					if(tracktype=="Instinct")
					{
						// Keeps the second dot-separated part, so A.B becomes B.
						ticker=p.Get<string>("ticker").Split('.')[1];
					}else{
						ticker=p.Get<string>("ticker");
					}
				
				// get the data file associated with this selected pattern
				ParseFile leUrl = p.Get<ParseFile>("datafile");
				WWW urlRequest = new WWW(leUrl.Url.ToString());
				
				// Yielding the WWW resumes the coroutine when the download finishes or fails.
				yield return urlRequest;
				
				// A failed download saves no session row, so the pattern stays untraded.
				if(urlRequest.error!=null)
				{
					the_pl.text="Error reading data . . . ";
					yield break;
				}

				string leText=urlRequest.text;
				
				// record the new game being played . . .
				currentGameSession=new ParseObject("trading_data");
				// iddd links this session to the pattern, which is what excludes the pattern from
				// this user's later queries.
				currentGameSession["iddd"]=p.ObjectId;
				currentGameSession["username"]=ParseUser.CurrentUser.Username;

				currentGameSession["ticker"]=p.Get<string>("ticker");
				currentGameSession["track"]=tracktype;
				currentGameSession["trades"]=string.Empty;
				currentGameSession["pl"]=0f;
				currentGameSession["dvol"]=0f;
				currentGameSession["vol"]=0f;
				currentGameSession["version"]=version;
				currentGameSession["experimentID"]=experiment_id;
				
				// The save is not waited on; later writes reuse the same object.
				Task saveTask=currentGameSession.SaveAsync();
				
				
				// process the data
				data=leText.Split('\n');
					mmin=10000f;mmax=0f;
					if(tracktype=="Instinct")
					{
						float f1;
						// Reads the first line's open. With a price of 50, size_shr is 1000000/50
						// = 20000 shares and pscale becomes 0.005*20000 = 100.
						if(float.TryParse(data[0].Split(',')[1],out f1))
						{
							ppscale=f1*0.1f;
							pscale=ppscale*mult;
							size_shr=size_usd/f1;

							float heightof1kinmeters=5f;
							pscale=(heightof1kinmeters/1000f)*size_shr;
						}
					}
					else{
					for(int i=0;i<data.Length-1;i++)
					{
						float close;
						if(float.TryParse(data[i].Split(',')[1],out close))
						{
							mmax=close>mmax ? close : mmax;
							mmin=close<mmin ? close : mmin;
						}
					}
					pscale=25f/(mmax-mmin);
					}
    				
				the_pl.text="Done";

					t=Time.time;
					index=0;
					trades=string.Empty;
					gameOver=false;
					
					
					// Set last, so Update starts showing bars only after every field above is in
					// place.
					dataIsReady=true;

					startTime=Time.time;
					break;
				}
				length++;
			}

		} 

	}


	/// <summary>
	/// Allowed only when flat or short. From flat it opens a long and a tracker at the entry; from
	/// short it closes the position, shows the result and flashes a grey tracker.
	/// </summary>
	public void buy()
	{
		// The traded line must be a playable bar, which excludes the last element of data.
		if(index+1<data.Length-1)
		{
			string[] temp =data[index+1].Split(',');
			float open,low,high,close;
			if(float.TryParse(temp[1],out open) && float.TryParse(temp[2],out high) && float.TryParse(temp[3],out low) && float.TryParse(temp[4],out close) && lng_shr<=sht_shr)
			{
				if(playTradeFX) 
				{
					buyEffect.SetActive(true);
					buyEffectParticles.Stop();
					buyEffect.transform.position=new Vector3(index+1,pscale*(open+close)*0.5f,-2.5f);
					buyEffectParticles.Play(true);
				}
			
				lastTradePrice=close;
				
				
				GameObject g =(GameObject)Instantiate(arrow);
				g.transform.localScale=new Vector3(3f,3f,3f);
				// Lowers the arrow by its own y scale of 3 so it sits below the close.
				g.transform.position=new Vector3(index+1,pscale*close-g.transform.localScale.y,-1.5f);
			
					lng_shr+=size_shr;
					lng_usd+=size_shr*close;
				
				// Appends entries as |bar,side, so a buy at bar 5 and then a sell at bar 9 give
				// |5,B|9,S.
				trades+="|"+(index+1)+",B";

				if(playSoundFX) 
					sounds[3].Play();

					// Unity compares a destroyed object equal to null, so the first trade after a
					// closed position opens a new tracker.
					if(tradeTracker==null)
					{
						//zero point reporting goes here
						tradeTracker =((GameObject)Instantiate(tradeTrackerPrefab)).GetComponent<TradeTracker>();
						tradeTracker.init(new Vector3(index+1,close,0f),true,tradeTrackerGreen,tradeTrackerRed,data.Length-1,this);
						if(playSoundFX) 
							sounds[0].Play();

					}else
					{
					// pl reporting goes here
						float trade_result=size_shr*(tradeTracker.startPoint.y-close);
					
					// Closing a short scores size_shr*(entry - close): 20000 shares shorted at 50
					// and bought at 48 win 40000. A result of zero shows as Lost: 0.
					PLScore plScore=((GameObject)Instantiate(plScorePrefab)).GetComponent<PLScore>();
					plScore.gameObject.transform.position=new Vector3(index,close*pscale,-2f);
					plScore.pl.text=trade_result > 0f ? "Won: "+trade_result.ToString("F0") : "Lost: "+trade_result.ToString("F0");
					Destroy(plScore.gameObject,4f);
						
					if(trade_result > 0)
					{
						if(playPLFX) 						
						{
							plUpEffect.SetActive(true);
							plUpParticles.Stop();
							plUpEffect.transform.position=new Vector3(index+1,close*pscale,0);
							plUpParticles.Play(true);
						}
						if(playSoundFX) 
							sounds[2].Play();
							// Wins above 10000 play an extra sound.
							if(trade_result > 10000f && playSoundFX) sounds[4].Play();

					}else if(trade_result < 0 )
					{
						
						if(playPLFX) 
						{
							plDownEffect.SetActive(true);
							plDownParticles.Stop();
							plDownEffect.transform.position=new Vector3(index+1,close*pscale,0);
							plDownParticles.Play(true);
				
						}
						if(playSoundFX) 
							sounds[1].Play();
					}

						// Removes the position's marker; the grey tracker created next lasts only
						// half a second at the exit.
						Destroy(tradeTracker.gameObject);
						

						//reset point of reporting
						TradeTracker tt=((GameObject)Instantiate(tradeTrackerPrefab)).GetComponent<TradeTracker>();
						tt.init(new Vector3(index+1,close,0f),true,tradeTrackerGrizzay,tradeTrackerGrizzay,data.Length-1,this);
						Destroy(tt.gameObject,0.5f);
					}

				
			}
		}
}


	/// <summary>
	/// Mirror of buy, allowed when flat or long. It opens a short from flat or closes a long,
	/// scoring size_shr*(close - entry).
	/// </summary>
	public void sell()
	{
		if(index+1<data.Length-1)
		{
			string[] temp =data[index+1].Split(',');

			float open,low,high,close;
			
			if(float.TryParse(temp[1],out open) && float.TryParse(temp[2],out high) && float.TryParse(temp[3],out low) && float.TryParse(temp[4],out close) && lng_shr>=sht_shr)
			{
				if(playTradeFX) 
				{
					sellEffect.SetActive(true);
					sellEffectParticles.Stop();
					sellEffect.transform.position=new Vector3(index+1,pscale*(open+close)*0.5f,-2.5f);
					sellEffectParticles.Play(true);
				}
				
				lastTradePrice=close;

				GameObject g =(GameObject)Instantiate(arrow);
				// The negative y scale flips the arrow, and subtracting -3 raises it above the
				// close.
				g.transform.localScale=new Vector3(3f,-3f,3f);
				g.transform.position=new Vector3(index+1,pscale*close-g.transform.localScale.y,-1.5f);
				
				sht_shr+=size_shr;
				sht_usd+=size_shr*close;

				trades+="|"+(index+1)+",S";

				if(playSoundFX) 
					sounds[3].Play();
					
				if(tradeTracker==null)
				{
					//zero point reporting goes here
					tradeTracker =((GameObject)Instantiate(tradeTrackerPrefab)).GetComponent<TradeTracker>();
					tradeTracker.init(new Vector3(index+1,close,0f),false,tradeTrackerGreen,tradeTrackerRed,data.Length-1,this);
					

					if(playSoundFX) 
						sounds[0].Play();
					
				}else
				{
					// pl reporting goes here
					float trade_result=size_shr*(close-tradeTracker.startPoint.y);
					
					PLScore plScore=((GameObject)Instantiate(plScorePrefab)).GetComponent<PLScore>();
					plScore.gameObject.transform.position=new Vector3(index,close*pscale,-2f);
					
					plScore.pl.text=trade_result > 0f ? "Won: "+trade_result.ToString("F0") : "Lost: "+trade_result.ToString("F0");
					
					Destroy(plScore.gameObject,4f);
						
					if(trade_result > 0)
					{
						
						if(playPLFX) 						
						{
							plUpEffect.SetActive(true);
							plUpParticles.Stop();
							plUpEffect.transform.position=new Vector3(index+1,close*pscale,0);
							plUpParticles.Play(true);
						}
						
						if(playSoundFX) 
							sounds[2].Play();
							if(trade_result > 10000f && playSoundFX) sounds[4].Play();

					}else if(trade_result < 0 )
					{
						
						if(playPLFX) 
						{
							plDownEffect.SetActive(true);
							plDownParticles.Stop();
							plDownEffect.transform.position=new Vector3(index+1,close*pscale,0);
							plDownParticles.Play(true);
						}
						
						if(playSoundFX) 
							sounds[1].Play();
					}
					Destroy(tradeTracker.gameObject);
					
					TradeTracker tt =((GameObject)Instantiate(tradeTrackerPrefab)).GetComponent<TradeTracker>();
					tt.init(new Vector3(index+1,close,0f),false,tradeTrackerGrizzay,tradeTrackerGrizzay,data.Length-1,this);
					Destroy(tt.gameObject,0.5f);
				}
			}

		}
	}


	public void everyplayshare() {		
		Everyplay.ShowSharingModal();
	}
	
	public void everyplayreplay() {		
		Everyplay.PlayLastRecording();
	}

	
	void TempSaveProgress()
	{
		
	}

	void GameOver()
	{
		// Clearing this stops Update before the final totals are written with completedGame true;
		// dvol is total dollars traded and vol is total shares traded.
		dataIsReady=false;
		
		currentGameSession["trades"]=trades;
			currentGameSession["pl"]=pl;
			currentGameSession["dvol"]=sht_usd+lng_usd;
			currentGameSession["vol"]=lng_shr+sht_shr;
			currentGameSession["high"]=highPL;
			currentGameSession["low"]=lowPL;
			currentGameSession["speed"]=speed.value;
			currentGameSession["soundFX"]=playSoundFX;
			currentGameSession["plFX"]=playPLFX;
			currentGameSession["tradeFX"]=playTradeFX;
			currentGameSession["viewMult"]=mult;
			currentGameSession["totalTime"]=Time.time-startTime;
			currentGameSession["completedGame"]=true;
			currentGameSession.SaveAsync();

		

		button_buy.interactable=false;
		button_sell.interactable=false;

		// Keeps the chosen speed for the next round's Start.
		PlayerPrefs.SetFloat("speed",speed.value);

		// Invoke runs on scaled time, so pausing during these 2 seconds delays the panel.
		Invoke("ActivateSelfAssessment",2f);
	}
	void ActivateSelfAssessment()
	{
		
		Everyplay.StopRecording();
		// The ticker is sent under the tradedate key.
		Everyplay.SetMetadata( "tradedate", ticker );
		Everyplay.SetMetadata( "track", tracktype );
		Everyplay.SetMetadata( "pl", pl );
		
		SelfAssessment.SetActive(true);
	}
	
	public void SubmitSelfAssessment()
	{
		currentGameSession["skill_self_assess"]=skillSlider.value;
		currentGameSession["comments_self_assess"]=commentsInputField.text;
		
		// The save is started and the scene changes without waiting for it.
		currentGameSession.SaveAsync();
		
		
		Application.LoadLevel("mainmenu");
	}


	/// <summary>
	/// Paints every view button c1, then marks the button for mult in c2 in the order 0.5, 1, 2, 4;
	/// any other value leaves none marked. It then derives pscale from ppscale.
	/// </summary>
	public void SetView()
	{
		
		for(int i=0;i< changeViewButtons.Length;i++)
		{
			changeViewButtons[i].color=c1;
		}


		if(mult==0.5f)
		{
			changeViewButtons[0].color=c2;
		}else if(mult==1f)
		{
			changeViewButtons[1].color=c2;
		}
		else if(mult==2f)
		{
			changeViewButtons[2].color=c2;
		}
		else if(mult==4f)
		{
			changeViewButtons[3].color=c2;
		}

		pscale=ppscale*mult;
		Debug.Log("mult: "+mult);

	}
	
	public void ChangeView()
	{
		// Any value outside the cycle falls back to 0.5.
		if(mult==0.5f)
		{
			mult=1f;
		}else if(mult==1f)
		{
			mult=2f;
		}
		else if(mult==2f)
		{
			mult=4f;
		}else{
			mult=0.5f;
		}

		PlayerPrefs.SetFloat("mult",mult);
		SetView();
	}

	void Update()
	{
		if(!dataIsReady)
		
			return;
		if(paused)
			return;

		// Keeps this object at the vertical middle of the latest bar; on the first bar the camera is
		// also placed from this position.
		transform.position=new Vector3(index,0.5f*pscale*(open+close),0f);

	
			// Speed 0 gives 60 seconds for the series and speed 1 gives 0. With speed 0.5 and 121
			// lines, each bar waits 30/121, about 0.25 seconds.
			totaltime=(1f-speed.value)*60f;
			secIncrements=totaltime/data.Length;

			if(Time.time-t>secIncrements )
				{
					// Shows only the buttons that can trade: buy when flat or short, sell when
					// flat or long, and both when flat.
					button_buy.interactable=lng_shr<=sht_shr;
					button_buy.transform.gameObject.SetActive((lng_shr<=sht_shr));
					button_sell.interactable=sht_shr<=lng_shr;
					button_sell.transform.gameObject.SetActive((sht_shr<=lng_shr));
					t=Time.time;
						if(index<data.Length-1)
						{	
							Candle c =((GameObject)Instantiate(candlePrefab)).GetComponent<Candle>();
							
							float  high,low,vol;
							string[] temp =data[index].Split(',');
							// open and close here are the fields, so a line that fails to parse
							// keeps the previous bar's values. Its candle is still instantiated
							// but not initialised.
							if(float.TryParse(temp[1],out open) && float.TryParse(temp[2],out high) && float.TryParse(temp[3],out low) && float.TryParse(temp[4],out close) && float.TryParse(temp[5],out vol))
							{
								int trend;

								// trend is 1 when the open position is in profit against
								// lastTradePrice, -1 when it is not, and 0 when flat. A long at 50
								// with a close of 51 gives 1.
								if(lng_shr>sht_shr)
								{
									if(close > lastTradePrice)
									{
										trend=1;

									}else{
										trend=-1;
									}
								}else if(lng_shr<sht_shr)
								{
									if(close < lastTradePrice)
									{
										trend=1;

									}else{
										trend=-1;
									}
								}else{
									trend=0;
								}

								
								c.init(open,high,low,close,vol,index,secIncrements,this,trend);
								
								mmax=high>mmax ? high : mmax;
								mmin=low<mmin ? low : mmin;

								// Highs up to 52 and lows down to 48 give 30/4 = 7.5. pscale picks
								// up this value only when SetView runs.
								ppscale=30f/(mmax-mmin);

								most_recent_candle=c.body;

								if(index==0) //zero the camera on y and position on x
								{
									Camera.main.transform.position=transform.position+(-50f*Vector3.forward);
									// Fixes the share size from the first bar's open, replacing
									// the value Setup derived.
									size_shr=size_usd/open;
								}


								// Saves at most once every two seconds with completedGame false,
								// so an abandoned round still leaves a partial row.
								if(lastDBWrite+2f<Time.time)
								{
									lastDBWrite=Time.time;


									currentGameSession["trades"]=trades;
									currentGameSession["pl"]=pl;
									currentGameSession["dvol"]=sht_usd+lng_usd;
									currentGameSession["vol"]=lng_shr+sht_shr;
									currentGameSession["high"]=highPL;
									currentGameSession["low"]=lowPL;
									currentGameSession["speed"]=speed.value;
									currentGameSession["soundFX"]=playSoundFX;
									currentGameSession["plFX"]=playPLFX;
									currentGameSession["tradeFX"]=playTradeFX;
									currentGameSession["viewMult"]=mult;
									currentGameSession["totalTime"]=Time.time-startTime;
									currentGameSession["completedGame"]=false;
									currentGameSession.SaveAsync();
								}
							}

							index++;

							// Marks the position to the latest close. Buying 20000 shares at 50
							// sets lng_usd to 1000000, and a close of 51 gives 0 - 1000000 +
							// 20000*51 = 20000.
							pl=sht_usd-lng_usd+(lng_shr-sht_shr)*close;

							if(pl>highPL)
								highPL=pl;
							if(pl<lowPL)
								lowPL=pl;

						the_pl.text="Score : "+pl.ToString("F2");
						the_pl.color= pl>0f ? plGreen : pl<0f ? plRed : Color.black;

						the_position.text=lng_shr>sht_shr ? "Long" : lng_shr<sht_shr ? "Short" : "Flat";

						// Number of bars left to play.
						the_time.text=(data.Length-1-index).ToString();

						// Reaches 1 after the last playable bar.
						timeleft_slider.value=((float)index)/((float)data.Length-1);
					
					}

						


				}

		if(index >= data.Length-1 && !gameOver)
			{ 
				// This flag makes GameOver run only once, even though this check runs every frame.
				gameOver=true;
				GameOver();
			}


	}///update

}///class
