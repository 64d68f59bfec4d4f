// The playing scenes: the tutorial and, for any other scene name, a song level. Both have the level GUI,
// the track object (track mesh, tune, note pool, controller), the player with its camera, and pools.
using System.IO;
using System.Linq;
using Lean;
using UnityEngine;
using UnityEngine.UI;

public static partial class Scenes
{
	static void Tutorial()
	{
		var tc = Stage<TrainingController>("tutorial", out Transform canvas);
		tc.gameObject.AddComponent<EditorBasedSettings>();
		var ts = tc.tutorialScreen = Page<MenuPage>("TutorialScreen", canvas, true);
		tc.msgBg = Image("MessageBg", ts.transform).gameObject;
		tc.message = Text("TutorialMessage", ts.transform);
		tc.reaction = Text("Reaction", ts.transform);
		tc.markers = new StepMarker[5];
		for (int i = 0; i < 5; i++)
		{
			var m = tc.markers[i] = Image("Step" + (i + 1), ts.transform).gameObject.AddComponent<StepMarker>();
			m.baseObject = m.gameObject;
			m.redMarker = Go(m.name + "Red", m.transform, true);
			m.greenMarker = Go(m.name + "Green", m.transform, true);
			m.blinker = Image(m.name + "Blink", m.transform);
			m.blinker.gameObject.SetActive(false);
		}
	}

	// A song level; its settings are on a debug panel that the top panel's DebugButton opens.
	static void Level(string scene)
	{
		var lc = Stage<LevelController>(scene, out Transform canvas);
		lc.placeholder = Go("Placeholder", null);
		var ds = lc.gameObject.AddComponent<DebugSettings>();
		var panel = Go("DebugPanel", canvas, true);
		Button("DebugButton", lc.guiController.topPanel.transform, () => panel.SetActive(!panel.activeSelf)).GetComponent<TMPro.TMP_Text>().text = "Debug";
		var p = panel.transform;
		ds.speedScroll = Scroll("SpeedScrollbar", p, 0.3f);
		ds.speedValue = Make<Text>("SpeedValue", p, true);
		ds.speedValue.text = "0.3";
		ds.distScroll = Scroll("DistanceScrollbar", p, 0.4f, ds, "UpdateDistanceBar");
		ds.distValue = Make<Text>("DistanceValue", p, true);
		ds.distValue.text = "0.4";
		// White notes are off here, so that tapping the notes in turn plays the song through.
		ds.mortalToggle = Toggle("MortalToggle", p, true);
		ds.accelerationToggle = Toggle("AccelerationToggle", p, false);
		ds.whitesToggle = Toggle("WhitesToggle", p, false);
		ds.bindingToggle = Toggle("BindingToggle", p, true);
		ds.longToggle = Toggle("LongToggle", p, true);
		ds.adaptiveToggle = Toggle("AdaptiveToggle", p, true);
		ds.skipNotesToggle = Toggle("SkipNotesToggle", p, true);
		ds.maxSkipNotes = Input("MaxSkipNotesInput", p, "8", ds, "SkipChanged");
		ds.penaltyRate = Input("PenaltyRateInput", p, "20", ds, "PenaltyChanged");
		ds.initialScore = Input("InitialScoreInput", p, "1", ds, "InitialScoreChanged");
		ds.maxScore = Input("MaxScoreInput", p, "10", null, null);
		ds.soundNum = Make<Text>("MistakeSoundNumber", p, true);
		Scroll("MistakeSoundScrollbar", p, 0f, ds, "MistakeSoundChanged");
		panel.SetActive(false);
	}

	static Scrollbar Scroll(string name, Transform parent, float value, Object target = null, string method = null)
	{
		var s = Make<Scrollbar>(name, parent, true);
		s.value = value;
		if (target != null) s.onValueChanged.AddPersistentListener(target, method);
		return s;
	}

	static Toggle Toggle(string name, Transform parent, bool on)
	{
		var t = Make<Toggle>(name, parent, true);
		t.isOn = on;
		return t;
	}

