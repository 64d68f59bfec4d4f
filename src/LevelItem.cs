/*
 * Drives one song card in the level menu. The card shows title, author, lock, download price,
 * stars and best score, and on click expands into a preview with an unlock, download or start
 * button suited to its state. Init must run with the menu after Row is set; it fills the text and
 * the per-card fill material, and ShowObjects then derives isCached from the asset cache and sets
 * what is visible. Expanding collapses the menu's previously selected card and registers this one.
 * Downloads fetch the level and environment bundles as one coroutine group under BundleManager's
 * InDownload flag, which also blocks level loading until they finish.
 */
using System;
using System.Collections;
using DG.Tweening;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;

public class LevelItem : MonoBehaviour, IPointerClickHandler
{
	public TextMeshPro title, author, score, downloadPriceText;
	public GameObject scroll;
	public PreviewController preview;
	public StarsController stars;

	public GameObject Lock;
	public GameObject startButton, downloadButton, downloadActiveText, downloadInActiveText;
	public GameObject unlockButton;
	public TextMeshPro levelPriceText;

	public GameObject downloadFill, downloadSpinner;
	public TextMeshPro progress;

	public ParticlesRunner pr;

	public GameObject loadCloud;

	protected SongRow row;
	public int ctrlIndex { get; set; }
	/// <summary>
	/// Set true by Init, so clicks are ignored until then.
	/// </summary>
	public bool interactable { get; set; }
	protected bool activated;
	protected LevelMenu levelMenu;
	private bool isLocked;
	private bool isCached;
	bool downloading;
	bool isTutorial;
	bool isDownloadAvailable;

	Tweener t_shake;

	/// <summary>
	/// Ignored unless the card is interactable, no MainMenu.crumbs are pending, and this card is
	/// the menu's TargetSong. A click only expands; collapsing happens when another card expands.
	/// </summary>
	public void OnPointerClick(PointerEventData eventData)
	{
		if (!interactable || MainMenu.crumbs.Count > 0 || levelMenu.TargetSong != this)
		{
			return;
		}
		if (!activated)
		{
			Expand();
		}
	}

	public SongRow Row {
		get { return row; }
		set { 
			row = value;
		}
	}

	private bool isLoading;

	public bool IsLoading {
		get { return isLoading; }
	}

	public virtual bool IsPlayable
	{
		get {
			// A null row, or the row named "_royal", is not playable.
			return row != null && row.Name != "_royal";
		}
	}

	// Events methods
	void OnEnable()
	{
		// These subscriptions are paired with the removals in OnDisable.
		LocalizationManager.LanguageLoaded += LanguageChanged;
		UserController.Instance.UserCoinsChanged += UpdateDownloadState;
		// A download cut off while the card was hidden starts again.
		if (downloading)
			StartCoroutine(DownloadCoroutine());
	}

	void OnDisable()
	{
		LocalizationManager.LanguageLoaded -= LanguageChanged;
		UserController.Instance.UserCoinsChanged -= UpdateDownloadState;

		// Ends any running price shake.
		TweenerHelper.KillSafe(t_shake);
		// Hiding the card stops its download coroutines, so they no longer count in their group.
		if (downloading)
			this.LeaveGroups();
	}

	void OnDestroy()
	{
		// A download that goes with the card ends its hold on other downloads and level loads.
		if (downloading)
			BundleManager.Instance.InDownload = false;
	}

	/// <summary>
	/// Chapters beyond the material list wrap by repeated subtraction, so chapter 7 with 3
	/// materials uses material 1; a negative chapter changes nothing. Every slot gets the same
	/// material, and the particles get its colour lightened a quarter toward white. The array is
	/// assigned whole because sharedMaterials returns a copy.
	/// </summary>
	public void SetScrollMaterial(int chapter, LevelMenu lvlMenu = null)
	{
		if (chapter < 0)
			return;
		if (lvlMenu == null)
			lvlMenu = levelMenu;
		SkinnedMeshRenderer scrollRend = scroll.GetComponentInChildren<SkinnedMeshRenderer>();
		Material[] ms = new Material[scrollRend.sharedMaterials.Length];
		while (chapter >= lvlMenu.ChapterMats.Length)
			chapter -= lvlMenu.ChapterMats.Length;
		for (int k = 0; k < scrollRend.sharedMaterials.Length; k++)
		{
			ms[k] = lvlMenu.ChapterMats[chapter];
		}
		if (pr != null)
		{
			pr.SetColor(Color.Lerp(lvlMenu.ChapterMats[chapter].color, Color.white, 0.25f));
		}
		scrollRend.sharedMaterials = ms;
	}

