/*
 * Keeps one persistent manager that starts the app and moves it between scenes through asset
 * bundles. Awake sets up tweening, wipes the bundle cache when the app version changes, registers
 * for ads and loads server settings. Start chains sound, font and language loading, then loads the
 * shared bundles and the menu scene bundle. Later scene changes pass through "loadingScene":
 * AsyncLoadLevel switches to it, LevelWasLoaded loads the dependency bundles, and
 * LoadSceneCoroutine fetches the target scene bundle before loading the scene. The manager also
 * shows ads, builds menu song rows from JSON, and keeps best stars and score per song in
 * PlayerPrefs.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System.Text;
using System.IO;
using System;
using DG.Tweening;
using LitJson;
using UnityEngine.Events;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using UnityEngine.Networking;
using System.Threading;
using AppodealAds.Unity.Api;
using AppodealAds.Unity.Common;

public class BundleManager : MonoBehaviour, IInterstitialAdListener, IRewardedVideoAdListener {
	public delegate void BundleManagerEvent ();

	/// <summary>
	/// Raised whenever ShowLoading is set to false, which marks the end of a scene switch.
	/// </summary>
	public event BundleManagerEvent SceneLoaded;
	/// <summary>
	/// Raised from the IsAdsEnabled setter after the new value is stored.
	/// </summary>
	public event BundleManagerEvent AdsEnabledChanged;

	public LoadingScreen LoadingScreen;
	public ToastMessage toast;
    public GoogleAnalyticsV4 googleAnalytics;

	public bool IsReady { get; set; }
	public bool InDownload { get; set; }
	public string NextSongName { get; set; }
	public int CurrentEarning { get; set; }
	/// <summary>
	/// Base that LoadRemoteSongs and LoadServerSettings append their API paths to.
	/// </summary>
	public const string serverUrl = "http://songserver.example/";

	/// <summary>
	/// Set by the first object to run Awake; any later copy destroys itself.
	/// </summary>
	private static BundleManager instance;
	public static BundleManager Instance {get{return instance;}}

	/// <summary>
	/// Keyed by bundle name, such as "thumb_std"; LoadSceneCoroutine also stores a song's
	/// environment bundle here under the target scene name.
	/// </summary>
	private Dictionary<string, AssetBundle> sharedBundles;
	/// <summary>
	/// Keyed by target scene name; a reload replaces the entry.
	/// </summary>
	private Dictionary<string, AssetBundle> sceneBundles;
	/// <summary>
	/// Download progress from 0 to 1 per URL: DownloadAndCacheAsync writes it, DownloadProgress
	/// reads it, and ClearDownloadProgress drops it once a download's callback runs.
	/// </summary>
	private Dictionary<string, float> progresses;

	private float downloadProgress;

	/// <summary>
	/// Scene to load after "loadingScene"; the value "menu" selects the menu dependency set and the
	/// built-in "scenes_std" bundle.
	/// </summary>
	private string targetSceneName;

	/// <summary>
	/// Static so the static GetSetting overloads can read it; LoadServerSettings fills it once from
	/// Awake.
	/// </summary>
	private static Dictionary<string, string> serverSettings;

	private Canvas canvas;
	private bool isShowingAd;
	/// <summary>
	/// Non-null only while a scene load runs, so that Update passes its progress to the loading
	/// screen; LevelWasLoaded clears it.
	/// </summary>
	private AsyncOperation asyncOp;

	public int SelectedLevel {
		get;set;
	}

	/// <summary>
	/// Both file names start relative and become full paths only when Awake combines them with
	/// persistentDataPath.
	/// </summary>
	private string settingsFile="settings.json";
	private string remoteList="remoteSongs.json";
    private string appKey = "YOUR_APPODEAL_APP_KEY";
	private string appsflyerKey="YOUR_APPSFLYER_APP_ID";

	private SongRow currentSong;
	/// <summary>
	/// The setter copies fields into a SongRow it owns, so later edits to the caller's row don't
	/// reach currentSong, and rewrites such as the EnvUrl one in LoadSceneCoroutine don't reach the
	/// caller.
	/// </summary>
	public SongRow CurrentSong {
		get {
			return currentSong;
		}
		set {
			// Null detaches the song, as LoadBuiltInScene does for scenes that aren't songs.
			if (value==null) {
				currentSong=null;
                return;
			}
            if (currentSong == null) {
                currentSong = new SongRow();
            }
			currentSong.Author=value.Author;
			currentSong.Chapter=value.Chapter;
			currentSong.DownloadPrice=value.DownloadPrice;
			currentSong.EnvUrl=value.EnvUrl;
			currentSong.Id=value.Id;
			currentSong.Locked=value.Locked;
			currentSong.Name=value.Name;
			currentSong.Number=value.Number;
			currentSong.PreviewURL=value.PreviewURL;
			currentSong.SceneName=value.SceneName;
			currentSong.UnlockPrice=value.UnlockPrice;
			currentSong.URL=value.URL;
		}
	}

    public bool IsShowingAds
    {
        get { return isShowingAd; }
    }

	/// <summary>
	/// Builds the PlayerPrefs key prefix by removing spaces and lowercasing, e.g. "My Song" becomes
	/// "mysong".
	/// </summary>
	public static string TrimSongName(string s) {
		return s.Replace(" ", string.Empty).ToLower();
    }

    public static string LocalList
    {
        get { 
			return Path.Combine(Application.streamingAssetsPath, "localSongs.json");
        }
    }

    public bool IsAdsEnabled {
        get {
			// Ads count as enabled until something stores 0.
			return PlayerPrefs.GetInt("ads_enabled", 1).Equals(1);
        }
        set {
			PlayerPrefs.SetInt("ads_enabled", value ? 1 : 0);
            if (AdsEnabledChanged != null) AdsEnabledChanged();
        }
    }

    public bool ShowLoading
    {
        get{return LoadingScreen.gameObject.activeSelf;}
        set{
            LoadingScreen.Shown = value;
            if (!value && SceneLoaded!=null)
                SceneLoaded();
        }
    }

	/// <summary>
	/// Returns 0 for an empty URL, or for one whose download hasn't started or has already been
	/// cleared.
	/// </summary>
	public float DownloadProgress(string url) {
        lock (progresses)
        {
            if (url.Equals(string.Empty) || !progresses.ContainsKey(url)) return 0f;
            return progresses[url];
        }
    }

    public void ClearDownloadProgress(string url)
    {
        if (progresses.ContainsKey(url))
            progresses.Remove(url);
    }

	public AssetBundle GetSharedBundle(string bundleName) {
		if (sharedBundles.ContainsKey(bundleName)) {
			return sharedBundles[bundleName];
		}
		return null;
	}

	public UnityEngine.Object GetAssetFromSharedBundle<T>(string bundleName, string assetName, Type assetType) {
		AssetBundle bundle=GetSharedBundle(bundleName);
		// Returns null when the bundle isn't loaded or doesn't hold the asset.
		if (bundle!=null && bundle.Contains(assetName)) {
			return bundle.LoadAsset<UnityEngine.Object>(assetName);
			}
		return null;
		}

	/// <summary>
	/// Keeps the higher of the stored and new value under "&lt;trimmed name&gt;_stars". With a
	/// stored 2, an input of 3 stores and returns 3, and an input of 1 returns 2. With no current
	/// song, the input comes back unchanged.
	/// </summary>
	public int SaveBestStars(int s) {
		if (Instance==null ||Instance.CurrentSong==null) return s;
		string k=TrimSongName(Instance.CurrentSong.Name)+"_stars";
		int best=PlayerPrefs.GetInt(k, 0);
		if (s>best) PlayerPrefs.SetInt(k, best=s);
		return best;
		}

	/// <summary>
	/// Works the same way as SaveBestStars, under the "_score" key.
	/// </summary>
	public int SaveBestScore(int score) {
		if (Instance==null ||Instance.CurrentSong==null) return score;
		string key=TrimSongName(Instance.CurrentSong.Name)+"_score";
		if (key==string.Empty) return 0;
		int best=PlayerPrefs.GetInt(key, 0);
		if (score>best) PlayerPrefs.SetInt(key, best=score);
		return best;
		}

    /// <summary>
    /// In local mode, reads the cached list if one exists. Otherwise GetBytesFromUrl fetches from
    /// the server synchronously and the reply overwrites the cache file. The callback receives null
    /// when the data is missing or can't be parsed.
    /// </summary>
    public IEnumerator LoadRemoteSongs(bool isLocal, System.Action<List<LevelItem>> callback, MainMenu menuRef)
    {
        string url = serverUrl + "api/v0/client/android/songs?version=2";
        byte[] bytes=null;
        // remoteList is a full path only after Awake has run.
        if (isLocal && File.Exists(remoteList)) {
			bytes = GetBytesFromUrl("file://"+remoteList, 0f);
        	yield return null;
        } else {
			bytes=GetBytesFromUrl(url, 5);
		    if (bytes!=null && bytes.Length>0) {
		        using (StreamWriter writer = File.CreateText(remoteList)) {
		            writer.Write(Encoding.UTF8.GetString(bytes));
		        }
		    }
        }
        yield return null;
        List<LevelItem> res = CreateSongsFromJSON(bytes, menuRef);
        callback(res);
    }

	/// <summary>
	/// Expects an object holding a "songs" array. Entries without "scene", "name" or "author" are
	/// skipped. Each kept entry becomes a hidden LevelItem made by menu.CreateSongRow. Returns null
	/// for null bytes, a missing or empty array, or any exception; if every entry is skipped, it
	/// returns an empty list instead.
	/// </summary>
	public List<LevelItem> CreateSongsFromJSON(byte[] bytes, MainMenu menu) {
		if (bytes==null) return null;
		List<LevelItem> songs=null;
        string platformString = "android";
        string fileForPlatformKey = "file_" + platformString;

        try {
			JsonData data=JsonMapper.ToObject(Encoding.UTF8.GetString(bytes));
			if (data==null || !data.ContainsKey("songs")) {
				return null;
			}
			JsonData songsObj=data["songs"];
			JsonData songData;
			JsonData packageUrl;
			int len=songsObj.Count;
			if (len>0)
				songs=new List<LevelItem>();
			else return null;
			for(int i=0;i<len;i++) {
                songData = songsObj[i];
                string songURL = string.Empty;
                string songScene = string.Empty;

                // The package URL is optional; when it's absent the row gets an empty URL.
                if (songData.ContainsKey(fileForPlatformKey)) {
                    packageUrl = songData[fileForPlatformKey];
                    songURL = packageUrl["url"].ToString();
                }
                if (songData.ContainsKey("scene") && songData["scene"] != null) {
                    songScene = songData["scene"].ToString();
                } else {
						continue;
					}

                LevelItem item;
                SongRow row;
				if (songData.ContainsKey("name") && songData["name"]!=null && songData.ContainsKey("author") && songData["author"]!=null) {
					item=menu.CreateSongRow(songData["name"].ToString(), songData["author"].ToString(), songURL, songScene);
					row=item.Row;
                    item.gameObject.SetActive(false);
					songs.Add(item);
				} else continue;
				// Without "id" the row keeps whatever Id CreateSongRow gave it, and that Id
				// decides its place in the final sort.
				if (songData.ContainsKey("id") && songData["id"]!=null) 
					row.Id=int.Parse(songData["id"].ToString());
				int chapter=0;
				// A missing or non-numeric chapter becomes 0.
				if (songData.ContainsKey("chapter")&& songData["chapter"]!=null) int.TryParse(songData["chapter"].ToString(), out chapter);
				row.Chapter=chapter;
				// The preview comes from song_preview.android.url; any missing level leaves an
				// empty string.
				if (songData.ContainsKey("song_preview")
					&& songData["song_preview"]!=null
					&& songData["song_preview"].ContainsKey(platformString)
					&& songData["song_preview"][platformString]!=null
					&& songData["song_preview"][platformString].ContainsKey("url")
					&& songData["song_preview"][platformString]["url"]!=null) {
					row.PreviewURL=songData["song_preview"][platformString]["url"].ToString();
				} else row.PreviewURL=string.Empty;
				if (songData.ContainsKey("resource_package")
					&& songData["resource_package"]!=null
					&& songData["resource_package"].ContainsKey(platformString)
					&& songData["resource_package"][platformString]!=null
					&& songData["resource_package"][platformString].ContainsKey("url")
					&& songData["resource_package"][platformString]["url"]!=null) {
					row.EnvUrl=songData["resource_package"][platformString]["url"].ToString();
				} else row.EnvUrl=string.Empty;
				// A price above 0 locks the song: a price of 50 gives UnlockPrice 50 and Locked
				// true, while 0 leaves it unlocked. Without "price", both keep their created
				// values.
				if (songData.ContainsKey("price") && songData["price"]!=null) 
					row.Locked=(row.UnlockPrice=int.Parse(songData["price"].ToString()))>0;
			}
		} catch (NullReferenceException ex) {
			// Returns null even when rows were already made through menu.CreateSongRow before the
			// failure.
			Debug.Log(string.Format("pianoflight: (Creating Songs) Null reference exception during parsing songs JSON:{0}", ex.Message));
            return null;
		} catch (Exception ex) {
			Debug.Log(string.Format("pianoflight: (Creating Songs) Unhandled during parsing songs JSON:{0}", ex.Message));
            return null;
		}

        // Orders rows by ascending Id.
        songs.Sort((a, b) => a.Row.Id.CompareTo(b.Row.Id));

		return songs;
    }

    /// <summary>
    /// Only the first instance initializes; duplicates are destroyed. The analytics session starts
    /// in both branches.
    /// </summary>
    private void Awake()
    {
        AppsFlyer.setAppsFlyerKey ("YOUR_APPSFLYER_DEV_KEY");
        AppsFlyer.setAppID(appsflyerKey);
        if (instance == null)
            {
			LoadingScreen.SetProgress(0f);
			ShowLoading = true;
            DOTween.Init();
            DOTween.defaultUpdateType = UpdateType.Late;
            DOTween.defaultAutoKill = true;
            string v=PlayerPrefs.GetString("version", string.Empty);
            PlayerPrefs.SetString("version", Application.version);
            // A stored version that differs from the running one, including the empty default on
            // first run, wipes the cache. LoadFromCacheOrDownload then fetches bundles again
            // instead of reusing version 0 entries.
            if (!v.Equals(Application.version)) {
				Caching.CleanCache ();
			}
            SelectedLevel = 0;
            DontDestroyOnLoad (gameObject);
			Application.targetFrameRate=60;
			instance=this;
            IsReady = false;
            isShowingAd = false;
            sceneBundles = new Dictionary<string, AssetBundle>();
			sharedBundles = new Dictionary<string, AssetBundle>();
            serverSettings = new Dictionary<string, string>();
			remoteList=Path.Combine(Application.persistentDataPath, remoteList);
			settingsFile = Path.Combine(Application.persistentDataPath, settingsFile);
			progresses=new Dictionary<string, float>();
            InitAppodeal();
			// Runs synchronously, so Awake waits for the settings request or its stall timeout.
			LoadServerSettings();
        } else {
            DestroyObject (gameObject);
        }
        if (googleAnalytics != null) {
            googleAnalytics.StartSession();
        }
    }

    /// <summary>
    /// Sounds load first, then fonts, then language, and only then is the app marked ready.
    /// LevelWasLoaded is subscribed only at that point, so this first menu load calls
    /// LoadDependencies and LoadSceneCoroutine directly rather than going through "loadingScene".
    /// </summary>
    void Start()
    {
        SoundManager.Instance.BgEnabled = PlayerPrefs.GetInt("bgSoundEnabled", 1) == 1;
        SoundManager.Instance.MistakeEnabled = PlayerPrefs.GetInt("missSoundEnabled", 1) == 1;
        SoundManager.Instance.GlobalVolume = PlayerPrefs.GetFloat("volume", 1f);

        UserController.Instance.Auth();
        StartCoroutine(SoundManager.Instance.LoadSounds(
		() => LocalizationManager.Instance.LoadFonts(
		() => LocalizationManager.Instance.LoadLanguage(string.Empty, false, 
		() => {
                IsReady = true;
                SceneManager.sceneLoaded += LevelWasLoaded;
                targetSceneName = "menu";
                LoadDependencies(true, () => StartCoroutine(LoadSceneCoroutine()));
			}))));
    }

    public void ReapplyShaders() {

    }

    /// <summary>
    /// Registers this object as the listener for both ad types before initializing, so the close
    /// callbacks can reset isShowingAd.
    /// </summary>
    private void InitAppodeal() {
        Appodeal.disableNetwork("cheetah");
        Appodeal.setRewardedVideoCallbacks(this);
        Appodeal.setInterstitialCallbacks(this);
        Appodeal.initialize(appKey, Appodeal.REWARDED_VIDEO | Appodeal.INTERSTITIAL);
    }

    /// <summary>
    /// If no ad of adType is loaded, shows a toast unless silent and reports false. Otherwise waits
    /// delay seconds in real time, stops the background sound and shows the ad. While the show
    /// succeeded, it waits frame by frame until a close callback clears isShowingAd, then passes
    /// the show result to the callback.
    /// </summary>
    public IEnumerator ShowAd(int adType, System.Action<bool> callback = null, string placement = "", float delay = 0f, bool silent = false)
    {
        if (!(isShowingAd = Appodeal.isLoaded(adType)))
        {
            if (!silent)
                Instance.toast.Show(LocalizationManager.Instance.GetText("no_connection", string.Empty), 3f);
            if (callback != null)
                callback(false);
            yield break;
        }
        yield return new WaitForSecondsRealtime(delay);
        SoundManager.Instance.StopBGSound();
        bool res;
        if (placement.Equals(string.Empty))
            res = Appodeal.show(adType);
        else
            res = Appodeal.show(adType, placement);
        if (!(isShowingAd = res) && !silent)
            Instance.toast.Show(LocalizationManager.Instance.GetText("no_connection", string.Empty), 3f);
        while (isShowingAd && res)
        {
            yield return new WaitForEndOfFrame();
        }
        if (callback != null)
            callback(res);
    }

    public void ShowAdRewarded(System.Action<bool> callback=null, string placement="") {
        StartCoroutine(ShowAd(Appodeal.REWARDED_VIDEO, callback, placement));
    }

    #region Shared Functions
	/// <summary>
	/// Finds the shared bundle with asset  called 'name'
	/// </summary>
	/// <returns><c>true</c>, if shared bundle with asset was found, <c>false</c> otherwise.</returns>
	public bool FindSharedBundleWithAsset(string name, out AssetBundle bundle) {
		bundle=null;
		if (name==null || name.Equals(string.Empty)) return false;
		foreach(AssetBundle b in sharedBundles.Values) {
			if (b.Contains(name)) {
				bundle=b;
				return true;
			}
		}
		return false;
	}

	/// <summary>
	/// Gets shared bundle by it's name
	/// </summary>
	/// <returns><c>true</c>, if bundle was gotten, <c>false</c> if it wasn't found.</returns>
	/// <param name="name">Name.</param>
	public bool GetSharedBundle(string name, out AssetBundle bundle) {
		if (!sharedBundles.ContainsKey(name)) {
			bundle=null;
			return false;
		}
		bundle=sharedBundles[name];
		return true;
	}

	/// <summary>
	/// Busy-waits on a WWW request. Each time the wall-clock second changes without any change in
	/// progress, the stall count goes up by one. Returns null on error or once the count exceeds
	/// timeout; a timeout of 0 waits without limit. With timeout 5, the sixth stalled second gives
	/// null.
	/// </summary>
	public static byte[] GetBytesFromUrl(string URL, float timeout=0)
    {
		int startTime=0;
		float progress=0;
		float maxTimeout=0;
        using (WWW www = new WWW(URL) )
        {
            while (!www.isDone)
			{
				int thisTime=DateTime.Now.Second;
				if(startTime!=thisTime) {
					if (progress==www.progress) maxTimeout++;
					progress=www.progress;
				}
                if ((www.error != null) || timeout!=0 && timeout<maxTimeout) {
					return null;
                    }
                startTime=DateTime.Now.Second;
            }

            return www.bytes;
        }
    }

    /// <summary>
    /// Gets server setting value (Integer)
    /// </summary>
    /// <returns>The setting.</returns>
    public static int GetSetting(string name, int def=0) {
		// A missing name returns def. A present value that doesn't parse returns 0, because
		// TryParse overwrites def: "abc" gives 0.
		if (name==null || name.Equals(string.Empty) || serverSettings==null || !serverSettings.ContainsKey(name)) return def;
		int.TryParse(serverSettings[name], out def);
		return def;
	}

	/// <summary>
	/// Gets server setting value (String)
	/// </summary>
	/// <returns>The setting.</returns>
	public static string GetSetting(string name, string def="") {
		// Returns the raw string stored for the key, with def only when the key is missing.
		if (name==null || name.Equals(string.Empty) || serverSettings==null || !serverSettings.ContainsKey(name)) return def;
		return serverSettings[name];
	}

	/// <summary>
	/// Loads bundles required for Menu or Scene to run (until they are in cache storage)
	/// </summary>
	/// <param name="isMenu">If set to <c>true</c> is menu.</param>
	public void LoadDependencies(bool isMenu, System.Action callback=null) {
		Queue<string> queue=new Queue<string>();
		queue.Enqueue("materials_std");
		queue.Enqueue("models_std");
        queue.Enqueue("thumb_std");
        queue.Enqueue("texture_shared_std");
        if (isMenu) {
			queue.Enqueue("texture_menu_std");
			queue.Enqueue("prefabs_menu");
		} else {
			queue.Enqueue("texture_lvl_std");
			queue.Enqueue("prefabs_lvl");
		}
		queue.Enqueue("prefabs_shared");
		ShowLoading=true;
		StartCoroutine(LoadResources(queue, callback, queue.Count, true));
	}
    #endregion

    public bool CheckURL(string URL)
    {
        // Relative names such as "scenes_std" fail this test, and callers then put LocalBundlePath
        // in front of them.
        return Uri.IsWellFormedUriString(URL, UriKind.Absolute);
    }

    public void LoadBuiltInScene(string name)
    {
        // With no song attached, SaveBestStars and SaveBestScore return their input unchanged.
        CurrentSong = null;
        targetSceneName = name;
        AsyncLoadLevel(targetSceneName);
    }

    public void LoadSongScene(SongRow row)
    {
        CurrentSong = row;
        LoadingScreen.SetTitle(row.Name);
        targetSceneName = CurrentSong.SceneName;
        AsyncLoadLevel(targetSceneName);
    }

    /// <summary>
    /// From any other scene this loads "loadingScene" after 0.3 s, and LevelWasLoaded continues
    /// from there. When "loadingScene" is already active, it loads levelName directly without
    /// loading bundles.
    /// </summary>
    public void AsyncLoadLevel(string levelName)
    {
        ShowLoading = true;
        if (SceneManager.GetActiveScene().name != "loadingScene")
        {
            StartCoroutine(Invocation.ExecuteAfterTime(0.3f, () => SceneManager.LoadSceneAsync("loadingScene")));
            asyncOp = null;
        }
        else
            asyncOp = SceneManager.LoadSceneAsync(levelName);
        // With asyncOp null, LoadProgress simply ends on its next step.
        StartCoroutine(LoadProgress());
    }


    /// <summary>
    /// Polls every 0.1 s in real time and records progress under BundleURL. timeElapsed grows only
    /// while progress stays the same, so the timeout measures stall time: 90 s means 900 polls
    /// without progress. An error or timeout gives callback(null, exception), and success passes
    /// the loaded bundle.
    /// </summary>
    public IEnumerator DownloadAndCacheAsync(string BundleURL, System.Action<AssetBundle, System.Exception> callback = null
                                                , int version = 0, float timeout=90.0f)
    {
        float timeElapsed = 0f;
        float prevProgress = 0f;
        float checkFreq = 0.1f;
        // Wait for the Caching system to be ready
        if (!progresses.ContainsKey(BundleURL))
            progresses.Add(BundleURL, 0f);
        while (!Caching.ready)
            yield return null;

		// Download the file pass in the callback which will be called
		// when the file has been downloaded
		using (WWW www = WWW.LoadFromCacheOrDownload(BundleURL, version)) {
			while (!www.isDone)
            {
                progresses[BundleURL] = www.progress;
				if (prevProgress == www.progress) {
					timeElapsed += checkFreq;
				}
                if ((www.error != null) || timeElapsed>=timeout)
				{
                    if (callback != null)
                        callback(null,  new Exception("WWW error:" +(www.error==null?"Timeout exceeded!":www.error)+ " " + BundleURL));
                    www.Dispose();
                    yield break;
				}
				prevProgress = www.progress;
				yield return new WaitForSecondsRealtime(checkFreq);
            }
            if (callback!=null)
                    callback(www.assetBundle, www.error == null ? null : new Exception("WWW error:" + www.error + " " + BundleURL));
		} // memory is freed from the web stream (www.Dispose() gets called implicitly)
    }

    /// <summary>
    /// Releases the scene bundle, freeing up the memory
    /// </summary>
    /// <param name="name">Name.</param>
    /// <param name="isTotal">If set to <c>true</c> is total.</param>
    public void ReleaseScene(string name, bool isTotal) {
		// Unloads the scene bundle if it's present and always removes its key.
		ReleaseBundle(sceneBundles, name, isTotal);
	}

	/// <summary>
	/// Releases the resources.
	/// </summary>
	/// <param name="isTotal">If set to <c>true</c> is total.</param>
	/// <param name="callback">Callback.</param>
	public IEnumerator ReleaseResources(bool isTotal, System.Action callback=null) {
        foreach(string k in sharedBundles.Keys)
        {
			yield return new WaitForEndOfFrame();
            if (sharedBundles[k]!=null)
                sharedBundles[k].Unload(isTotal);
        }
        sharedBundles.Clear();
        if (callback!=null) callback();
        yield return null;
	}

	/// <summary>
	/// Loads common resources like models, textures
	/// </summary>
	/// <param name="queue">Queue.</param>
	/// <param name="callback">Callback.</param>
    public IEnumerator LoadResources(Queue<string> queue, Action callback, int totalCount, bool isProgress) {
		if(queue.Count > 0) {
			string bundleName=queue.Dequeue();
            string filePath=Path.Combine(LocalBundlePath, bundleName);
            yield return StartCoroutine(DownloadAndCacheAsync(filePath, (newBundle, ex) => {
                if (isProgress)
                    LoadingScreen.SetProgress(1f - ((float)queue.Count / (totalCount+1)));
                ClearDownloadProgress(filePath);
                if (!sharedBundles.ContainsKey(bundleName))
                    sharedBundles.Add(bundleName, newBundle);
                StartCoroutine(LoadResources(queue, callback, totalCount, isProgress));
            }));
		} else if (callback!=null) callback();
	}

	/// <summary>
	/// Loads thumb for level preview
	/// </summary>
	/// <returns>The thumb.</returns>
	/// <param name="envName">Level name.</param>
	/// <param name="callback">Callback.</param>
    public IEnumerator LoadThumb(string envName, System.Action<Texture> callback, string url="")
    {
		AssetBundle bundle=null;
		if (url==string.Empty) {
			// The menu already holds thumb_std as a shared bundle, and a bundle loads only once.
			if ((bundle=GetSharedBundle("thumb_std"))!=null) {
				callback(bundle.LoadAsset<Texture>(envName));
				yield break;
			}
			url = LocalBundlePath + "/thumb_std";
        }
        if (!Uri.IsWellFormedUriString(url, UriKind.Absolute))
            url = LocalBundlePath + "/" + url;
        if (Uri.IsWellFormedUriString(url, UriKind.Absolute))
        {
            using (WWW www = WWW.LoadFromCacheOrDownload(url, 0))
            {
                yield return www;
				if (www.error != null) {
					callback(null);
                    yield break;
                    }
                bundle = www.assetBundle;
                callback(bundle.LoadAsset<Texture>(envName));
                // Unloading with false drops the bundle but keeps the texture already handed to
                // the callback.
                bundle.Unload(false);
            }
        }
        yield return null;
    }
    #region Private Scene Functions
	/// <summary>
	/// Only the arrival of "loadingScene" starts bundle loading; any other scene just ends the
	/// progress updates.
	/// </summary>
	void LevelWasLoaded(Scene s, LoadSceneMode m) {
		asyncOp=null;
		if (s.name.Equals("loadingScene")) {
			ShowLoading=true;
			LoadDependencies(targetSceneName.Equals("menu"), () => StartCoroutine(LoadSceneCoroutine()));
		}
	}

    /// <summary>
    /// For a song, loads the environment bundle first and stores it in sharedBundles under the
    /// target scene name. Then it loads the scene bundle from the song URL, or from "scenes_std"
    /// for the menu, and finally loads the scene itself.
    /// </summary>
    private IEnumerator LoadSceneCoroutine()
    {
        string sceneUrl;
        if (!targetSceneName.Equals("menu"))
        {
            sceneUrl = CurrentSong.URL;
            // A relative EnvUrl is rewritten on the stored copy into a local path built from
            // EnvName.
            if (!Uri.IsWellFormedUriString(CurrentSong.EnvUrl, UriKind.Absolute))
            {
                CurrentSong.EnvUrl = Path.Combine(LocalBundlePath, CurrentSong.EnvName);
            }
            yield return StartCoroutine(DownloadAndCacheAsync(CurrentSong.EnvUrl, (envBundle, ex) =>
            {
                ClearDownloadProgress(CurrentSong.EnvUrl);
                if (!(ex == null || CurrentSong.EnvName.Equals(string.Empty)))
                {
					//Unable to load
				}
                else if (!sharedBundles.ContainsKey(targetSceneName))
                    sharedBundles.Add(targetSceneName, envBundle);
            }));
        } else
            sceneUrl = "scenes_std";
        if (!CheckURL(sceneUrl))
            sceneUrl = Path.Combine(LocalBundlePath, sceneUrl);
        bool failed = false;
        yield return StartCoroutine(DownloadAndCacheAsync(sceneUrl, (sceneBundle, ex) =>
        {
            ClearDownloadProgress(sceneUrl);
			LoadingScreen.SetProgress(1f);
            // A song whose scene can't be had goes back to the menu, saying why.
            if (failed = ex != null && !targetSceneName.Equals("menu"))
                return;

            if (!sceneBundles.ContainsKey(targetSceneName))
                sceneBundles.Add(targetSceneName, sceneBundle);
            else sceneBundles[targetSceneName] = sceneBundle;

        }));
        // Reruns LevelWasLoaded with "menu" as the target. This goes ahead only if the active
        // scene is "loadingScene", since that handler ignores other scenes.
        if (failed)
        {
            toast.DefaultPosition();
            toast.Show(LocalizationManager.Instance.GetText("internet_connection", string.Empty), 4f);
            CurrentSong = null;
            targetSceneName = "menu";
            LevelWasLoaded(SceneManager.GetActiveScene(), LoadSceneMode.Single);
            yield break;
        }
        asyncOp = SceneManager.LoadSceneAsync(targetSceneName);
    }
    #endregion

    private void OnApplicationQuit()
    {
        if (googleAnalytics != null) {
            googleAnalytics.StopSession();
        }
    }

    /// <summary>
    /// Mirrors scene load progress to the loading screen each frame while asyncOp is set.
    /// </summary>
    void Update() {
		if (asyncOp!=null) {
			LoadingScreen.SetProgress(asyncOp.progress);
		}
    }

    /// <summary>
    /// Prefers a fresh server reply and caches it to settingsFile; without one it reads the cached
    /// file. Expects an array of {key, value} objects. A duplicate key makes Dictionary.Add throw.
    /// </summary>
    void LoadServerSettings() {
        string url = serverUrl + "api/v0/client/settings";
        byte[] bytes = GetBytesFromUrl(url, 5f);
        if(bytes!=null && bytes.Length>0) {
            using (StreamWriter writer = File.CreateText(settingsFile)) {
                writer.Write(Encoding.UTF8.GetString(bytes));
            }
        } else if (File.Exists(settingsFile)) {
            bytes = GetBytesFromUrl("file://"+settingsFile, 0);
        }
		if (bytes!=null) {
			JsonData response = JsonMapper.ToObject(Encoding.UTF8.GetString(bytes));
			if (response.IsArray) {
				int len=response.Count;
				for(int i=0;i<len;i++) {
					serverSettings.Add(response[i]["key"].ToString(), response[i]["value"].ToString());
				}
			}
		}
    }

	private IEnumerator LoadProgress()
	{
		yield return asyncOp;
	}

	/// <summary>
	/// Unloads the named bundle if it's present, and removes the key whenever removeRef is true.
	/// </summary>
	private void ReleaseBundle(Dictionary<string, AssetBundle> dict, string name, bool isTotal, bool removeRef=true) {
		if (dict!=null && dict.ContainsKey(name)) {
			if (dict[name]!=null) dict[name].Unload(isTotal);
		}
		if (removeRef)
			dict.Remove(name);
	}

    public string LocalBundlePath
    {
        get
        {
            return Application.streamingAssetsPath + "/AssetBundles";
        }
    }

    #region AppodealCallbacks
    public void onRewardedVideoLoaded()
    {
    }

    public void onRewardedVideoFailedToLoad()
    {
    }

    public void onRewardedVideoShown()
    {
    }

    public void onRewardedVideoClosed()
    {
        // Ends the wait loop in ShowAd.
        isShowingAd = false;
    }

    public void onRewardedVideoFinished(int amount, string name)
    {
    }

    public void onInterstitialLoaded()
    {
    }

    public void onInterstitialFailedToLoad()
    {
    }

    public void onInterstitialShown()
    {
    }

    public void onInterstitialClicked()
    {
    }

    public void onInterstitialClosed()
    {
        // Ends the wait loop in ShowAd.
        isShowingAd = false;
    }
    #endregion
}
