// Shared set-up for the tests: a fresh save folder and engine per test, the example's scene builders,
// the song server (or a closed port, so that the game's server name fails at once), and a player's
// ways of acting: frames, taps, swipes, and reading texts.
using System;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.Sockets;
using System.Reflection;
using TMPro;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

public abstract class GameTest : IDisposable
{
	static readonly string root = Program.Root(AppContext.BaseDirectory);
	readonly IWebProxy oldProxy = HttpClient.DefaultProxy;
	readonly string save = Directory.CreateTempSubdirectory("game-test-").FullName;
	readonly int port = FreePort();
	SongServer server;

	protected GameTest()
	{
		CultureInfo.CurrentCulture = CultureInfo.InvariantCulture;
		HttpClient.DefaultProxy = new WebProxy("http://127.0.0.1:" + port);
		Restart();
	}

	// The song server answers from now on (or stops); without it the game's server name leads to a
	// closed port.
	protected void Online(bool on = true)
	{
		if (on) (server = new SongServer()).Start(port);
		else server?.Stop();
	}

	public void Dispose()
	{
		EngineHost.Reset();
		server?.Stop();
		HttpClient.DefaultProxy = oldProxy;
		Directory.Delete(save, true);
	}

	static int FreePort()
	{
		var l = new TcpListener(IPAddress.Loopback, 0);
		l.Start();
		int port = ((IPEndPoint)l.LocalEndpoint).Port;
		l.Stop();
		return port;
	}

	// A fresh start of the app on the same save: the engine and the menu's per-process counters
	// (private statics that only a new process clears) start over.
	protected void Restart()
	{
		EngineHost.Reset();
		foreach (var (f, v) in new (string, object)[] { ("isFirstRun", true), ("runCounter", 0), ("cheatCounter", 0) })
			typeof(MainMenu).GetField(f, BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, v);
		MainMenu.crumbs.Clear();
		EngineHost.SetPaths(Path.Combine(root, "src"), save);
		Scenes.Register();
	}

	protected void Boot(float seconds = 3)
	{
		EngineHost.LoadScene("boot");
		Wait(seconds);
	}

	// Boots and leaves the first run's intro for the song carousel.
	protected void Menu()
	{
		Boot();
		if (Active("PlayButton")) Click("PlayButton");
		Wait(1);
	}

	protected static void Wait(float seconds)
	{
		for (int n = (int)Math.Round(seconds * 60); n > 0; n--) EngineHost.Frame(1f / 60);
	}

	protected static string Scene => SceneManager.GetActiveScene().name;

	// An object by name, optionally under an ancestor of the given name; active ones first.
	protected static GameObject Find(string name, string under = null) =>
		EngineHost.Objects.Where(o => o.name == name && (under == null || Ancestors(o).Any(a => a.name == under)))
			.OrderBy(o => o.activeInHierarchy ? 0 : 1).FirstOrDefault();

	static System.Collections.Generic.IEnumerable<Transform> Ancestors(GameObject o)
	{
		for (var t = o.transform.parent; t != null; t = t.parent) yield return t;
	}

	protected static bool Active(string name, string under = null) => Find(name, under)?.activeInHierarchy == true;

	protected static void Click(string name, string under = null)
	{
		var g = Find(name, under);
		Assert.True(g != null && g.activeInHierarchy, name + " is not shown");
		EngineHost.Click(g);
	}

	protected static void Tap(string name)
	{
		Assert.True(Active(name), name + " is not shown");
		Program.Run("tap " + name);
	}

	protected static string Text(string name, string under = null)
	{
		var g = Find(name, under);
		return g.GetComponent<TMP_Text>()?.text ?? g.GetComponent<Text>()?.text;
	}

	// Sets a Scrollbar, Toggle or InputField as a player would, firing its change handler.
	protected static void Set(string name, string value)
	{
		var g = Find(name);
		if (g.GetComponent<Scrollbar>() is Scrollbar s) s.value = float.Parse(value);
		else if (g.GetComponent<Toggle>() is Toggle t) t.isOn = bool.Parse(value);
		else
		{
			var f = g.GetComponent<InputField>();
			f.text = value;
			f.onEndEdit.Invoke(value);
		}
	}

	protected static T Get<T>(string name) where T : Component => Find(name).GetComponent<T>();

	// A drag of 600 px to the left over three frames: the carousel moves on to the next card.
	protected static void SwipeLeft()
	{
		Program.Run("swipe left");
		Wait(0.6f);
	}

	// Expands the card in front of the carousel and waits for its buttons.
	protected static void Expand(string card)
	{
		Click(card);
		Wait(1.2f);
	}

	// Taps, in turn, every note still on the track.
	protected static void TapAllNotes()
	{
		for (int i = 0; i < 100; i++)
			if (Active("note_" + i))
			{
				Tap("note_" + i);
				Wait(0.1f);
			}
	}

	protected static int Coins => PlayerPrefs.GetInt("coins", 0);
}