	SkinnedMeshRenderer scrollRendBack;

	/// <summary>
	/// The scroll's sorting is set even without a row, but everything after needs Row to be set
	/// first.
	/// </summary>
	public virtual void Init(LevelMenu lvlMenu)
	{
		scrollRendBack = scroll.GetComponentInChildren<SkinnedMeshRenderer>();
		scrollRendBack.sortingLayerName = "GameFront";
		scrollRendBack.sortingOrder = 3;
		isLoading = false;
		if (row == null)
		{
			return;
		}
		if (trans == null)
		{
			trans = GetComponentsInChildren<Translatable>(true);
		}
		interactable = true;
		isTutorial = row.SceneName.Equals("tutorial");
		levelMenu = lvlMenu;
		if(preview != null) preview.Init();
		SetScrollMaterial(row.Chapter);
		preview.SetPaperColor(levelMenu.GetChapterColor(row.Chapter));

        // The number shown is the card's menu index minus 2 minus its chapter, so index 5 in
        // chapter 1 shows 2.
        row.Number = levelMenu.LevelIndex(this) -2 - row.Chapter;
        title.text = string.Format("{0}. {1}", row.Number, LocalizationManager.Instance.GetText(row.Name, string.Empty));
		author.text = row.Author;
		author.font = LocalizationManager.Instance.GetFont();


        // A value stored under the trimmed song name plus "_lock" overrides the row's default. Any
        // nonzero value means locked, and Unlock writes 0.
        isLocked = PlayerPrefs.GetInt(BundleManager.TrimSongName(row.Name) + "_lock", row.Locked ? 1 : 0) != 0;

		// download fill material
		downloadFillMat = Instantiate(downloadFill.GetComponent<SpriteRenderer>().material) as Material;
		downloadFillMat.EnableKeyword("_thresholdY");
		downloadFill.GetComponent<SpriteRenderer>().material = downloadFillMat;

		if (progress != null)
		{
			progress.font = LocalizationManager.Instance.GetFont();
		}
		ShowObjects();
	}
													
	/// <summary>
	/// The thumbnail loads in the background. The preview is shown in full colour and brought alive
	/// only when it is set and the card is cached; otherwise it is grey. Buttons appear after a
	/// one-second delay, the collider is turned off so further clicks stop, and the previous
	/// selection collapses before this card takes its place.
	/// </summary>
	public virtual void Expand()
	{
		if (activated)
			return;
		
		StartCoroutine(BundleManager.Instance.LoadThumb(isTutorial ? row.SceneName : row.EnvName, (texture) => {
			// texture
			if (texture != null && preview)
			{
				preview.SetBackTexture(texture);
			}
			// color
			if (preview.isSet && isCached)
			{
				preview.MakeAlive(1f);
				preview.SaturationY = 1f;
			}
			else
			{
				preview.SaturationY = 0f;
			}
		}, row.PreviewURL));

		SoundManager.Instance.PlayGUISound(SFX.selected, 1f, 0.2f);

		if (scroll != null)
		{
			scroll.GetComponent<Animator>().Play("unscroll");
		}

		pr.Play();

		gameObject.GetComponent<Animator>().Play("showInfo_noShine");

		loadCloud.SetActive(false);

		// While expanded, the star backing shows only on locked cards.
		stars.transform.parent.GetComponent<SpriteRenderer>().enabled = isLocked;

		downloadTotalText.gameObject.SetActive(!isLocked && !isCached);

		StartCoroutine(Invocation.ExecuteAfterTime(1f, delegate
		{
			Lock.SetActive(false);
			ShowButtons();
		}));

		gameObject.GetComponent<BoxCollider>().enabled = false;
		if (levelMenu.SelectedLevel != null)
		{
			levelMenu.SelectedLevel.Collapse();
		}

		levelMenu.SelectedLevel = this;
		activated = true;
	}

