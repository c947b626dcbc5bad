// One test a job, through the scenes as the player builds them; all but the first three need the
// server that server/start.sh starts. The engine's state is static, so the tests run one at a time.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading;
using Parse;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>
/// Every test loads its own scene, which unloads whatever the last test left. Time.time,
/// PlayerPrefs and ParseUser.CurrentUser are static and are never reset, so a test must set what it
/// relies on.
/// </summary>
public class Tests
{
	/// <summary>
	/// This is four folders up from the test binary's folder. The tests read the pattern CSV files
	/// and parse-server.log from there.
	/// </summary>
	static readonly string server = Path.Combine(AppContext.BaseDirectory, "../../../../server/");

	/// <summary>
	/// Runs before the first test touches Tests, so every request goes to the server named by the
	/// environment or the default.
	/// </summary>
	static Tests() => Player.Connect();

	// Frames of no game time, while the server answers.
	static void Until(Func<bool> done)
	{
		// Allows 500 tries about 10 ms apart, so a wait much longer than 5 s fails the test. Each
		// try runs a zero-second frame: scripts, coroutines and due timers still step, but
		// Time.time doesn't advance and no game time passes.
		for (int i = 0; !done(); i++)
		{
			Assert.True(i < 500, "timed out");
			Player.Frame(0f);
			Thread.Sleep(10);
		}
	}

	/// <summary>
	/// At the default of 0.25 s a frame, four frames are one second of game time.
	/// </summary>
	static void Step(int frames, float seconds = 0.25f)
	{
		for (int i = 0; i < frames; i++)
			Player.Frame(seconds);
	}

	// What the console shows from the click till it shows what is expected.
	static string Printed(Action click, string expected)
	{
		// Text setters, scene loads, sounds and OpenURL all print to the console, so swapping
		// Console.Out captures what the player would see. Restoring it in finally keeps a
		// timed-out wait from leaving later tests writing into this StringWriter.
		var was = Console.Out;
		var shown = new StringWriter();
		Console.SetOut(shown);
		try
		{
			click();
			Until(() => shown.ToString().Contains(expected));
		}
		finally
		{
			Console.SetOut(was);
		}
		return shown.ToString();
	}

	static UserManagement Account(string scene, string username, string email, string password)
	{
		// Any scene name but "game" builds the same UserManagement with its four Texts. Setting
		// them prints each one, as typing would.
		var account = (UserManagement)Player.Load(scene);
		account.username.text = username;
		account.email.text = email;
		account.password.text = password;
		return account;
	}

	static string SignUp()
	{
		// "u" plus 12 hex digits gives a lower-case name that is new on each run, so sign-ups
		// don't collide with users from earlier runs.
		var name = "u" + Guid.NewGuid().ToString("N")[..12];
		// The sign-up only counts once the console shows the switch to the main menu.
		Printed(Account("login-createuser", name, name + "@example.org", "secret").newUser, "scene mainmenu");
		return name;
	}

	// A new user's round at speed 0.9, where a frame of 0.25 s shows one bar, ready to play.
	static TimeSeries Round()
	{
		SignUp();
		PlayerPrefs.SetFloat("speed", 0.9f);
		var ts = (TimeSeries)Player.Load("game");
		// Only zero-second frames run here, so no bar has been shown when the caller starts
		// stepping.
		Until(() => ts.the_pl.text == "Done");
		return ts;
	}

	/// <summary>
	/// Blocks on the query's result, and returns at most the query's default of 100 rows.
	/// </summary>
	static ParseObject[] Rows() => ParseObject.GetQuery("trading_data").WhereEqualTo("username", ParseUser.CurrentUser.Username).FindAsync().Result.ToArray();

	// The current user's row once it shows the save.
	static ParseObject Saved(Func<ParseObject, bool> shows)
	{
		ParseObject row = null;
		// Every try sends a new query, so a save that lands late is still found.
		Until(() => (row = Rows().FirstOrDefault(shows)) != null);
		return row;
	}

	/// <summary>
	/// The fifth field of a data line is read as the bar's close.
	/// </summary>
	static float Close(TimeSeries ts, int bar) => float.Parse(ts.data[bar].Split(',')[4]);

