// The menu scene: pages, settings, store, the song carousel with its card prefabs and dialog.
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

public static partial class Scenes
{
	static void Menu()
	{
		var canvas = Canvas("MenuCanvas", null);
		var mm = canvas.gameObject.AddComponent<MainMenu>();
		// Coins, star icons and song cards are templates under an inactive holder; only their
		// clones appear.
		var prefabs = Prefabs(canvas);
		mm.coinPrefab = Image("Coin", prefabs).gameObject;
		mm.coinPrefab.AddComponent<Animator>();
		mm.starCountIconPrefab = Image("StarIcon", prefabs).gameObject;
		mm.songRowPrefab = Card<LevelItem>("SongCard", prefabs);
		// In the same order as the language buttons below.
		mm.flags = new[] { Resources.Load<Sprite>("flags/flag_en"), Resources.Load<Sprite>("flags/flag_ko") };

		// The carousel has no parent and is no UI object: its cards are world-space TextMeshPro
		// and meshes.
		var lm = mm.levelMenu = Make<LevelMenu>("LevelMenu", null);
		lm.gameObject.AddComponent<MeshRenderer>();
		lm.content = Go("Content", lm.transform).transform;
		lm.chapterPrefab = Card<ChapterItem>("ChapterCard", prefabs);
		lm.ChapterMats = new[] { Material("chapter1", new Color(0.9f, 0.8f, 0.6f)), Material("chapter2", new Color(0.6f, 0.8f, 0.9f)) };
		var dialog = Page<MenuPage>("Dialog", canvas);
		var dc = lm.dialog = dialog.gameObject.AddComponent<DialogController>();
		dc.bg = Image("DialogBg", dialog.transform);
		dc.cloud = Image("DialogCloud", dialog.transform);
		dc.message = Text("DialogMessage", dialog.transform);
		dc.buttonsBg = Go("DialogButtons", dialog.transform, true);
		// Runtime listeners suffice here because the dialog is a scene object that is never
		// cloned.
		dc.yes = Button("YesButton", dc.buttonsBg.transform, () => dc.Finish(true), "yes");
		dc.no = Button("NoButton", dc.buttonsBg.transform, () => dc.Finish(false), "no");

		// Page 0 is the first run's intro; its button opens the song carousel.
		var intro = Page<MenuPage>("IntroPage", canvas, true);
		// ShowIntro translates no label of this page: the button keeps the text the editor gave it.
		Button("PlayButton", intro.transform, () => { mm.ShowIntro(false); lm.Run(); }, "start").GetComponent<TextMeshProUGUI>().text = "Start";

		var settings = Page<MenuPage>("SettingsPage", canvas);
		settings.closeOnBack = true;
		var s = settings.transform;
		Text("SettingsTitle", s, "settings");
		mm.volume = Text("VolumeLabel", s, "volume");
		mm.volumeBar = Make<Scrollbar>("VolumeScrollbar", s, true);
		mm.volumeBar.onValueChanged.AddPersistentListener(mm, "ChangeVolume");
		mm.bgSwitch = Switch("MusicSwitch", s, "music");
		mm.mistakeSwitch = Switch("MistakeSwitch", s, "mistake_sound");
		Text("LanguageLabel", s, "language");
		mm.langFlag = Image("LangFlag", s);
		mm.langName = Text("LangName", s);
		// Each pass of foreach gets its own lang, so every button passes its own language name.
		foreach (var lang in new[] { "English", "Korean" })
			Button("Lang" + lang, s, () => mm.ChangeLanguage(lang)).GetComponent<TextMeshProUGUI>().text = lang;
		Text("RateLabel", s, "rate");
		mm.rateStars = Stars("RateStar", s, 5);
		for (int i = 1; i <= 5; i++)
		{
			// The for variable is shared by all passes; without this copy every button would pass
			// 6.
			int rate = i;
			Button("Rate" + rate, s, () => mm.RateOurApp(rate));
		}
		Button("PrivacyButton", s, mm, "OpenPrivacyLink");
		Button("SettingsClose", s, settings, "Hide");

		var store = Page<StoreController>("StorePage", canvas);
		store.closeOnBack = true;
		store.menu = mm;
		s = store.transform;
		Text("StoreTitle", s, "store");
		mm.coinsStore = Text("StoreCoins", s);
		mm.totalStarsStore = Text("StoreStars", s);
		store.rewardTxt = Text("RewardText", s);
		store.rewarded = Button("RewardedButton", s, store, "GetForReworded", "watch_video").gameObject;
		store.logFB = Button("FacebookButton", s, () => store.GetForFacebook(500), "login_facebook").gameObject;
		store.removeAds = Button("RemoveAdsButton", s, mm, "OpenFullAppLink", "remove_ads").gameObject;
		Button("StoreClose", s, store, "Hide");

		var top = Page<MenuPage>("TopBar", canvas);
		s = top.transform;
		mm.coinsMain = Text("Coins", s);
		mm.totalStars = Text("Stars", s);
		mm.liteTitle = Image("LiteTitle", s);
		Button("SettingsButton", s, () => { settings.Show(); mm.ShowAdSimple(1); }, "settings");
		Button("StoreButton", s, store, "Show", "store");
		Button("LeaderboardButton", s, mm, "ShowLeaderboard");
		var bottom = Page<MenuPage>("BottomBar", canvas);
		Button("BannerButton", bottom.transform, mm, "ShowBanner");
		mm.banner = Page<MenuPage>("Banner", canvas);
		Button("FullAppButton", mm.banner.transform, mm, "OpenFullAppLink");
		Button("BannerClose", mm.banner.transform, mm, "HideBanner");
		// Dialog and banner are left out of the page list; index 0 is the intro.
		mm.pages = new MenuPage[] { intro, settings, store, top, bottom };
	}

