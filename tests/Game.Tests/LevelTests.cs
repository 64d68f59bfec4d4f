/*
 * Drives the Jingle Bells level as a player would, reached from the menu with the song server up:
 * a win, a loss, the end screen's continue, share and double, pausing and the debug panel, then
 * the level's scoring read directly. OpenJingleBells brings each test into the level, and
 * PlayJingleBells adds the wait until notes can be tapped.
 */
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

public class LevelTests : GameTest
{
	const string Jingle = "level_Jingle Bells";

	/// <summary>
	/// Counts how many of name1 to name3 are shown; with EndStar1 and EndStar2 active it gives 2.
	/// </summary>
	static int ActiveStars(string name) => Enumerable.Range(1, 3).Count(i => Active(name + i));

	// The level's scene, during its 4 s fly-in.
	void OpenJingleBells()
	{
		Online();
		Menu();
		// One swipe moves from the first card, the tutorial, to Jingle Bells.
		SwipeLeft();
		Expand(Jingle);
		// Naming the card as ancestor picks its own StartButton, since other cards carry one of
		// the same name.
		Click("StartButton", Jingle);
		Wait(1);
	}

	void PlayJingleBells()
	{
		OpenJingleBells();
		// One second plus these five takes the level past its 4 s fly-in.
		Wait(5);
	}

	[Fact]
	public void TappingEveryNoteWinsWithScoreStarsAndRecordSaved()
	{
		PlayJingleBells();
		Assert.Equal("jingbell", Scene);
		Assert.Equal("1. Jingle Bells", Text("SongName"));
		// 1 is the initial score with the debug panel untouched; the debug test sets 7 instead.
		Assert.Equal("1", Text("LevelScore"));
		// Two notes tapped in one frame give no pace, so the tempo goes on adapting.
		Tap("note_0");
		Wait(0.3f);
		Tap("note_1");
		Tap("note_2");
		Assert.True(float.IsFinite(GameplayController.userAccelRatio));
		TapAllNotes();
		Wait(3);
		Assert.True(Active("EndScreen"));
		int score = int.Parse(Text("EndScore"));
		int stars = ActiveStars("EndStar");
		// More than the initial 1 means the taps earned points.
		Assert.True(score > 1, "score " + score);
		Assert.True(stars > 0);
		Assert.Equal("Record " + score + "!", Text("EndRecord"));
		Assert.Equal(score, PlayerPrefs.GetInt("jinglebells_score", 0));
		// A win offers Next and Share but no retry.
		Assert.True(Active("NextButton") && Active("ShareButton") && !Active("TryAgainButton"));
		Click("NextButton");
		Wait(4);
		Assert.Equal("menu", Scene);
		// The score is added to the 5,000 grant: a score of 40 leaves 5,040 coins.
		Assert.Equal(5000 + score, Coins);
		Assert.Equal(stars, PlayerPrefs.GetInt("jinglebells_stars", 0));
		Assert.Equal("Record " + score, Text("Score", Jingle));
	}

	[Fact]
	public void MissingANoteLosesAndSavesNothing()
	{
		PlayJingleBells();
		// With no note tapped, the level is lost within these four seconds.
		Wait(4);
		Assert.True(Active("EndScreen"));
		Assert.Equal("0", Text("EndScore"));
		Assert.True(Active("ReactionLost") && Active("TryAgainButton") && Active("ContinueButton"));
		Assert.False(Active("ShareButton") || Active("EndRecord") || Active("NextButton"));
		Click("MenuButton");
		Wait(4);
		Assert.Equal("menu", Scene);
		// The coins stay at the grant.
		Assert.Equal(5000, Coins);
		Assert.Equal(0, PlayerPrefs.GetInt("jinglebells_score", 0));
	}