	/// <summary>
	/// A million divided by the first bar's second field, which is read as its open. For example,
	/// an open of 50 gives 20000 shares.
	/// </summary>
	static float Shares(TimeSeries ts) => 1000000f / float.Parse(ts.data[0].Split(',')[1]);

	static TimeSeries Chart()
	{
		var ts = (TimeSeries)Player.Load("game");
		// An inactive object's behaviours are skipped by Engine.Frame, so the TimeSeries never
		// starts or updates. Copies of its prefabs are active and still tick.
		ts.gameObject.SetActive(false);
		return ts;
	}

	[Fact]
	public void SceneButtonsLoadTheirScenes()
	{
		// Each pair is a method of the scene's script and the scene it should load. The main menu
		// is rebuilt for every pair, because each click changes the scene.
		foreach (var (button, scene) in new[] { ("call_help_scene", "help"), ("call_create_user_scene", "login-createuser"), ("call_lost_password_scene", "login-forgotpw"), ("call_login_scene", "login"), ("call_settings_scene", "settings") })
		{
			var account = Player.Load("mainmenu");
			Printed(() => account.GetType().GetMethod(button).Invoke(account, null), "scene " + scene);
		}
	}

	[Fact]
	public void CandleSpansItsBarInItsColour()
	{
		var ts = Chart();
		Color Bar(float open, float close, int trend, bool multiColor)
		{
			ts.multiColorBars = multiColor;
			var candle = ((GameObject)UnityEngine.Object.Instantiate(ts.candlePrefab)).GetComponent<Candle>();
			// High 12 and low 8 stay fixed, so only the open, the close, the trend and the flag
			// pick the colour.
			candle.init(open, 12f, 8f, close, 100f, 3, 1f, ts, trend);
			return candle.body.GetComponent<Renderer>().material.color;
		}
		Assert.Equal(Color.black, Bar(11f, 9f, 1, false));
		Assert.Equal(Color.white, Bar(9f, 11f, 1, false));
		Assert.Equal(ts.plGreen, Bar(11f, 9f, 1, true));
		Assert.Equal(ts.plRed, Bar(9f, 11f, -1, true));
		Assert.Equal(Color.white, Bar(9f, 11f, 0, true));
		// At scale 2, the wick is centred at (12 + 8) / 2 × 2 = 20 and is 4 × 2 = 8 tall. The body
		// from 11 to 9 is also centred at 20 and is 2 × 2 = 4 tall.
		ts.pscale = 2f;
		var bar = ((GameObject)UnityEngine.Object.Instantiate(ts.candlePrefab)).GetComponent<Candle>();
		bar.init(11f, 12f, 8f, 9f, 100f, 3, 1f, ts, 0);
		Assert.Equal(new Vector3(3f, 20f, 0f), bar.transform.position);
		Assert.Equal(8f, bar.transform.localScale.y);
		Assert.Equal(new Vector3(3f, 20f, 0f), bar.body.transform.position);
		Assert.Equal(4f, bar.body.transform.localScale.y);
		ts.pscale = 4f;
		// One frame of Update at scale 4 must double both: the wick becomes 16 tall and the body's
		// centre moves to 40.
		Step(1);
		Assert.Equal(16f, bar.transform.localScale.y);
		Assert.Equal(40f, bar.body.transform.position.y);
	}

	[Fact]
	public void TradeTrackerGrowsToFullWidthAtThePriceScale()
	{
		var ts = Chart();
		ts.pscale = 2f;
		var tracker = ((GameObject)UnityEngine.Object.Instantiate(ts.tradeTrackerPrefab)).GetComponent<TradeTracker>();
		tracker.init(new Vector3(5f, 10f, 0f), true, ts.tradeTrackerGreen, ts.tradeTrackerRed, 30, ts);
		Assert.Equal(Vector3.zero, tracker.transform.localScale);
		// Four seconds of 0.02 s frames. The width is expected to reach 30 bars × scale 2 = 60,
		// and the height to follow the scale: 10 × 2 = 20, then 10 × 3 = 30.
		Step(200, 0.02f);
		Assert.Equal(60f, tracker.transform.localScale.x, 0.01f);
		Assert.Equal(new Vector3(15f, 20f, 0.4f), tracker.transform.position);
		ts.pscale = 3f;
		Step(1);
		Assert.Equal(30f, tracker.transform.position.y);
	}