	static InputField Input(string name, Transform parent, string text, Object target, string method)
	{
		var f = Make<InputField>(name, parent, true);
		f.text = text;
		if (target != null) f.onEndEdit.AddPersistentListener(target, method);
		return f;
	}

	// The level object: a track mesh the Track follows, the tune (the melody named after the scene
	// when there is one), the note pool, and the controller with its GUI, player, materials and pools.
	static T Stage<T>(string scene, out Transform canvas) where T : GameplayController
	{
		var gui = Gui(out canvas);
		var g = Go("Level", null);
		g.AddComponent<MeshFilter>().sharedMesh = Strip();
		g.AddComponent<MeshRenderer>();
		g.AddComponent<Track>().Init();
		var melody = g.AddComponent<MelodyController>();
		if (File.Exists(Path.Combine(Application.dataPath, "Resources", "melodies", scene + ".mid.json")))
			melody.jsonName = "melodies/" + scene + ".mid";
		var prefabs = Prefabs(g.transform);
		g.AddComponent<LeanPool>().Prefab = Note(prefabs);
		var c = g.AddComponent<T>();
		c.guiController = gui;
		c.noteMaterial = Material("note", Color.black);
		c.whiteNoteMaterial = Material("whiteNote", Color.white);
		c.pressedNoteMat = Material("pressedNote", new Color(0.5f, 1f, 0.5f));
		c.longNoteMat = Material("longNote", new Color(0.5f, 0.5f, 1f));
		c.explosions = Make<LeanPool>("Explosions", g.transform);
		c.explosions.Prefab = Make<RandomColorParticles>("explosion", prefabs).gameObject;
		Make<ParticleSystem>("Sparks", c.explosions.Prefab.transform);
		c.lineObjects = Make<LeanPool>("LineObjects", g.transform);
		var line = Make<BoxCollider>("lineObject", prefabs);
		line.isTrigger = true;
		line.size = Vector3.one * 5;
		c.lineObjects.Prefab = line.gameObject;

		c.player = Go("Player", null);
		var pc = c.player.AddComponent<PlayerController>();
		var box = c.player.AddComponent<BoxCollider>();
		// Wide enough to reach every note line across the track.
		box.isTrigger = true;
		box.size = new Vector3(400, 60, 30);
		pc._collider = box;
		var cam = Go("PlayerCamera", c.player.transform);
		pc.cam = cam.AddComponent<Camera>();
		cam.AddComponent<CameraShakeShort>();
		return c;
	}

	static GameObject Note(Transform parent)
	{
		var nc = Make<NoteController>("note", parent);
		nc.GetComponent<BoxCollider>().size = Vector3.one * 10;
		nc.body = Make<MeshRenderer>("Body", nc.transform).gameObject;
		Make<MeshRenderer>("8NoteHeadLo", nc.body.transform);
		nc.simpleTail = Make<MeshRenderer>("SimpleTail", nc.transform).gameObject;
		nc.eightTail = Make<MeshRenderer>("EightTail", nc.transform).gameObject;
		nc.longEffect = Make<ParticleSystem>("LongEffect", nc.transform);
		nc.tapArea = Go("TapArea", nc.transform);
		return nc.gameObject;
	}

	// A flat strip of quads, 600 wide and 30000 long; its boundary runs out along one long side and
	// back along the other, so the player flies out along one side and back along the other.
	static Mesh Strip()
	{
		const int n = 600;
		var v = new Vector3[2 * n + 2];
		var t = new int[6 * n];
		for (int i = 0; i <= n; i++)
		{
			v[2 * i] = new Vector3(-300, 0, 50 * i);
			v[2 * i + 1] = new Vector3(300, 0, 50 * i);
		}
		for (int i = 0, k = 0; i < n; i++)
			foreach (int d in new[] { 0, 2, 1, 1, 2, 3 })
				t[k++] = 2 * i + d;
		return new Mesh { vertices = v, triangles = t };
	}