	/// <summary>
	/// Buttons hide at once, while the lock, download cloud and star backing return after one
	/// second.
	/// </summary>
	public virtual void Collapse()
	{
		if (!activated)
			return;
		
		SoundManager.Instance.PlayGUISound(5, 1f, 0.2f);

		preview.ChangeSepia(0.2f, 0.5f, 0f);

		if (scroll != null)
		{
			scroll.GetComponent<Animator>().Play("scroll");
		}

		gameObject.GetComponent<Animator>().Play("hideInfo_noShine");

		StartCoroutine(Invocation.ExecuteAfterTime(1f, delegate
		{
			Lock.SetActive(isLocked);
			loadCloud.SetActive(!isCached && !isLocked);
			stars.transform.parent.GetComponent<SpriteRenderer>().enabled = true;
		}));

		startButton.SetActive(false);
		downloadButton.SetActive(false);
		unlockButton.SetActive(false);

		gameObject.GetComponent<BoxCollider>().enabled = true;

		activated = false;
	}

	void LateUpdate()
	{
		// Runs only while this expanded, uncached card is downloading.
		if (!isTutorial && activated && !isCached && downloading)
		{
			downloadSpinner.transform.Rotate(new Vector3(0f, 0f, 1f));

			// The shown progress is the mean of the absolute level and environment progress, so
			// 0.6 and 0.2 show 40.00%. The preview's saturation follows it upward from 0.2.
			float downloadProgress = (Mathf.Abs(BundleManager.Instance.DownloadProgress(row.EnvUrl)) 
				+ Mathf.Abs(BundleManager.Instance.DownloadProgress(row.URL))) / 2f;

			progress.text = string.Format("{0:0.00}%", downloadProgress * 100f);

			preview.SaturationY = downloadProgress * preview.SizeY + 0.2f;
		}
	}

    protected Translatable[] trans;

    /// <summary>
    /// While any download runs, the load is refused with a toast. isLoading blocks repeat presses
    /// and is reset only by Init.
    /// </summary>
    public virtual void LoadLevel()
	{
		if (BundleManager.Instance.InDownload)
		{
			BundleManager.Instance.toast.DefaultPosition();
			BundleManager.Instance.toast.Show(LocalizationManager.Instance.GetText("downloading", string.Empty), 3f);
			return;
		}

		if (isLoading)
		{
			return;
		}
		isLoading = true;
		levelMenu.Stop();

		if (isTutorial)
			BundleManager.Instance.SelectedLevel = 2;
		
		// The next song's name is stored before the scene load starts.
		BundleManager.Instance.NextSongName = levelMenu.NextItemName(this);
		BundleManager.Instance.LoadSongScene(row);
	}

	/// <summary>
	/// Without enough stars, the price shakes, menu page 2 opens and nothing downloads. While any
	/// download runs, a toast is shown instead. downloading is set before the coroutine starts so
	/// that LateUpdate and OnEnable see it.
	/// </summary>
	public void DownloadLevel()
	{
		if (!isDownloadAvailable)
		{
			t_shake = downloadPriceText.transform.parent.DOShakePosition(1f, new Vector3(100f, 0f, 0f), 5);
			levelMenu.menu.pages[2].Show();
			SoundManager.Instance.PlayMistakeSound(2f, 1f);
			return;
		}

		if (BundleManager.Instance.InDownload || downloading)
		{
			BundleManager.Instance.toast.DefaultPosition();
			BundleManager.Instance.toast.Show(LocalizationManager.Instance.GetText("downloading", string.Empty), 3f);
			return;
		}

		LocalizationManager.Instance.Translate(score, "downloading");

		progress.gameObject.SetActive(true);
		downloadSpinner.SetActive(true);

		downloadButton.SetActive(false);

		downloading = true;

		StartCoroutine(DownloadCoroutine());
	}