	[Fact]
	public void CreateUserChecksItsInputAndMakesTheUser()
	{
		// The capital U makes the later log-in with name.ToLower() check that the username was
		// stored in lower case.
		var name = "U" + Guid.NewGuid().ToString("N")[..12];
		// "a@b" is expected to fail the email check, and "ab" the length check on usernames.
		var account = Account("login-createuser", name, "a@b", "secret");
		account.newUser();
		Until(() => account.error.text == "Invalid email entered.");
		account.email.text = name + "@example.org";
		account.username.text = "ab";
		account.newUser();
		Until(() => account.error.text == "Username is too short.");
		account.username.text = name;
		Printed(account.newUser, "scene mainmenu");
		// A new user's multiColorCandles field is expected to be saved as false.
		Assert.False(ParseUser.LogInAsync(name.ToLower(), "secret").Result.Get<bool>("multiColorCandles"));
		// A second sign-up with the same name must fail on the server.
		account = Account("login-createuser", name, name + "@example.org", "secret");
		account.newUser();
		Until(() => account.error.text == "Error creating user. . . ");
	}

	[Fact]
	public void LogInIgnoresCaseAndRefusesAWrongPassword()
	{
		var name = SignUp();
		// An upper-case name with a wrong password must fail. The same upper-case name with the
		// right password must then log in as the lower-case user.
		var account = Account("login", name.ToUpper(), "", "wrong");
		account.loginUser();
		Until(() => account.error.text == "Error logging in user . . . ");
		account.password.text = "secret";
		Printed(account.loginUser, "scene mainmenu");
		Assert.Equal(name, ParseUser.CurrentUser.Username);
	}

	[Fact]
	public void ResetPasswordMailsAKnownEmailOnly()
	{
		var name = SignUp();
		// This email belongs to no user, so the server refuses the reset.
		var account = Account("login-forgotpw", "", "not" + name + "@example.org", "");
		account.resetPassword();
		Until(() => account.error.text == "Error (email not found) . . .");
		account.email.text = name + "@example.org";
		Printed(account.resetPassword, "scene mainmenu");
		// Polls the server's log for the reset mail. The regex allows any lines between the
		// subject and the link that carries the token.
		Until(() => Regex.IsMatch(File.ReadAllText(server + "parse-server.log"), "mail to " + name + "@example.org: Password Reset.*\n(.*\n)*?http\\S+/request_password_reset\\?token=\\w+"));
	}

	[Fact]
	public void TermsAndPrivacyOpenTheirConfiguredPages()
	{
		var account = (UserManagement)Player.Load("login");
		// The trailing newline makes the match end with the URL, so a longer address would not
		// pass.
		Printed(account.call_terms_of_service, "open https://example.org/terms\n");
		Printed(account.call_privacy_policy, "open https://example.org/privacy\n");
	}

	[Fact]
	public void CompletionFormOpensWithTheUsersCodes()
	{
		var name = SignUp();
		var account = (UserManagement)Player.Load("mainmenu");
		// The completion link must carry the username and the user's objectId as its two codes.
		Printed(account.call_completion_form, "open https://example.org/completion?SQF_GAMER=" + name + "&SQF_COMPLETIONCODE=" + ParseUser.CurrentUser.ObjectId + "\n");
	}

