// The game's scenes as the editor held them: each builder makes the objects that the scripts read or a
// player presses, sets their inspector fields and wires each button to its handler.
using Lean;
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;
using Obj = UnityEngine.Object;

public static partial class Scenes
{
	public static void Register()
	{
		EngineHost.RegisterScene("boot", Boot);
		EngineHost.RegisterScene("loadingScene", () => { });
		EngineHost.RegisterScene("menu", Menu);
		EngineHost.RegisterScene("tutorial", Tutorial);
		EngineHost.RegisterScene("test", Test);
		EngineHost.RegisterDefaultScene(Level);
	}

	// Objects that live across scenes: bundles, loading screen and toast, sounds, user, languages.
	static void Boot()
	{
		var bm = Make<BundleManager>("BundleManager", null);
		bm.googleAnalytics = bm.gameObject.AddComponent<GoogleAnalyticsV4>();
		var canvas = Canvas("BootCanvas", bm.transform);
		bm.LoadingScreen = Make<LoadingScreen>("LoadingScreen", canvas, true);
		bm.LoadingScreen.title = Text("LoadingTitle", bm.LoadingScreen.transform);
		bm.LoadingScreen.progress = Text("LoadingProgress", bm.LoadingScreen.transform);
		bm.toast = Make<ToastMessage>("Toast", canvas, true);
		bm.toast.gameObject.AddComponent<Image>();
		bm.toast.text = Text("ToastText", bm.toast.transform);
		bm.toast.gameObject.SetActive(false);

		var sm = Make<SoundManager>("SoundManager", null);
		sm.gameObject.AddComponent<AudioSource>();
		sm.backgroundSounds = new[] { Resources.Load<AudioClip>("sounds/menu"), Resources.Load<AudioClip>("sounds/level") };
		sm.GetComponent<LeanPool>().Prefab = Go("ToneSource", Prefabs(sm.transform));
		sm.GetComponent<LeanPool>().Prefab.AddComponent<AudioSource>();
		Obj.DontDestroyOnLoad(sm.gameObject);
		Make<UserController>("UserController", null);
		Make<LocalizationManager>("LocalizationManager", null);
	}

	static void Test()
	{
		var canvas = Canvas("TestCanvas", null);
		var ts = canvas.gameObject.AddComponent<TestSceneScript>();
		// No page translates these labels: they keep the text the editor gave them.
		Button("ToMenuButton", canvas, ts, "ToMenu", "menu").GetComponent<TextMeshProUGUI>().text = "Menu";
		Button("TestSoundButton", canvas, ts, "TestSound").GetComponent<TextMeshProUGUI>().text = "Test sound";
		var g = Go("MeshGenerator", null);
		g.AddComponent<MeshFilter>();
		g.AddComponent<MeshRenderer>();
		g.AddComponent<MeshGenerator>();
	}

	// Helpers: objects with a name and a parent (ui gives them a RectTransform), pages, labels, buttons.
	static GameObject Go(string name, Transform parent, bool ui = false)
	{
		var g = ui ? new GameObject(name, typeof(RectTransform)) : new GameObject(name);
		if (parent != null) g.transform.SetParent(parent, false);
		return g;
	}

	static T Make<T>(string name, Transform parent, bool ui = false) where T : Component => Go(name, parent, ui).AddComponent<T>();

	// Prefabs are kept under an inactive holder: they are not part of the scene, their clones are.
	static Transform Prefabs(Transform parent)
	{
		var g = Go("Prefabs", parent);
		g.SetActive(false);
		return g.transform;
	}

	static Transform Canvas(string name, Transform parent)
	{
		var c = Make<Canvas>(name, parent, true);
		((RectTransform)c.transform).sizeDelta = new Vector2(1080, 1920);
		return c.transform;
	}

	static TextMeshProUGUI Text(string name, Transform parent, string tag = null)
	{
		var t = Make<TextMeshProUGUI>(name, parent, true);
		if (tag != null) t.gameObject.AddComponent<Translatable>().tag_ = tag;
		return t;
	}

	static Image Image(string name, Transform parent) => Make<Image>(name, parent, true);

	static T Page<T>(string name, Transform parent, bool active = false) where T : MenuPage
	{
		var g = Go(name, parent, true);
		g.AddComponent<Image>();
		g.SetActive(active);
		return g.AddComponent<T>();
	}

	// A button labelled with a translated text, calling method on target (kept by Instantiate).
	static Button Button(string name, Transform parent, Obj target, string method, string tag = null)
	{
		var b = Text(name, parent, tag).gameObject.AddComponent<Button>();
		if (target != null) b.onClick.AddPersistentListener(target, method);
		return b;
	}

	// A button whose handler takes an argument (scene objects only: runtime listeners are not cloned).
	static Button Button(string name, Transform parent, UnityAction action, string tag = null)
	{
		var b = Button(name, parent, null, null, tag);
		b.onClick.AddListener(action);
		return b;
	}

	static StarsController Stars(string name, Transform parent, int count, bool ui = true)
	{
		var s = Make<StarsController>(name, parent, ui);
		s.stars = new GameObject[count];
		for (int i = 0; i < count; i++)
			s.stars[i] = Go(name + (i + 1), s.transform, ui);
		return s;
	}

	static Material Material(string name, Color color) => new Material(Shader.Find("Standard")) { name = name, color = color };
}
