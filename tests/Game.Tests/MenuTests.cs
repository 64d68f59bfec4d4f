using System.Linq;
using UnityEngine;
using Xunit;

public class MenuTests : GameTest
{
	const string Ode = "level_Ode to Joy", Green = "level_Greensleeves";

	// From the first card (the tutorial) to the first card of the locked chapter, through the tile.
	static void ToSecondChapter()
	{
		SwipeLeft();
		SwipeLeft();
		Expand("chapter_1");
		Click("StartButton", "chapter_1");
		Wait(1);
	}

	[Theory]
	[InlineData(true)]
	[InlineData(false)]
	public void SongListJoinsLocalAndRemoteSongsNumberedByChapter(bool online)
	{
		Online(online);
		Menu();
		Assert.Equal("0. Tutorial", Text("Title", "level_Tutorial"));
		Assert.Equal("1. Jingle Bells", Text("Title", "level_Jingle Bells"));
		Assert.Equal("Chapter 2", Text("Title", "chapter_1"));
		Assert.Equal("2. Ode to Joy", Text("Title", Ode));
		Assert.Equal(online, Find(Green) != null);
		if (online) Assert.Equal("3. Greensleeves", Text("Title", Green));
		// Only the first chapter is on show; the second one's first song is locked with its price.
		Assert.True(Active("level_Jingle Bells"));
		Assert.False(Find(Ode).activeSelf);
		Assert.True(Find("Lock", Ode).activeSelf);
		Assert.Equal("Locked", Text("Score", Ode));
		Assert.Equal("1,000", Text("UnlockPrice", Ode));
	}

	[Fact]
	public void SwipingMovesTheCarouselAndATapExpandsOnlyTheCardInFront()
	{
		Menu();
		// Swipes are ignored while a page is open.
		Click("StoreButton");
		SwipeLeft();
		Click("StoreClose");
		Expand("level_Tutorial");
		Assert.True(Active("StartButton", "level_Tutorial"));
		SwipeLeft();
		Assert.False(Active("StartButton", "level_Tutorial"));
		Expand("level_Tutorial");
		Assert.False(Active("StartButton", "level_Tutorial"));
		Expand("level_Jingle Bells");
		Assert.True(Active("StartButton", "level_Jingle Bells"));
		SwipeLeft();
		Assert.False(Active("StartButton", "level_Jingle Bells"));
		// A tile tapped and left within a second keeps its button hidden.
		Click("chapter_1");
		Program.Run("swipe right");
		Wait(1.2f);
		Assert.False(Active("StartButton", "chapter_1"));
		SwipeLeft();
		Expand("chapter_1");
		Click("StartButton", "chapter_1");
		Wait(1);
		Assert.True(Active(Ode));
		Assert.False(Active("level_Jingle Bells"));
		Expand(Ode);
		Assert.True(Active("UnlockButton", Ode));
	}

	[Theory]
	[InlineData(5000)]
	[InlineData(500)]
	public void UnlockingPaysWithCoinsOrShakesWhenThereAreTooFew(int coins)
	{
		PlayerPrefs.SetInt("coins", coins);
		Menu();
		ToSecondChapter();
		Expand(Ode);
		int pages = MainMenu.crumbs.Count;
		// A double tap opens one page, which one close takes off.
		Click("UnlockButton", Ode);
		Click("UnlockButton", Ode);
		Wait(1);
		bool pays = coins >= 1000;
		Assert.Equal(pays, Active("Dialog"));
		Assert.Equal(!pays, Active("StorePage"));
		if (pays)
		{
			Assert.Equal("Open \"Ode to Joy\" for 1,000 coins?", Text("DialogMessage"));
			Click("YesButton");
			Wait(1);
			Assert.Equal(coins - 1000, Coins);
			Assert.Equal(0, PlayerPrefs.GetInt("odetojoy_lock", 1));
			Assert.True(Active("StartButton", Ode));
			Assert.False(Active("Lock", Ode));
		}
		else
		{
			Assert.Equal(coins, Coins);
			Assert.Contains(AndroidNativeAudio.Played, p => p.StartsWith("sounds/mistake/"));
			Assert.True(Active("Lock", Ode) || Active("UnlockButton", Ode));
			Click("StoreClose");
			Wait(1);
		}
		Assert.Equal(pages, MainMenu.crumbs.Count);
	}

	[Fact]
	public void DownloadingASongCachesItSoItStartsAtOnceLater()
	{
		Online();
		Menu();
		ToSecondChapter();
		SwipeLeft();
		Expand(Green);
		Assert.False(Active("StartButton", Green));
		Click("DownloadButton", Green);
		Wait(2);
		Assert.True(Active("StartButton", Green));
		Restart();
		Menu();
		ToSecondChapter();
		SwipeLeft();
		Expand(Green);
		Assert.True(Active("StartButton", Green));
		Assert.False(Active("DownloadButton", Green));
		// A song whose cached copy is gone and can't be fetched leads back to the menu, saying why.
		Online(false);
		Caching.CleanCache();
		Click("StartButton", Green);
		Wait(5);
		Assert.Equal("menu", Scene);
		Assert.Equal("Check your internet connection", Text("ToastText"));
	}

	[Fact]
	public void BackKeyClosesOnlyTheTopPageOncePerPress()
	{
		Menu();
		Click("StoreButton");
		Wait(1);
		Click("SettingsButton");
		Wait(1);
		// Held for several frames, the press closes the settings and leaves the store below.
		EngineHost.SetKey(KeyCode.Escape, true);
		Wait(0.2f);
		EngineHost.SetKey(KeyCode.Escape, false);
		Wait(1);
		Assert.False(Active("SettingsPage"));
		Assert.True(Active("StorePage"));
		// A press while the page still fades in closes it as well.
		Click("SettingsButton");
		Program.Run("key Escape");
		Wait(1);
		Assert.False(Active("SettingsPage"));
		Assert.True(Active("StorePage"));
	}

	[Fact]
	public void DownloadWithoutConnectionOffersItAgain()
	{
		Online();
		Menu();
		Online(false);
		ToSecondChapter();
		SwipeLeft();
		Expand(Green);
		Click("DownloadButton", Green);
		Wait(2);
		Assert.Equal("Check your internet connection", Text("ToastText"));
		Assert.True(Active("DownloadButton", Green));
		Assert.False(Active("StartButton", Green));
	}
}