	[Fact]
	public void RoundsTakeEachUntradedPatternThenNone()
	{
		var ts = Round();
		// One round must save one row. The row names its pattern's objectId and track, and the
		// round's lines, joined by newlines, must equal that pattern's CSV file.
		Until(() => Rows().Length == 1);
		var row = Rows()[0];
		var pattern = ParseObject.GetQuery("data").WhereEqualTo("ticker", row.Get<string>("ticker")).FirstAsync().Result;
		Assert.Equal(pattern.ObjectId, row.Get<string>("iddd"));
		Assert.Equal("Instinct", row.Get<string>("track"));
		Assert.Equal(File.ReadAllText(server + pattern.Get<string>("ticker") + ".csv"), string.Join("\n", ts.data));
		// A second round must pick the other pattern: exactly one of the two rows has a different
		// iddd.
		ts = (TimeSeries)Player.Load("game");
		Until(() => ts.the_pl.text == "Done");
		Until(() => Rows().Length == 2);
		Assert.Equal(1, Rows().Count(r => r.Get<string>("iddd") != pattern.ObjectId));
		ts = (TimeSeries)Player.Load("game");
		// With both patterns traded, the third round is expected to stay at the reading message.
		// The sleep gives the server time to answer before ten more frames run.
		Step(1, 0f);
		Thread.Sleep(1000);
		Step(10, 0f);
		Assert.Equal("Reading data . . . ", ts.the_pl.text);
		// A pattern that only this user sees, whose file the server doesn't have.
		var missing = new ParseObject("data");
		missing["track"] = "Instinct_GC";
		missing["ticker"] = "MISSING.20000101";
		missing["datafile"] = new { __type = "File", name = "missing.csv" };
		// Only the current user may read this pattern, so other tests' users never draw it.
		missing["ACL"] = new Dictionary<string, object> { [ParseUser.CurrentUser.ObjectId] = new { read = true } };
		missing.SaveAsync().Wait();
		ts = (TimeSeries)Player.Load("game");
		Until(() => ts.the_pl.text == "Error reading data . . . ");
		// A round whose data fail to load must save no row.
		Assert.Equal(2, Rows().Length);
		// No parse-server answers at this address, so the request fails. The finally block points
		// the client back for later tests.
		ParseClient.Initialize("trading", "http://localhost:9/parse");
		try
		{
			ts = (TimeSeries)Player.Load("game");
			Until(() => ts.the_pl.text == "Error reading data . . . ");
		}
		finally
		{
			Player.Connect();
		}
	}

	[Fact]
	public void BarsShowTheScoreAndSaveTheRow()
	{
		var ts = Round();
		// Nine bars are shown, at x from 0 to 8. For example, a file of 100 lines leaves 90 bars
		// and puts the slider at 9 / 99.
		Step(9);
		Assert.Equal(8f, ts.most_recent_candle.transform.position.x);
		Assert.Equal(Close(ts, 8) >= float.Parse(ts.data[8].Split(',')[1]) ? Color.white : Color.black, ts.most_recent_candle.GetComponent<Renderer>().material.color);
		Assert.Equal("Score : 0.00", ts.the_pl.text);
		Assert.Equal(Color.black, ts.the_pl.color);
		Assert.Equal("Flat", ts.the_position.text);
		Assert.Equal((ts.data.Length - 10).ToString(), ts.the_time.text);
		Assert.Equal(9f / (ts.data.Length - 1), ts.timeleft_slider.value);
		// 2 s of the round have passed.
		Saved(row => row.TryGetValue("completedGame", out bool done) && !done);
		// After three more bars, the test expects the buy to fill at bar 10's close and the score
		// to be marked at bar 11's close.
		ts.buy();
		Step(3);
		var pl = -(Shares(ts) * Close(ts, 10)) + Shares(ts) * Close(ts, 11);
		Assert.Equal("Score : " + pl.ToString("F2"), ts.the_pl.text);
		Assert.Equal(pl > 0f ? ts.plGreen : ts.plRed, ts.the_pl.color);
		Assert.Equal("Long", ts.the_position.text);
	}

	[Fact]
	public void BuyAndSellAlternateAndScoreTheRoundTrip()
	{
		var ts = Round();
		Step(2);
		ts.buy();
		// The repeated buy adds no trade, and only sell stays enabled while long.
		ts.buy();
		Step(3);
		Assert.False(ts.button_buy.interactable);
		Assert.True(ts.button_sell.interactable);
		var trade = Shares(ts) * (Close(ts, 6) - Close(ts, 3));
		var shown = Printed(ts.sell, "trade: ");
		Assert.Contains("trade: " + (trade > 0f ? "Won: " : "Lost: ") + trade.ToString("F0"), shown);
		Assert.Contains(trade > 0f ? "sound: won" : "sound: lost", shown);
		// Each entry is the bar of a fill and its side. The later sell from flat adds a new entry
		// at bar 8.
		Assert.Equal("|3,B|6,S", ts.trades);
		Step(2);
		ts.sell();
		Assert.Equal("|3,B|6,S|8,S", ts.trades);
	}

