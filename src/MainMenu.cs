/*
 * Runs the main menu scene: it builds the song list, keeps the coin, star, volume, sound-switch
 * and language widgets in step with the user and sound singletons, and plays the coin and star
 * fly-in animations. Start subscribes to user, language and switch events, and OnDestroy removes
 * those subscriptions. Start then hands LevelMenu a callback that loads local and remote songs and
 * fills the level menu. On every run after the first, that callback also credits pending earnings,
 * sometimes after an interstitial ad. Static fields keep the run count, first-run flag, page stack
 * and switch counter across reloads of the scene.
 */
using Facebook.Unity;
using Fabric.Answers;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using DG.Tweening;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using AppodealAds.Unity.Api;

public class MainMenu : MonoBehaviour
{

    public GameObject songRowPrefab;

    public LevelMenu levelMenu;

    /// <summary>
    /// Indexed directly by ShowIntro: page 0 is the intro, and pages 3 and 4 are shown once the
    /// intro is skipped, so the array needs at least five entries.
    /// </summary>
    public MenuPage[] pages;

    public Scrollbar volumeBar;

    public ButtonSwitch mistakeSwitch;

    public ButtonSwitch bgSwitch;

    public Sprite[] flags;

    public StarsController rateStars;

    public GameObject coinPrefab, starCountIconPrefab;

    public TextMeshProUGUI coinsMain, coinsStore, volume, langName, totalStars, totalStarsStore;

    /// <summary>
    /// Write-only: it pushes the same count into both the menu and store star labels.
    /// </summary>
    public int TotalStars
    {
        set
        {
            var cnt = value.ToString();
            totalStarsStore.text =  cnt;
            totalStars.text =  cnt;
        }
    }

    public Image langFlag;

    public MenuPage banner;

    /// <summary>
    /// Page stack shared with MenuPage: Show pushes, Hide pops, and only the page on top answers
    /// Escape and language changes.
    /// </summary>
    [HideInInspector]
    public static Stack<MenuPage> crumbs = new Stack<MenuPage>();

    public Image liteTitle;

    /// <summary>
    /// Counts ShowAdSimple calls so an ad is offered on every other call (0, 2, 4, ...).
    /// </summary>
    private int settingsCounter;

    /// <summary>
    /// Star fly-in sequence; StarsChanged completes and kills the previous one first, so the old
    /// sequence's OnComplete still destroys its icons.
    /// </summary>
    private Sequence s_coins;

    // Use this for initialization
    private void Awake()
    {
        // Set in Awake so the level menu can reach this menu before any Start runs.
        levelMenu.menu = this;
    }

    //create new song row in menu
    public LevelItem CreateSongRow(string name, string author, string url, string sceneName)
    {
        // The row is created unparented; AddSongToLevelMenu places it in the level menu.
        var item = Instantiate(songRowPrefab).GetComponent<LevelItem>();
        item.gameObject.name = "level_" + name;
        item.Row = new SongRow();
        item.Row.Name = name;
        item.Row.Author = author;
        item.Row.URL = url;
        item.Row.SceneName = sceneName;
        return item;
    }

    //add song row in level menu
    public void AddSongToLevelMenu(LevelItem l)
    {
        if (levelMenu != null)
        {
            levelMenu.AddSong(l);
        }
    }

