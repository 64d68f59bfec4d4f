using System.Linq;
using UnityEngine;
using Xunit;

public class LevelTests : GameTest
{
	const string Jingle = "level_Jingle Bells";

	static int ActiveStars(string name) => Enumerable.Range(1, 3).Count(i => Active(name + i));

	void PlayJingleBells()
	{
		Online();
		Menu();
		Swipe(left: true);
		StartLevel(Jingle);
	}

	[Fact]
	public void TappingEveryNoteWinsWithScoreStarsAndRecordSaved()
	{
		PlayJingleBells();
		Assert.Equal("jingbell", Scene);
		Assert.Equal("1. Jingle Bells", Text("SongName"));
		Assert.Equal("1", Text("LevelScore"));
		TapAllNotes();
		Wait(3);
		Assert.True(Active("EndScreen"));
		int score = int.Parse(Text("EndScore"));
		int stars = ActiveStars("EndStar");
		Assert.True(score > 1, "score " + score);
		Assert.True(stars > 0);
		Assert.Equal("Record " + score + "!", Text("EndRecord"));
		Assert.Equal(score, PlayerPrefs.GetInt("jinglebells_score", 0));
		Assert.True(Active("NextButton") && Active("ShareButton") && !Active("TryAgainButton"));
		Click("NextButton");
		Wait(4);
		Assert.Equal("menu", Scene);
		Assert.Equal(5000 + score, Coins);
		Assert.Equal(stars, PlayerPrefs.GetInt("jinglebells_stars", 0));
		Assert.Equal("Record " + score, Text("Score", Jingle));
	}

	[Fact]
	public void MissingANoteLosesAndSavesNothing()
	{
		PlayJingleBells();
		Wait(4);
		Assert.True(Active("EndScreen"));
		Assert.Equal("0", Text("EndScore"));
		Assert.True(Active("ReactionLost") && Active("TryAgainButton") && Active("ContinueButton"));
		Assert.False(Active("ShareButton") || Active("EndRecord") || Active("NextButton"));
		Click("MenuButton");
		Wait(4);
		Assert.Equal("menu", Scene);
		Assert.Equal(5000, Coins);
		Assert.Equal(0, PlayerPrefs.GetInt("jinglebells_score", 0));
	}

	[Fact]
	public void EndScreenContinuesAfterAnAdThenShareAndDoubleRaiseTheScore()
	{
		PlayJingleBells();
		Wait(4);
		Click("ContinueButton");
		Wait(0.5f);
		Assert.False(Active("EndScreen"));
		Assert.True(Active("TopPanel"));
		TapAllNotes();
		Wait(3);
		Assert.True(Active("ShareButton"));
		int score = int.Parse(Text("EndScore"));
		Assert.False(Active("DoubleButton") == score > 3000);
		Click("ShareButton");
		Wait(2);
		Assert.Equal(score + 1000, int.Parse(Text("EndScore")));
		Assert.True(Active("DoubleButton"));
		Click("DoubleButton");
		Wait(3);
		Assert.Equal(2 * (score + 1000), int.Parse(Text("EndScore")));
		Assert.False(Active("DoubleButton"));
		Click("NextButton");
		Wait(4);
		Assert.Equal(5000 + 2 * (score + 1000), Coins);
	}
}
