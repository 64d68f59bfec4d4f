// The engine's part for the game: builds the scenes, runs frames of 1/60 s and plays a user's commands
// from standard input. Only `wait`, `swipe` and `key` run frames; the other commands act between frames.
using System;
using System.Globalization;
using System.IO;
using System.Linq;
using TMPro;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

public static class Program
{
	static void Main(string[] args)
	{
		// The project root is looked for from the executable's folder first, then from the working
		// directory; the scene sources are read from its src folder.
		string root = Root(AppContext.BaseDirectory) ?? Root(Directory.GetCurrentDirectory());
		// A save folder can be given as the first argument; a relative one, like the default
		// "save", is resolved against the working directory.
		string save = Path.GetFullPath(args.Length > 0 ? args[0] : "save");
		Directory.CreateDirectory(save);
		EngineHost.SetPaths(Path.Combine(root, "src"), save);
		SceneManager.sceneLoaded += (s, m) => Console.WriteLine("scene loaded: " + s.name);
		// The scene names must be registered before the boot scene is loaded by name; any
		// unregistered name falls to the level builder.
		Scenes.Register();
		EngineHost.LoadScene("boot");
		string line;
		while ((line = Console.ReadLine()) != null)
		{
			// Trimming keeps a line of spaces an empty command. A FormatException from a bad
			// number or bool is reported and reading goes on; other exceptions are not caught.
			try { if (!Run(line.Trim())) break; }
			catch (FormatException) { Console.WriteLine("bad value: " + line); }
		}
		// Reached both on "quit" and at the end of input.
		EngineHost.ApplicationQuit();
	}

	/// <summary>
	/// Walks up through each parent of dir until one holds src/Assembly-CSharp.csproj, and returns
	/// null when none does.
	/// </summary>
	public static string Root(string dir)
	{
		for (; dir != null; dir = Path.GetDirectoryName(dir))
			if (File.Exists(Path.Combine(dir, "src", "Assembly-CSharp.csproj"))) return dir;
		return null;
	}

	static void Frames(int n)
	{
		// Zero or a negative count runs no frame.
		for (; n > 0; n--) EngineHost.Frame(1f / 60);
	}

	static GameObject Find(string name)
	{
		// Inactive objects are skipped, so a button on a hidden page cannot be pressed by name.
		var g = EngineHost.Objects.FirstOrDefault(o => o.activeInHierarchy && o.name == name);
		if (g == null) Console.WriteLine("unknown name: " + name);
		return g;
	}

	public static bool Run(string line)
	{
		// Only the first space splits, so the argument may itself hold spaces.
		string[] p = line.Split(' ', 2);
		string arg = p.Length > 1 ? p[1].Trim() : "";
		GameObject g;
		switch (p[0])
		{
			case "": break;
			// Seconds become rounded frames: "wait 0.5" runs 30, "wait 0.01" gives 0.6 and runs 1;
			// the invariant culture keeps "." as the decimal point.
			case "wait": Frames((int)Math.Round(float.Parse(arg, CultureInfo.InvariantCulture) * 60)); break;
			case "click": if (g = Find(arg)) EngineHost.Click(g); break;
			case "down": if (g = Find(arg)) EngineHost.PointerDown(g); break;
			case "up": if (g = Find(arg)) EngineHost.PointerUp(g); break;
			case "tap":
				if (!(g = Find(arg))) break;
				EngineHost.PointerDown(g);
				// The down handler may have hidden the object, and then no up is sent.
				if (g.activeInHierarchy) EngineHost.PointerUp(g);
				break;
			case "set":
				// The value is the word after the last space, so "set Max Input 12" sets "Max
				// Input" to "12"; with no space both name and value are the whole argument.
				int i = arg.LastIndexOf(' ');
				if (!(g = Find(i < 0 ? arg : arg.Substring(0, i)))) break;
				string v = arg.Substring(i + 1);
				// An InputField gets onEndEdit invoked by hand, since setting text alone does not
				// raise it and its handlers listen there.
				if (g.GetComponent<Scrollbar>() is Scrollbar s) s.value = float.Parse(v, CultureInfo.InvariantCulture);
				else if (g.GetComponent<Toggle>() is Toggle t) t.isOn = bool.Parse(v);
				else if (g.GetComponent<InputField>() is InputField f) { f.text = v; f.onEndEdit.Invoke(v); }
				else Console.WriteLine("not a Scrollbar, Toggle or InputField: " + g.name);
				break;
			case "key":
				// The key is held down for exactly one frame, then released.
				if (!Enum.TryParse(arg, out KeyCode k)) { Console.WriteLine("unknown key: " + arg); break; }
				EngineHost.SetKey(k, true);
				Frames(1);
				EngineHost.SetKey(k, false);
				break;
			case "swipe":
				// A horizontal drag of 600 px over a few frames; "left" drags towards smaller x.
				float x = arg == "left" ? -600 : 600;
				// Three frames: from the middle of a 1080 by 1920 screen, x goes 540, 840, 1140
				// (or 540, 240, -60 for "left").
				foreach (var (ph, dx) in new[] { (TouchPhase.Began, 0f), (TouchPhase.Moved, x / 2), (TouchPhase.Ended, x) })
				{
					EngineHost.SetTouches(new Touch { phase = ph, position = new Vector2(540 + dx, 960) });
					Frames(1);
				}
				// With no touches passed, later frames see no touch.
				EngineHost.SetTouches();
				break;
			case "show":
				Console.WriteLine("scene: " + SceneManager.GetActiveScene().name);
				foreach (var o in EngineHost.Objects.Where(o => o.activeInHierarchy))
				{
					// TextMeshPro text is preferred over a legacy Text on the same object.
					string text = o.GetComponent<TMP_Text>()?.text ?? o.GetComponent<Text>()?.text;
					if (!string.IsNullOrEmpty(text)) Console.WriteLine("  " + o.name + ": " + text);
				}
				break;
			case "scene": SceneManager.LoadSceneAsync(arg); break;
			case "pause": EngineHost.ApplicationPause(true); break;
			case "resume": EngineHost.ApplicationPause(false); break;
			// Returning false ends the input loop in Main.
			case "quit": return false;
			default: Console.WriteLine("unknown command: " + line); break;
		}
		return true;
	}
}