    // Use this for initialization
    private void Start()
    {
        SoundManager.Instance.PlayBGSound(0, 0.3f);

        if (BundleManager.Instance.googleAnalytics != null)
        {
            BundleManager.Instance.googleAnalytics.LogScreen(new
                AppViewHitBuilder()
                .SetScreenName("Main Menu"));
        }

        // Static, so it keeps counting across menu reloads; the ad-frequency check below reads it.
        runCounter++;

        // One-time starting grant of 5 stars and 5000 coins, given only when the flag is unset and
        // the user has neither stars nor coins.
        if (PlayerPrefs.GetInt("init_reward", 0) == 0 && UserController.Instance.Stars == 0 && UserController.Instance.Coins == 0)
        {
            UserController.Instance.Stars = 5;
            UserController.Instance.Coins = 5000;
            PlayerPrefs.SetInt("init_reward", 1);
        }

        LocalizationManager.LanguageLoaded += LanguageLoaded;
        // Called directly so the current language's name, font and flag show without waiting for
        // the next load event.
        LanguageLoaded();
        UserController.Instance.UserCoinsChanged += CoinsChanged;
        UserController.Instance.UserStarsChanged += StarsChanged;

        volumeBar.value = SoundManager.Instance.GlobalVolume;
        bgSwitch.State = SoundManager.Instance.BgEnabled;
        mistakeSwitch.State = SoundManager.Instance.MistakeEnabled;
        bgSwitch.StateChanged += BgSwitchChanged;
        mistakeSwitch.StateChanged += MistakeSwitchChanged;
        RefreshVolumeText();
        rateStars.ShowStars(PlayerPrefs.GetInt("app_rate", 0));
        // A zero delta refreshes both coin labels without starting a coin animation.
        CoinsChanged(0);

        // Songs are cached after the first run, so later runs ask MakeSongs for the cached remote
        // list.
        levelMenu.Init(() => { MakeSongs(!isFirstRun, levels =>
        {
            for (var j = 0; j < levels.Count; j++)
            {
                AddSongToLevelMenu(levels[j]);
            }

            if (!isFirstRun)
            {
                Action addCoins = () =>
                {
                    if (BundleManager.Instance.CurrentEarning > 0)
                    {
                        UserController.Instance.Coins += BundleManager.Instance.CurrentEarning;
                        StartCoroutine(Invocation.ExecuteAfterTime(1.0F, ()=> { levelMenu.MovePointer(1); }));
                        BundleManager.Instance.CurrentEarning = 0;
                    }
                };

                // With the default of 2, the ad plays on runs 2, 4, 6 and so on; 0 or less turns
                // it off.
                var betFreq = BundleManager.GetSetting("betweenFreq", 2);

                if (BundleManager.Instance.IsAdsEnabled && betFreq > 0 && (runCounter % betFreq) == 0)
                {
                    // Earnings are credited in the ad's callback, so the coins arrive only after
                    // the ad closes.
                    StartCoroutine(BundleManager.Instance.ShowAd(Appodeal.INTERSTITIAL, arg =>
                       {
                           addCoins();
                           SoundManager.Instance.PlayBGSound(-1, 0.3f);
                       }, "end_level_ads"));
                }
                else
                {
                    addCoins();
                }

                levelMenu.Run();
            }

            // The intro page shows only on the first run of the process.
            ShowIntro(isFirstRun);

            BundleManager.Instance.LoadingScreen.SetProgress(1);
            StartCoroutine(BundleManager.Instance.ReleaseResources(false, () =>
            {
                Resources.UnloadUnusedAssets();
                BundleManager.Instance.ReleaseScene("menu", false);
                BundleManager.Instance.ShowLoading = false;
            }));

            // Cleared last, so everything in this callback still sees the first-run value.
            isFirstRun = false;
        });
        });
    }

    private static bool isFirstRun = true;

    void MakeSongs(bool isCached, System.Action<List<LevelItem>> finishCallback)
    {
        // Local songs come first; remote results are appended to the same list.
        var bytes = BundleManager.GetBytesFromUrl(BundleManager.LocalList);
        var songs = BundleManager.Instance.CreateSongsFromJSON(bytes, this);

        StartCoroutine(BundleManager.Instance.LoadRemoteSongs(isCached,  (res)=>
        {
            if (res != null && res.Count > 0)
            {
                songs.AddRange(res);
            }

            // OrderBy is a stable sort, so within one chapter the local songs stay ahead of the
            // remote ones.
            finishCallback(songs.OrderBy(x=> x.Row.Chapter).ToList());
        }, this));
    }

    public void ShowLeaderboard()
    {
        if (UserController.Instance != null)
        {
            UserController.Instance.ShowLeaderboard();
        }
    }

    public void RateOurApp(int rate)
    {
        // The rating is logged before the range check, so out-of-range values are logged too.
        Answers.LogRating(rate);
        PlayGUISound(3);

        if (rate > rateStars.Count || rate < 0)
        {
            return;
        }

        rateStars.ShowStars(rate);
        PlayerPrefs.SetInt("app_rate", rate);
        // A rating of 3 or less offers a feedback email; 4 and up opens the store page.
        if (rate <= 3)
        {
            levelMenu.dialog.Show(LocalizationManager.Instance.GetText("question_feedback", "Would you like email us what you don't like in the Piano Flight ?"),
                isYes => { if (isYes) SendEmail(); });
        } else {
            OpenAppLink();
        }
    }

    private void LanguageLoaded()
    {
        langName.text = LocalizationManager.Instance.CurrentLanguageNative;
        langName.font = LocalizationManager.Instance.GetCurrentFont();
        // If no sprite name matches the current flag name, the previous flag stays.
        if (flags != null && flags.Length > 0)
        {
            foreach (var flag in flags)
            {
                if (flag.name == LocalizationManager.Instance.CurrentFlagName)
                {
                    langFlag.sprite = flag;
                    break;
                }
            }
        }
    }