	[Fact]
	public void PauseStopsTheBarsAndTimeTillPressedAgain()
	{
		var ts = Round();
		Step(1);
		ts.pause();
		// While paused, frames still run but Time.time must stay put and no bar is shown.
		var time = Time.time;
		Step(5);
		Assert.Equal(time, Time.time);
		Assert.Equal((ts.data.Length - 2).ToString(), ts.the_time.text);
		ts.pause();
		Step(1);
		Assert.Equal((ts.data.Length - 3).ToString(), ts.the_time.text);
		// Restarting while paused lets the next round's time run.
		ts.pause();
		Printed(ts.reset, "scene login");
		ts = Round();
		Step(1);
		Assert.Equal((ts.data.Length - 2).ToString(), ts.the_time.text);
	}

	[Fact]
	public void ChangeViewCyclesTheMultiplier()
	{
		PlayerPrefs.SetFloat("mult", 1f);
		var ts = Round();
		Step(2);
		// Starting from a multiplier of 1, which is index 1, i runs from 2 so i % 4 gives the next
		// index each time: 2, 4, 0.5, then 1 again.
		for (int i = 2; i < 6; i++)
		{
			ts.ChangeView();
			Assert.Equal(new[] { 0.5f, 1f, 2f, 4f }[i % 4], PlayerPrefs.GetFloat("mult"));
			Assert.Equal(ts.ppscale * PlayerPrefs.GetFloat("mult"), ts.pscale);
			Assert.Equal(Enumerable.Range(0, 4).Select(b => b == i % 4 ? ts.c2 : ts.c1), ts.changeViewButtons.Select(b => b.color));
		}
	}

	[Fact]
	public void GameOverSavesTheRoundAndShowsTheSelfAssessment()
	{
		var ts = Round();
		ts.speed.value = 0.95f;
		ts.buy();
		// After the last bar, the self-assessment appears only some frames later, within eight
		// more.
		Assert.DoesNotContain("self-assessment shown", Printed(() => Step(ts.data.Length), "bars left: 0"));
		Printed(() => Step(8), "self-assessment shown");
		Assert.False(ts.button_buy.interactable || ts.button_sell.interactable);
		Assert.Equal(0.95f, PlayerPrefs.GetFloat("speed"));
		var last = ts.data.Length - 2;
		// The buy made before any bar is expected to fill at bar 1's close, and the round to be
		// scored at the second-to-last bar. The saved P&L may differ from this by up to 0.5.
		var pl = Shares(ts) * Close(ts, last) - Shares(ts) * Close(ts, 1);
		var row = Saved(r => r.TryGetValue("completedGame", out bool done) && done);
		Assert.Equal(pl, row.Get<float>("pl"), 0.5f);
		Assert.Equal(Shares(ts), row.Get<float>("vol"), 0.01f);
		// The recording's metadata prints as "key value" pairs joined by commas. The trade date is
		// the ticker's part after its dot.
		var recording = "tradedate " + row.Get<string>("ticker").Split('.')[1] + ", track Instinct, pl " + row.Get<float>("pl");
		Assert.Contains(recording, Printed(ts.everyplayshare, "share recording"));
		Assert.Contains(recording, Printed(ts.everyplayreplay, "replay recording"));
	}

	[Fact]
	public void SelfAssessmentIsSavedToTheRow()
	{
		var ts = Round();
		ts.skillSlider.value = 0.7f;
		ts.commentsInputField.text = "steady";
		Printed(ts.SubmitSelfAssessment, "scene mainmenu");
		Assert.Equal(0.7f, Saved(row => row.TryGetValue("comments_self_assess", out string comments) && comments == "steady").Get<float>("skill_self_assess"));
	}

	[Fact]
	public void ResetLoadsTheLogin()
	{
		// A game scene's reset is expected to load the login scene.
		Printed(((TimeSeries)Player.Load("game")).reset, "scene login");
	}
}