	// The level GUI: top panel (score, song, stars, progress, buttons), pause, end and start screens,
	// the countdown, and the pool of floating scores.
	static GUIController Gui(out Transform canvas)
	{
		canvas = Canvas("GUI", null);
		var gui = canvas.gameObject.AddComponent<GUIController>();
		canvas.gameObject.AddComponent<LeanPool>().Prefab = Text("LastScore", Prefabs(canvas)).gameObject;
		var top = gui.topPanel = Page<MenuPage>("TopPanel", canvas, true);
		var s = top.transform;
		gui.levelScore = Text("LevelScore", s);
		gui.songName = Text("SongName", s);
		gui.songAuthor = Text("SongAuthor", s);
		gui.stars = Stars("LevelStar", s, 3);
		gui.hideButton = Button("HideButton", s, gui, "MoveTopBar");
		gui.pauseButton = Button("PauseButton", s, gui, "PauseAction");
		gui.closeButton = Button("CloseButton", s, () => gui.MenuAction(false));
		gui.radProgress = Make<RadialProgress>("Progress", s, true);
		gui.radProgress.fill = Image("ProgressFill", gui.radProgress.transform);

		var pause = gui.pauseScreen = Page<MenuPage>("PauseScreen", canvas);
		Button("ResumeButton", pause.transform, gui, "PauseAction", "continue");
		Button("PauseRestartButton", pause.transform, gui, "RestartAction", "restart");
		Button("PauseMenuButton", pause.transform, () => gui.MenuAction(false), "menu");

		var end = gui.endScreen = Page<MenuPage>("EndScreen", canvas);
		var e = end.gameObject.AddComponent<EndScreenInfo>();
		s = end.transform;
		e.bgObjects = new[] { Image("EndBackground", s).gameObject };
		e.score = Text("EndScore", s);
		e.songTitle = Text("EndSongTitle", s);
		e.authorName = Text("EndAuthor", s);
		e.record = Text("EndRecord", s);
		e.practice = Text("EndPractice", s);
		e.stars = Stars("EndStar", s, 3);
		e.btnShare = Button("ShareButton", s, gui, "ShareScore", "share");
		e.btnRepeat = Button("RepeatButton", s, gui, "RestartAction", "restart");
		e.btnNext = Button("NextButton", s, () => gui.MenuAction(true), "next");
		// The next song's name is shown and hidden with the Next button.
		e.nextSong = Text("EndNextSong", e.btnNext.transform);
		e.btnMenu = Button("MenuButton", s, () => gui.MenuAction(true), "menu");
		e.btnContinue = Button("ContinueButton", s, gui, "ContinueAction", "continue");
		e.btnTryAgain = Button("TryAgainButton", s, gui, "RestartAction", "restart");
		e.btnTraining = Button("TrainingButton", s, null, null);
		e.btnInvite = Button("InviteButton", s, gui, "InviteFriend", "invite");
		e.btnDouble = Button("DoubleButton", s, gui, "DoubleScore", "double");
		e.btnDouble.gameObject.SetActive(false);
		var r = Go("Reactions", s, true).transform;
		e.reactions = new[] { "Lost", "Won0", "Won1", "Won2", "Won3" }.Select(n => Image("Reaction" + n, r).gameObject).ToArray();
		gui.continueBtn = e.btnContinue.gameObject;

		gui.startScreen = Page<MenuPage>("StartScreen", canvas);
		Button("StartButton", gui.startScreen.transform, gui, "RestartAction", "start");
		var cd = gui.countCtrl = Make<CountdownController>("Countdown", canvas, true);
		cd.slides = new[] { Image("Count3", cd.transform), Image("Count2", cd.transform), Image("Count1", cd.transform) };
		cd.gameObject.SetActive(false);
		foreach (var b in canvas.GetComponentsInChildren<Button>(true))
			b.onClick.AddListener(() => gui.PlayGUISound(SoundKeys.uiconfirm));
		return gui;
	}
}