    private void OnDestroy()
    {
        UserController.Instance.UserCoinsChanged -= CoinsChanged;
        UserController.Instance.UserStarsChanged -= StarsChanged;
        LocalizationManager.LanguageLoaded -= LanguageLoaded;
        bgSwitch.StateChanged -= BgSwitchChanged;
        mistakeSwitch.StateChanged -= MistakeSwitchChanged;
    }

    private void StarsChanged(int delta)
    {
        // Icons start 600 units below the top-centre anchor at half scale.
        Vector2 start = new Vector2(0, -600);

        if (s_coins != null)
        {
            s_coins.Complete();
            s_coins.Kill();
        }
        s_coins = DOTween.Sequence();

        GameObject[] list = new GameObject[delta];
        for (int i = 0; i < delta; i++)
        {
            var g = Instantiate(starCountIconPrefab.gameObject, Vector3.zero, Quaternion.identity) as GameObject;
            g.transform.SetParent(gameObject.transform);
            var rt = g.GetComponent<RectTransform>();
            rt.anchorMin = rt.anchorMax = new Vector2(0.5F, 1);
            rt.anchoredPosition3D = start;
            rt.localRotation = Quaternion.identity;
            rt.localScale = Vector3.one / 2;
            // Each icon starts 0.2 s after the previous one and flies for 1 s to the prefab's
            // position; with a delta of 3 the sequence ends at 1.4 s.
            s_coins.Insert(i * 0.2f, g.transform.DOMove(starCountIconPrefab.transform.position, 1).OnPlay(() => { PlayGUISound(1, 0.1f); })
            );

            list[i] = g;
        }


        levelMenu.CalculateStars();

        s_coins.OnComplete(() =>
        {
            foreach (var g in list)
            {
                Destroy(g);
            }
        });
        s_coins.Play();
    }

    private void CoinsChanged(int delta)
    {
        var total = UserController.Instance.Coins;

        coinsStore.text = CoinsDefaultFormat(total);
        coinsMain.text = CoinsToString(total);

        if (delta != 0)
        {
            // A loss starts five coins lower on screen with the second animation and sound 6; a
            // gain starts at -600 with sound 1.
            StartCoroutine(AnimateCoins(delta < 0 ? new Vector2(0, -100) : new Vector2(0, -600), 5, delta, delta < 0 ? "coinMovement2" : "coinMovement", delta < 0 ? 6 : 1));
        }
    }

    private void BgSwitchChanged()
    {
        // The grant fires only if the language is Korean and the mistake switch was toggled
        // exactly nine times since the last reset. Every background toggle resets the counter.
        if (cheatCounter == 9 && LocalizationManager.Instance.CurrentLanguage.Equals("Korean"))
        {
            UserController.Instance.Coins += 300000;
            UserController.Instance.Stars += 100;
            BundleManager.Instance.toast.Show("Welcome, friend!", 3);
            cheatCounter = 0;
        }
        else
        {
            cheatCounter = 0;
        }
        var isEnable = bgSwitch.State;
        SoundManager.Instance.BgEnabled = isEnable;
        PlayerPrefs.SetInt("bgSoundEnabled", isEnable ? 1 : 0);
    }

    private void MistakeSwitchChanged()
    {
        if (LocalizationManager.Instance.CurrentLanguage.Equals("Korean"))
        {
            cheatCounter++;
        }
        var isEnable = mistakeSwitch.State;
        SoundManager.Instance.MistakeEnabled = isEnable;
        PlayerPrefs.SetInt("missSoundEnabled", isEnable ? 1 : 0);
    }

    public static string CoinsToString(int val)
    {
        // Values above 9999 are shortened with K, and values above 999999 with M. The German
        // culture writes a comma decimal, so 1500000 becomes "1,5M" and 25000 becomes "25K".
        return val > 9999 ? (val > 999999 ? string.Format(CultureInfo.GetCultureInfo("de-DE"), "{0:#0.##}M", (val / 1000000.0F).TruncateDecimalPlaces(2)) : string.Format(CultureInfo.GetCultureInfo("de-DE"), "{0:#0.##}K", (val / 1000.0F).TruncateDecimalPlaces(2))) : CoinsDefaultFormat(val);
    }

    public static string CoinsDefaultFormat(int val)
    {
        // Grouped whole number in the current culture.
        return string.Format("{0:n0}", val);
    }

    public void ShowIntro(bool show = true)
    {
        // Page 3 is translated before it is activated, so it never shows stale text.
        if (!show)
        {
            pages[3].Translate();
        }

        pages[0].gameObject.SetActive(show);
        pages[3].gameObject.SetActive(!show);
        pages[4].gameObject.SetActive(!show);

        // The title image is hidden in both branches.
        liteTitle.GetComponent<Image>().enabled = false;

        levelMenu.gameObject.GetComponent<MeshRenderer>().enabled = !show;
    }