	static ButtonSwitch Switch(string name, Transform parent, string tag)
	{
		// The switch swaps between two sprites loaded from Resources, and its click is wired
		// persistently to ChangeState.
		var sw = Image(name, parent).gameObject.AddComponent<ButtonSwitch>();
		sw.onImage = Resources.Load<Sprite>("switch_on");
		sw.offImage = Resources.Load<Sprite>("switch_off");
		sw.gameObject.AddComponent<Button>().onClick.AddPersistentListener(sw, "ChangeState");
		Text(name + "Label", sw.transform, tag);
		return sw;
	}

	// A song card (or chapter tile) on the carousel: texts, scroll, preview, stars and its buttons,
	// which are shown while the card is expanded.
	static GameObject Card<T>(string name, Transform parent) where T : LevelItem
	{
		// Cards are prefabs cloned by the carousel, so every handler on them is persistent:
		// runtime listeners would not survive Instantiate.
		var c = Make<T>(name, parent);
		var t = c.transform;
		c.gameObject.AddComponent<BoxCollider>();
		c.gameObject.AddComponent<Animator>();
		c.title = Make<TextMeshPro>("Title", t);
		c.author = Make<TextMeshPro>("Author", t);
		c.score = Make<TextMeshPro>("Score", t);
		c.scroll = Go("Scroll", t);
		c.scroll.AddComponent<Animator>();
		// Two empty material slots are left for the card's scroll mesh.
		Make<SkinnedMeshRenderer>("ScrollMesh", c.scroll.transform).sharedMaterials = new Material[2];
		c.preview = Make<PreviewController>("Preview", t);
		c.preview.gameObject.AddComponent<MeshRenderer>().sharedMaterial = Material("preview", Color.white);
		c.stars = Stars("Stars", Make<SpriteRenderer>("StarsBack", t).transform, 3, false);
		c.Lock = Go("Lock", t);
		c.startButton = CardButton("StartButton", t, c, "LoadLevel", "start");
		c.downloadButton = CardButton("DownloadButton", t, c, "DownloadLevel");
		c.downloadActiveText = Go("DownloadActive", c.downloadButton.transform);
		c.downloadInActiveText = Go("DownloadInactive", c.downloadButton.transform);
		c.downloadPriceText = Make<TextMeshPro>("DownloadPrice", Go("DownloadPriceBox", t).transform);
		c.unlockButton = CardButton("UnlockButton", t, c, "Unlock");
		c.levelPriceText = Make<TextMeshPro>("UnlockPrice", Go("UnlockPriceBox", t).transform);
		c.downloadFill = Make<SpriteRenderer>("DownloadFill", t).gameObject;
		c.downloadSpinner = Go("DownloadSpinner", t);
		// The download spinner and progress text start hidden.
		c.downloadSpinner.SetActive(false);
		c.progress = Make<TextMeshPro>("DownloadProgress", t);
		c.progress.gameObject.SetActive(false);
		c.pr = Make<ParticlesRunner>("Sparkles", t);
		c.pr.particles = new[] { c.pr.gameObject.AddComponent<ParticleSystem>() };
		c.loadCloud = Go("LoadCloud", t);
		// These two are UI texts, so they get a RectTransform; the other card texts are
		// world-space TextMeshPro.
		c.downloadTotalText = Make<TextMeshProUGUI>("DownloadTotal", t, true);
		c.downloadPriceText2 = Make<TextMeshProUGUI>("DownloadPriceTotal", c.downloadPriceText.transform, true);
		return c.gameObject;
	}

	static GameObject CardButton(string name, Transform parent, LevelItem card, string method, string tag = null)
	{
		// With no tag the label gets no Translatable.
		var b = Text(name, parent, tag).gameObject.AddComponent<CustomButton>();
		b.pressActions = new UnityEvent();
		b.releaseActions = new UnityEvent();
		// Each press calls the card's method, then plays the confirm sound; releaseActions is
		// created empty so that it is not null.
		b.pressActions.AddPersistentListener(card, method);
		b.pressActions.AddPersistentListener(card, "PlayGUISound", SoundKeys.uiconfirm);
		// Every card button starts hidden.
		b.gameObject.SetActive(false);
		return b.gameObject;
	}
}