	IEnumerator DownloadCoroutine()
	{
		BundleManager.Instance.InDownload = true;

		// The level bundle joins the "download_level" group owned by this card. A fetched bundle
		// is unloaded right away along with its assets, and a failure shows a connection toast.
		CoroutineExtension.ParallelCoroutinesGroup(BundleManager.Instance.DownloadAndCacheAsync(row.URL,
			(newBundle, ex) => {
				if(newBundle != null) {
					newBundle.Unload(true);
				} else if(ex != null) {
					BundleManager.Instance.toast.DefaultPosition();
					BundleManager.Instance.toast.Show(LocalizationManager.Instance.GetText("internet_connection", string.Empty), 4f);
				}
			}, 0, 20f), 
			this, "download_level"
			);

		// The environment bundle is fetched only when the row has a non-empty environment URL.
		if(row.EnvUrl != null && row.EnvUrl != string.Empty) {
			CoroutineExtension.ParallelCoroutinesGroup(BundleManager.Instance.DownloadAndCacheAsync(row.EnvUrl, 
				(newBundle, ex) => {
					if(newBundle != null) {
						newBundle.Unload(true);
					} else if(ex != null) {
						BundleManager.Instance.toast.DefaultPosition();
						BundleManager.Instance.toast.Show(LocalizationManager.Instance.GetText("internet_connection", string.Empty), 4f);
					}
				}, 0, 20f), 
				this, "download_level"
				);
		}

		// Polled each frame until the group reports it is no longer processing.
		while (CoroutineExtension.GroupProcessing("download_level")) {
			yield return null;
		}
		BundleManager.Instance.ClearDownloadProgress(row.URL);
		BundleManager.Instance.ClearDownloadProgress(row.EnvUrl);
		BundleManager.Instance.InDownload = false;
		preview.SaturationY = 1f;
		preview.MakeAlive(1f);

		score.text = string.Empty;
		progress.gameObject.SetActive(false);
		downloadSpinner.SetActive(false);

        downloading = false;

		// ShowObjects recomputes isCached, so after a failed download the card stays uncached and
		// ShowButtons brings the download button back.
		ShowObjects();
		ShowButtons();
	}

	/// <summary>
	/// A download is available when the price is at most the menu's stars plus the user's stars.
	/// For example, 12 stars against a price of 20 show "12/20", switch to the inactive text and
	/// set the fill threshold to 0.32. This also runs on every UserCoinsChanged event while the
	/// card is enabled.
	/// </summary>
	public virtual void UpdateDownloadState(int delta = 0)
	{
		if (row != null && downloadButton != null )
		{
			isDownloadAvailable = row.DownloadPrice <= levelMenu.TotalStars + UserController.Instance.Stars;
			downloadActiveText.SetActive(isDownloadAvailable);
			downloadInActiveText.SetActive(!isDownloadAvailable);
			downloadPriceText.text = string.Format("{0}/{1}", (levelMenu.TotalStars + UserController.Instance.Stars), row.DownloadPrice);
			downloadTotalText.text = (levelMenu.TotalStars + UserController.Instance.Stars).ToString();
			downloadPriceText2.text = string.Format("/{0}", row.DownloadPrice);
			downloadPriceText2.font = LocalizationManager.Instance.GetFont();
			// The fill shrinks as stars approach the price: 0.8 at zero stars, 0 at the price. A
			// zero price is reached at once.
			downloadFillMat.SetFloat("_thresholdY", row.DownloadPrice > 0 ? (1f - (float)(levelMenu.TotalStars + UserController.Instance.Stars) / (float)row.DownloadPrice) * 0.8f : 0f);
			ShowObjects();
		}
	}

	public TextMeshProUGUI downloadTotalText;
	public TextMeshProUGUI downloadPriceText2;
	private Material downloadFillMat;

	/// <summary>
	/// An expanded card shows at most one button: unlock when locked, download when unlocked,
	/// uncached and not downloading, or start when unlocked and cached.
	/// </summary>
	private void ShowButtons()
	{
		
		unlockButton.SetActive(isLocked && activated);
		downloadButton.SetActive(!isCached && !isLocked && activated && !downloading);
		downloadActiveText.SetActive(isDownloadAvailable);
		downloadInActiveText.SetActive(!isDownloadAvailable);
		startButton.SetActive(isCached && !isLocked && activated);

    }
	private void ShowObjects()
	{
		// Each URL counts as present when CheckURL rejects it or version 0 of it is cached, and
		// the card is cached only if both count.
		isCached = ((!BundleManager.Instance.CheckURL(row.URL)) || Caching.IsVersionCached(row.URL, 0)) &&
			((!BundleManager.Instance.CheckURL(row.EnvUrl)) || Caching.IsVersionCached(row.EnvUrl, 0));


		UpdateInfo();

		downloadPriceText.gameObject.SetActive(!isCached && !isLocked);
		downloadPriceText.font = LocalizationManager.Instance.GetFont();
		LocalizationManager.Instance.SetTextMaterial(downloadPriceText, "fat");

		downloadTotalText.gameObject.SetActive(!isLocked && !isCached);
		downloadTotalText.font = LocalizationManager.Instance.GetFont();
		LocalizationManager.Instance.SetTextMaterial(downloadTotalText, "fat");

		// Stars show only on unlocked, cached cards.
		stars.gameObject.SetActive(!isLocked && isCached);

		stars.transform.parent.GetComponent<SpriteRenderer>().enabled = (isLocked || !activated);

		levelPriceText.text = MainMenu.CoinsToString(row.UnlockPrice);
		levelPriceText.font = LocalizationManager.Instance.GetFont();
		LocalizationManager.Instance.SetTextMaterial(levelPriceText, "fat");
		levelPriceText.gameObject.SetActive(isLocked);

		Lock.SetActive(isLocked && !activated);
		loadCloud.SetActive(!isCached && !isLocked && !activated);
	}

