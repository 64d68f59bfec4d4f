/*
 * Drives the settings page through clicks and checks both PlayerPrefs and on-screen text. The
 * first test restarts the game to show that volume, both sound switches and the chosen language
 * come back. Other tests check that star ratings are saved and that a hidden tap gesture gives a
 * gift.
 */
using UnityEngine;
using UnityEngine.UI;
using Xunit;

public class SettingsTests : GameTest
{
	[Fact]
	public void SettingsAreSavedAndComeBackOnTheNextStart()
	{
		Menu();
		Click("SettingsButton");
		Wait(1);
		Assert.True(Active("SettingsPage"));
		// The scrollbar writes the volume to PlayerPrefs at once.
		Set("VolumeScrollbar", "0.5");
		Assert.Equal(0.5f, PlayerPrefs.GetFloat("volume", 1));
		// Under 0.05 the volume snaps to silence.
		Set("VolumeScrollbar", "0.02");
		Assert.Equal(0f, Get<Scrollbar>("VolumeScrollbar").value);
		Assert.Equal(0f, PlayerPrefs.GetFloat("volume", 1));
		// Each switch tap stores 0 under its own key.
		Click("MusicSwitch");
		Click("MistakeSwitch");
		Assert.Equal(0, PlayerPrefs.GetInt("bgSoundEnabled", 1));
		Assert.Equal(0, PlayerPrefs.GetInt("missSoundEnabled", 1));
		Click("LangKorean");
		Wait(1);
		Assert.Equal("한국어", Text("LangName"));
		Assert.Equal("설정", Text("SettingsTitle"));

		// After the restart the menu loads its state only from what was saved.
		Restart();
		Menu();
		Assert.False(SoundManager.Instance.BgEnabled || SoundManager.Instance.MistakeEnabled);
		Assert.Equal(0f, Get<Scrollbar>("VolumeScrollbar").value);
		Assert.Equal("한국어", Text("LangName"));
		// The chosen language also reaches level titles.
		Assert.Equal("1. 징글벨", Text("Title", "level_Jingle Bells"));
		// Music switched back on starts the tune that never played at this start.
		Click("SettingsButton");
		Wait(1);
		Click("MusicSwitch");
		Assert.True(SoundManager.Instance.GetComponent<AudioSource>().isPlaying);
	}

	[Theory]
	[InlineData(5)]
	[InlineData(2)]
	[InlineData(9)]
	public void RatingSavesTheStarsAndAsksForFeedbackWhenLow(int rate)
	{
		Menu();
		Click("SettingsButton");
		Wait(1);
		// Ratings above five have no button, so they are passed in directly. A rating of 9 saves
		// nothing, lights no star and opens no dialog.
		if (rate <= 5) Click("Rate" + rate);
		else Object.FindObjectOfType<MainMenu>().RateOurApp(rate);
		Wait(1);
		bool saved = rate <= 5;
		Assert.Equal(saved ? rate : 0, PlayerPrefs.GetInt("app_rate", 0));
		for (int i = 1; i <= 5; i++) Assert.Equal(saved && i <= rate, Active("RateStar" + i));
		// Only ratings of 3 or lower open the feedback dialog.
		Assert.Equal(rate <= 3, Active("Dialog"));
		if (rate <= 3) Assert.Equal("Would you like to email us what you don't like?", Text("DialogMessage"));
	}

	// Nine taps on the mistake switch and one on the music switch, in Korean, give a gift.
	[Theory]
	[InlineData("Korean", 9, true)]
	[InlineData("Korean", 8, false)]
	[InlineData("English", 9, false)]
	public void KoreanSwitchGestureGivesCoinsAndStars(string language, int taps, bool gift)
	{
		Menu();
		Click("SettingsButton");
		Wait(1);
		Click("Lang" + language);
		Wait(1);
		for (int i = 0; i < taps; i++) Click("MistakeSwitch");
		Click("MusicSwitch");
		Wait(1);
		// The gift adds 300000 coins and 100 stars to the starting 5000 and 5. Eight taps, or
		// English, give nothing.
		Assert.Equal(gift ? 305000 : 5000, Coins);
		Assert.Equal(gift ? 105 : 5, PlayerPrefs.GetInt("stars", 0));
		Assert.Equal(gift, Active("Toast") && Text("ToastText") == "Welcome, friend!");
	}
}
