using System;
using System.Collections.Generic;
using System.Linq;
using DG.Tweening;
using UnityEngine;

/// <summary>
/// Song carousel. Cards sit in a row under content, spacing apart, and the row slides so that the card at the
/// pointer is in front. Only one chapter's cards are shown; a ChapterItem tile between two chapters flips
/// between them. Card slots count from 2 (the tutorial, the first card, is level 2 in LevelItem.LoadLevel),
/// and the pointer is kept in BundleManager.SelectedLevel so that it outlives the menu scene.
/// </summary>
public class LevelMenu : MonoBehaviour
{
	public Transform content;
	public Vector3 spacing = new Vector3(6f, 0f, 0f);
	public GameObject chapterPrefab;
	public DialogController dialog;
	public Material[] ChapterMats;
	public MainMenu menu;

	public LevelItem SelectedLevel { get; set; }
	public int TotalStars { get; private set; }

	List<LevelItem> items = new List<LevelItem>();
	SwipeDetector swipe = new SwipeDetector();
	bool running;
	int chapter;

	public int TargetId
	{
		get { return BundleManager.Instance.SelectedLevel; }
	}

	public LevelItem TargetSong
	{
		get { return At(TargetId); }
	}

	LevelItem At(int id)
	{
		return id >= 2 && id < ItemCount(-1) ? items[id - 2] : null;
	}

	public void Init(Action callback)
	{
		if (TargetId < 2)
			BundleManager.Instance.SelectedLevel = 2;
		content.localPosition = spacing * -TargetId;
		callback();
	}

	public void AddSong(LevelItem item)
	{
		int ch = item.Row.Chapter;
		if (items.Count > 0 && items[items.Count - 1].Row.Chapter != ch)
		{
			// The tile points up (its row holds the lower chapter) unless the pointer is past it.
			var tile = Instantiate(chapterPrefab).GetComponent<ChapterItem>();
			tile.name = "chapter_" + ch;
			tile.Row = new SongRow();
			tile.Row.Chapter = TargetId <= ItemCount(-1) ? ch - 1 : ch;
			Place(tile);
		}
		Place(item);
	}

	void Place(LevelItem item)
	{
		item.ctrlIndex = ItemCount(-1);
		items.Add(item);
		item.transform.SetParent(content);
		item.transform.localPosition = spacing * item.ctrlIndex;
		item.gameObject.SetActive(true);
		item.Init(this);
		item.interactable = running;
		if (item.ctrlIndex == TargetId)
			ShowChapter(item.Row.Chapter);
		else
			item.gameObject.SetActive(item.Row.Chapter == chapter);
		CalculateStars();
	}

	public void ShowChapter(int chapter)
	{
		this.chapter = chapter;
		foreach (var i in items)
			i.gameObject.SetActive(i.Row.Chapter == chapter);
	}

	public void MovePointer(int step)
	{
		var target = At(TargetId + step);
		if (target == null || !target.gameObject.activeSelf)
			return;
		BundleManager.Instance.SelectedLevel = target.ctrlIndex;
		if (SelectedLevel != null)
			SelectedLevel.Collapse();
		SelectedLevel = null;
		content.DOLocalMove(spacing * -target.ctrlIndex, 0.5f);
	}

	void Update()
	{
		var s = swipe.Detect(SwipeDirection.Horizontal);
		if (s != null && running && MainMenu.crumbs.Count == 0)
			MovePointer(s.Type == SwipeType.Left ? 1 : -1);
	}

	public void Run()
	{
		SetRunning(true);
	}

	public void Stop()
	{
		SetRunning(false);
	}

	void SetRunning(bool on)
	{
		running = on;
		foreach (var i in items)
			i.interactable = on;
	}

	// -1 gives the slot after the last card.
	public int ItemCount(int chapter)
	{
		return chapter < 0 ? items.Count + 2 : items.Count(i => i.IsPlayable && i.Row.Chapter == chapter);
	}

	public int LevelIndex(LevelItem item)
	{
		return item.ctrlIndex;
	}

	public string NextItemName(LevelItem item)
	{
		var next = items.Skip(item.ctrlIndex - 1).FirstOrDefault(i => i.IsPlayable);
		return next != null ? next.title.text : string.Empty;
	}

	public Color GetChapterColor(int chapter)
	{
		return ChapterMats[chapter % ChapterMats.Length].color;
	}

	public void CalculateStars()
	{
		TotalStars = items.Where(i => i.IsPlayable).Sum(i => PlayerPrefs.GetInt(BundleManager.TrimSongName(i.Row.Name) + "_stars", 0));
		menu.TotalStars = TotalStars + UserController.Instance.Stars;
		foreach (var i in items)
			i.UpdateDownloadState();
	}
}
