// The Unity player's part for the game's scripts: builds each scene's objects in code, runs the
// frames in real time and turns typed lines into UI input.
using System;
using System.Collections.Concurrent;
using System.Diagnostics;
using System.Globalization;
using System.Linq;
using System.Threading;
using Parse;
using UnityEngine;
using UnityEngine.UI;

public static class Player
{
	/// <summary>
	/// The script of the scene that is loaded.
	/// </summary>
	public static MonoBehaviour script;

	static void Main()
	{
		Connect();
		Load("login");
		var lines = new BlockingCollection<string>();
		new Thread(() =>
		{
			for (string line; (line = Console.ReadLine()) != null;)
				lines.Add(line);
			lines.CompleteAdding();
		}) { IsBackground = true }.Start();
		var clock = Stopwatch.StartNew();
		double last = 0, hold = 0;
		while (!lines.IsCompleted || clock.Elapsed.TotalSeconds < hold)
		{
			Thread.Sleep(20);
			var now = clock.Elapsed.TotalSeconds;
			Frame((float)(now - last));
			last = now;
			if (now >= hold && lines.TryTake(out var line))
				hold = now + Apply(line);
		}
	}

	/// <summary>
	/// Points the Parse client at the server that server/config.js sets up.
	/// </summary>
	public static void Connect() => ParseClient.Initialize(Environment.GetEnvironmentVariable("PARSE_SERVER_APPLICATION_ID") ?? "trading", Environment.GetEnvironmentVariable("PARSE_SERVER_URL") ?? "http://localhost:1337/parse");

	/// <summary>
	/// Applies a typed line: FIELD TEXT types into a Text or sets a Slider, METHOD clicks its button,
	/// load SCENE loads a scene; returns how long the next line waits, for wait SECONDS.
	/// </summary>
	static double Apply(string line)
	{
		var words = line.Split(' ', 2);
		try
		{
			if (words[0] == "wait")
				return double.Parse(words[1], CultureInfo.InvariantCulture);
			if (words[0] == "load")
				Load(words[1]);
			else if (words.Length == 1)
				script.GetType().GetMethod(words[0]).Invoke(script, null);
			else
			{
				var field = script.GetType().GetField(words[0]).GetValue(script);
				if (field is Text text)
					text.text = words[1];
				else
					((Slider)field).value = float.Parse(words[1], CultureInfo.InvariantCulture);
			}
		}
		catch (Exception e)
		{
			Console.WriteLine("can't do '" + line + "': " + (e.InnerException ?? e).Message);
		}
		return 0;
	}

	/// <summary>
	/// Runs one frame, then builds the scene that Application.LoadLevel asked for.
	/// </summary>
	public static void Frame(float seconds)
	{
		Engine.Frame(seconds);
		if (Engine.next != null)
			Load(Engine.next);
	}

	/// <summary>
	/// Ends the scene that is loaded and builds the named one.
	/// </summary>
	public static MonoBehaviour Load(string scene)
	{
		Engine.Unload();
		Console.WriteLine("scene " + scene);
		return script = scene == "game" ? Game() : Account();
	}

	static T UI<T>(string name) where T : Component, new() => new GameObject(name).AddComponent<T>();

	// login, login-createuser, login-forgotpw, help, settings and mainmenu.
	static MonoBehaviour Account()
	{
		var account = UI<UserManagement>("account");
		account.username = UI<Text>("username");
		account.email = UI<Text>("email");
		account.password = UI<Text>("password");
		account.error = UI<Text>("error");
		return account;
	}

	static MonoBehaviour Game()
	{
		UI<Camera>("camera");
		var ts = UI<TimeSeries>("chart");
		ts.thetext = UI<Text>("text");
		ts.the_position = UI<Text>("position");
		ts.the_pl = UI<Text>("score");
		ts.the_time = UI<Text>("bars left");
		ts.pauseText = UI<Text>("pause text");
		ts.commentsInputField = UI<Text>("comments");
		ts.speed = UI<Slider>("speed");
		ts.scale_slider = UI<Slider>("scale");
		ts.timeleft_slider = UI<Slider>("time left");
		ts.skillSlider = UI<Slider>("skill");
		ts.improvementSlider = UI<Slider>("improvement");
		ts.button_buy = UI<Button>("buy");
		ts.button_sell = UI<Button>("sell");
		ts.pauseImage = UI<Image>("pause");
		ts.changeViewButtons = new[] { "view 0.5", "view 1", "view 2", "view 4" }.Select(UI<Image>).ToArray();
		ts.SelfAssessment = new GameObject("self-assessment");
		ts.everyplaypanel = new GameObject("everyplay");
		ts.buyEffectParticles = UI<ParticleSystem>("buy effect");
		ts.sellEffectParticles = UI<ParticleSystem>("sell effect");
		ts.plUpParticles = UI<ParticleSystem>("won effect");
		ts.plDownParticles = UI<ParticleSystem>("lost effect");
		ts.buyEffect = ts.buyEffectParticles.gameObject;
		ts.sellEffect = ts.sellEffectParticles.gameObject;
		ts.plUpEffect = ts.plUpParticles.gameObject;
		ts.plDownEffect = ts.plDownParticles.gameObject;
		ts.sounds = new[] { "opened", "lost", "won", "traded", "cheer" }.Select(UI<AudioSource>).ToArray();
		ts.plGreen = new Color(0.1f, 0.7f, 0.2f, 1f);
		ts.plRed = new Color(0.8f, 0.1f, 0.1f, 1f);
		ts.c1 = Color.white;
		ts.c2 = new Color(1f, 0.8f, 0.2f, 1f);
		ts.tradeTrackerGreen = new Material { color = ts.plGreen };
		ts.tradeTrackerRed = new Material { color = ts.plRed };
		ts.tradeTrackerGrizzay = new Material { color = new Color(0.5f, 0.5f, 0.5f, 1f) };

		var candle = UI<Candle>("candle");
		candle.gameObject.AddComponent<Renderer>();
		candle.body = UI<Renderer>("body").gameObject;
		candle.body.transform.SetParent(candle.transform);
		ts.candlePrefab = Engine.Asset(candle.gameObject);
		ts.arrow = Engine.Asset(new GameObject("arrow"));
		var tracker = UI<TradeTracker>("trade tracker");
		tracker.gameObject.AddComponent<Renderer>();
		tracker.leYellow = new Material { color = new Color(1f, 0.9f, 0f, 1f) };
		ts.tradeTrackerPrefab = Engine.Asset(tracker.gameObject);
		var score = UI<PLScore>("trade");
		score.pl = score.gameObject.AddComponent<Text>();
		ts.plScorePrefab = Engine.Asset(score.gameObject);
		return ts;
	}
}