    public void ChangeLanguage(string newLang)
    {
        cheatCounter = 0;
        LocalizationManager.Instance.LoadLanguage(newLang);
    }

    public void ChangeVolume()
    {
        cheatCounter = 0;
        // Runs before the value is saved, so a value snapped to zero is what gets stored.
        RefreshVolumeText();
        PlayerPrefs.SetFloat("volume", volumeBar.value);
        SoundManager.Instance.GlobalVolume = volumeBar.value;
        PlayGUISound(1);
    }

    private void RefreshVolumeText()
    {
        // Values under 0.05 snap to 0, and the volume label turns fully opaque to mark the mute
        // state.
        if (volumeBar.value < 0.05F)
        {
            volumeBar.value = 0;
            volume.ChangeAlpha(1F);
        }
        else
        {
            volume.ChangeAlpha(0.5F);
        }
    }

    private static int runCounter = 0;
    private static int cheatCounter = 0;

    public IEnumerator AnimateCoins(Vector2 pos, int count, int sum, string animName, int soundId)
    {
        // The label first falls back to the total before the change, then steps toward the new
        // one.
        var original = UserController.Instance.Coins - sum;
        coinsMain.text = CoinsToString(original);
        // Integer division: with a sum of 500 and a count of 5, each step is 100, and the label
        // shows original plus 0, 100, 200, 300, 400. The final line then writes the exact total,
        // which also covers any remainder.
        var part = sum / count;

        for (var i = 0; i < count; ++i)
        {
            PlayGUISound(soundId, 0.5F);
            var g = Instantiate(coinPrefab, Vector3.zero, Quaternion.identity) as GameObject;
            g.transform.SetParent(gameObject.transform);
            var rt = g.GetComponent<RectTransform>();
            rt.anchoredPosition3D = pos;
            rt.localRotation = Quaternion.identity;
            rt.localScale = Vector3.one;
            g.GetComponent<Animator>().Play(animName);
            // Each coin removes itself after 1 s, while the loop spawns another every 0.2 s.
            Destroy(g, 1);

            yield return new WaitForSeconds(0.2F);

            coinsMain.text = CoinsToString(original + part * i);
        }

        coinsMain.text = CoinsToString(UserController.Instance.Coins);
    }

    public void ShowAdSimple(int type)
    {
        if (BundleManager.Instance.IsAdsEnabled && settingsCounter % 2 == 0)
        {
            StartCoroutine(BundleManager.Instance.ShowAd(type, success =>
            {
                SoundManager.Instance.PlayBGSound(-1, 0.3f);
            }, string.Empty, 0.5F, true));
        }
        settingsCounter++;
    }

    public void PlayGUISound(int code)
    {
        PlayGUISound(code, 0.4F);
    }

    public void PlayGUISound(int code, float volume)
    {
        // All menu sounds go through the sound manager with the fixed argument 2; the shorter
        // overload uses volume 0.4.
        SoundManager.Instance.PlayGUISound(code, 2, volume);
    }

    public void OpenAppLink()
    {
        var url = "http://play.google.com/store/apps/details?id=com.example.pianoflightGPP";
        url = url.Trim();
        Application.OpenURL(url);
    }

    public void OpenFullAppLink()
    {
        var url = "http://play.google.com/store/apps/details?id=com.example.PianoFlightGP";
        url = url.Trim();
        Application.OpenURL(url);
    }

    public void OpenPrivacyLink()
    {
        // A remote setting can override the built-in privacy URL.
        var url = BundleManager.GetSetting("privacyPolicyUrl", "http://pianoflight.example/privacypolicy.html");
        url = url.Trim();
        Application.OpenURL(url);
    }

    public void SendEmail()
    {
        var email = "hi@pianoflight.example";
        var subject = MyEscapeURL("Piano Flight");
        var body = string.Empty;
        Application.OpenURL("mailto:" + email + "?subject=" + subject + "&body=" + body);
    }

    public void ShowBanner()
    {
        // Shown changes only when MenuPage's fade completes, so a call made during a fade can
        // start another one.
        if (!banner.Shown)
        {
            banner.ChangeVisibility(true, true, 1F);
        }
    }

    public void HideBanner()
    {
        if (banner.Shown)
        {
            banner.ChangeVisibility(false, true, 1F);
        }
    }

    private string MyEscapeURL(string url)
    {
        // EscapeURL encodes spaces as '+', which mail clients show literally in a mailto subject,
        // so they are changed to %20.
        return WWW.EscapeURL(url).Replace("+", "%20");
    }
}