	[Fact]
	public void EndScreenContinuesAfterAnAdThenShareAndDoubleRaiseTheScore()
	{
		PlayJingleBells();
		Wait(4);
		// Continuing brings back the same level, so its remaining notes can still be tapped for a
		// win.
		Click("ContinueButton");
		Wait(0.5f);
		Assert.False(Active("EndScreen"));
		Assert.True(Active("TopPanel"));
		TapAllNotes();
		Wait(3);
		Assert.True(Active("ShareButton"));
		int score = int.Parse(Text("EndScore"));
		// The double button shows exactly when the score is at most 3000: a score of 2500 must
		// show it, 3500 must not.
		Assert.False(Active("DoubleButton") == score > 3000);
		Click("ShareButton");
		Wait(2);
		// Sharing adds 1,000: 2500 becomes 3500.
		Assert.Equal(score + 1000, int.Parse(Text("EndScore")));
		Assert.True(Active("DoubleButton"));
		Click("DoubleButton");
		Wait(3);
		// Doubling works once on the shared score: 3500 becomes 7000, and the button goes.
		Assert.Equal(2 * (score + 1000), int.Parse(Text("EndScore")));
		Assert.False(Active("DoubleButton"));
		Click("NextButton");
		Wait(4);
		// The final, doubled score goes to the coins: 5,000 plus 7,000 gives 12,000.
		Assert.Equal(5000 + 2 * (score + 1000), Coins);
	}

	[Fact]
	public void PausedLevelWaitsAndResumesWhereItWas()
	{
		PlayJingleBells();
		// Emptied so that only the pause button's own sound is left to check.
		AndroidNativeAudio.Played.Clear();
		Click("PauseButton");
		Assert.Equal(new[] { "sounds/gui/1.wav" }, AndroidNativeAudio.Played);
		Wait(1);
		Assert.True(Active("PauseScreen"));
		Assert.False(Active("TopPanel"));
		// Ten paused seconds, well over the four that end an untouched level, must not end it.
		Wait(10);
		Assert.False(Active("EndScreen"));
		Click("ResumeButton");
		Wait(0.5f);
		Assert.True(Active("TopPanel"));
		// Going to the background pauses too.
		EngineHost.ApplicationPause(true);
		Wait(1);
		Assert.True(Active("PauseScreen"));
		Click("ResumeButton");
		Wait(0.2f);
		TapAllNotes();
		Wait(3);
		Assert.True(Active("ShareButton"));
	}

	[Fact]
	public void DebugPanelCorrectsBadInputAndItsSettingsRuleTheLevel()
	{
		OpenJingleBells();
		Click("DebugButton");
		Set("MaxSkipNotesInput", "abc");
		Set("PenaltyRateInput", "-3");
		Set("InitialScoreInput", "7");
		Set("DistanceScrollbar", "0.05");
		// The non-numeric "abc" and the negative "-3" both come back as 1, while 7 is kept.
		Assert.Equal("1", Get<InputField>("MaxSkipNotesInput").text);
		Assert.Equal("1", Get<InputField>("PenaltyRateInput").text);
		Assert.Equal("7", Get<InputField>("InitialScoreInput").text);
		// The scrollbar's 0.05 becomes 0.1, both in its value and in its label.
		Assert.Equal("0.1", Text("DistanceValue"));
		Assert.Equal(0.1f, Get<Scrollbar>("DistanceScrollbar").value);
		Wait(5);
		// Once the fly-in is over, the level starts from the initial score set in the panel.
		Assert.Equal("7", Text("LevelScore"));
	}

	[Fact]
	public void ScoreOfSpeedGrowsWithSpeedAndAMistakeCostsItTimesThePenalty()
	{
		OpenJingleBells();
		// A start of 100 keeps the mistake's cost below readable as a plain difference.
		Set("InitialScoreInput", "100");
		Wait(5);
		var level = Object.FindObjectOfType<LevelController>();
		GameplayController.speed = GameplayController.maxSpeed;
		// At top speed a hit is worth 10 and a miss 0; at the lowest speed a hit is worth 1.
		Assert.Equal(10, level.ScoreOfSpeed(true));
		Assert.Equal(0, level.ScoreOfSpeed(false));
		GameplayController.speed = GameplayController.minSpeed;
		Assert.Equal(1, level.ScoreOfSpeed(true));
		// A miss early in the song costs a quarter: -10 / 4.
		Assert.Equal(-2, level.ScoreOfSpeed(false));
		AndroidNativeAudio.Played.Clear();
		level.Mistake(Vector3.zero);
		// The speed goes back to the start (600) first, and the miss is priced there: (int)(-7.75 / 4) * 20.
		Assert.Equal(100 - 1 * 20, level.LevelScore);
		Assert.Equal(600, GameplayController.speed);
		Assert.Contains(AndroidNativeAudio.Played, p => p.StartsWith("sounds/mistake/"));
		// With the toggle off, the next mistake costs nothing: the score stays at 80.
		Set("MortalToggle", "false");
		level.Mistake(Vector3.zero);
		Assert.Equal(80, level.LevelScore);
	}
}
