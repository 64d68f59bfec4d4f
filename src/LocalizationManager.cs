using System;
using System.Collections;
using System.IO;
using System.Text;
using LitJson;
using TMPro;
using UnityEngine;

/// <summary>
/// Languages come from StreamingAssets/languages.json: font packs, then each language with its
/// names, flag sprite, font pack and texts. Fonts and their material presets come from the "fonts" bundle.
/// </summary>
public class LocalizationManager : MonoBehaviour
{
	public static event Action LanguageLoaded;

	private static LocalizationManager instance;
	public static LocalizationManager Instance { get { return instance; } }

	private JsonData data;
	private JsonData current;
	private AssetBundle fontBundle;
	private TMP_FontAsset[][] fonts;

	public int CurrentLangId { get; private set; }
	public string CurrentLanguage { get { return (string)current["name"]; } }
	public string CurrentLanguageNative { get { return (string)current["native"]; } }
	public string CurrentFlagName { get { return (string)current["flag"]; } }

	private void Awake()
	{
		if (instance == null)
		{
			instance = this;
			DontDestroyOnLoad(gameObject);
		}
	}

	public void LoadFonts(Action callback)
	{
		StartCoroutine(LoadFontsAsync(callback));
	}

	private IEnumerator LoadFontsAsync(Action callback)
	{
		using (WWW www = new WWW(Path.Combine(Application.streamingAssetsPath, "languages.json")))
		{
			yield return www;
			data = JsonMapper.ToObject(Encoding.UTF8.GetString(www.bytes));
		}
		yield return StartCoroutine(BundleManager.Instance.DownloadAndCacheAsync(BundleManager.Instance.LocalBundlePath + "/fonts", (bundle, ex) => fontBundle = bundle));
		JsonData packs = data["fonts"];
		fonts = new TMP_FontAsset[packs.Count][];
		for (int i = 0; i < packs.Count; i++)
		{
			fonts[i] = new TMP_FontAsset[packs[i].Count];
			for (int j = 0; j < packs[i].Count; j++)
				fonts[i][j] = fontBundle.LoadAsset<TMP_FontAsset>((string)packs[i][j]);
		}
		callback();
	}

	/// <summary>
	/// An empty name loads the saved language (English at first). An unknown name keeps the current one.
	/// </summary>
	public void LoadLanguage(string lang, bool save = true, Action callback = null)
	{
		if (lang == string.Empty)
			lang = PlayerPrefs.GetString("language", "English");
		JsonData list = data["languages"];
		for (int i = 0; i < list.Count; i++)
		{
			if ((string)list[i]["name"] == lang)
				CurrentLangId = i;
		}
		current = list[CurrentLangId];
		if (save)
			PlayerPrefs.SetString("language", CurrentLanguage);
		if (LanguageLoaded != null)
			LanguageLoaded();
		if (callback != null)
			callback();
	}

	public string GetText(string key, string def = "")
	{
		JsonData texts = current["texts"];
		return texts.ContainsKey(key) ? (string)texts[key] : def;
	}

	// Pack 0 holds the Latin fonts used for numbers and names in every language.
	public TMP_FontAsset GetFont(int pack = 0, int index = 0)
	{
		return fonts[pack][index];
	}

	public TMP_FontAsset GetCurrentFont(WorkingFontType type = WorkingFontType.Text)
	{
		return GetFont((int)current["fonts"], (int)type);
	}

	// fontPack picks the font within the current language's pack.
	public void Translate(TMP_Text text, string tag, string def = "", string materialName = "", int fontPack = 0, LangType fontName = LangType.none)
	{
		text.text = GetText(tag, def);
		text.font = GetFont((int)current["fonts"], fontPack);
		if (!string.IsNullOrEmpty(materialName))
			SetTextMaterial(text, materialName);
	}

	// Material presets are named after their font, e.g. "Sans fat".
	public void SetTextMaterial(TMP_Text text, string materialName)
	{
		text.fontSharedMaterial = fontBundle.LoadAsset<Material>(text.font.name + " " + materialName);
	}
}