	private void LanguageChanged()
	{
		UpdateInfo();
	}

	protected void Translate()
	{
		if (trans != null)
		{
			foreach (Translatable t in trans)
			{
				t.Translate();
			}
		}
	}

	/// <summary>
	/// For a locked card, the score line shows the locked notice. An uncached card shows either
	/// nothing or the not-enough-stars notice. Otherwise it shows the stored record, hidden at 0,
	/// along with the stored stars. Every Translatable child is re-translated at the end.
	/// </summary>
	public virtual void UpdateInfo()
	{
		
		if (isLocked)
		{
			LocalizationManager.Instance.Translate(score, "track_locked");
		}
		else if (!isCached)
		{
			if (isDownloadAvailable)
			{
			    score.text = string.Empty;
			}
			else
			{
				LocalizationManager.Instance.Translate(score, "not_enough_stars");
			}
		}
		else if (row != null)
		{
			int bestScoreForLevel = PlayerPrefs.GetInt(BundleManager.TrimSongName(row.Name) + "_score", 0);
			score.text = bestScoreForLevel > 0 ? string.Format("{0} {1}", LocalizationManager.Instance.GetText("track_record", string.Empty), bestScoreForLevel) : string.Empty;
			score.font = LocalizationManager.Instance.GetCurrentFont();
			stars.ShowStars(PlayerPrefs.GetInt(BundleManager.TrimSongName(row.Name) + "_stars", 0));
		}

		Translate();
	}

	/// <summary>
	/// Works only on an expanded, locked card. With enough coins, a confirmation dialog spends the
	/// price, stores 0 under the "_lock" key and refreshes the card; declining moves the menu
	/// pointer by -1. Without enough coins, the price shakes and menu page 2 opens.
	/// </summary>
	public void Unlock()
	{
		if (!activated || !isLocked)
		{
			// Item is not locked or is not activated
			return;
		}

		if (row.UnlockPrice <= UserController.Instance.Coins)
		{
			levelMenu.dialog.Show(string.Format(LocalizationManager.Instance.GetText("track_question_open", string.Empty), row.Name, MainMenu.CoinsDefaultFormat(row.UnlockPrice)), delegate (bool isYes)
			{
				if (isYes)
				{
					// spent some coins on opening
					UserController.Instance.Coins -= row.UnlockPrice;

					// update the song info
					PlayerPrefs.SetInt(BundleManager.TrimSongName(row.Name) + "_lock", 0);
					isLocked = false;
					ShowObjects();
					ShowButtons();
					UpdateInfo();

					if (BundleManager.Instance.googleAnalytics)
						BundleManager.Instance.googleAnalytics.LogEvent(new EventHitBuilder()
												.SetEventCategory("Level")
							                    .SetEventAction("Unlocked")
							                    .SetEventLabel(row.Name)
							                    .SetEventValue(1));
				}
				else
				{
					// nothing's purchased
					levelMenu.MovePointer(-1);
				}
			});
		}
		else
		{
			// not enough coins case
			t_shake = levelPriceText.transform.parent.DOShakePosition(1f, new Vector3(100f, 0f, 0f), 5);
			SoundManager.Instance.PlayMistakeSound(2f, 1f);
			levelMenu.menu.pages[2].Show();
		}
	}

	/// <summary>
	/// Forwards the sound code to the menu's GUI sound player.
	/// </summary>
	public void PlayGUISound(int code)
	{
		levelMenu.menu.PlayGUISound(code);
	}
}
