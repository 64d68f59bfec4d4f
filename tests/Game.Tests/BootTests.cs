/*
 * Checks the app's start on a fresh save: a first boot with the song server up lands on the menu's
 * intro with the starter grant, and the test scene returns to the menu with its earnings added.
 */
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

public class BootTests : GameTest
{
	[Fact]
	public void FirstRunBootsToTheIntroWithTheStarterGrant()
	{
		Online();
		Boot();
		Assert.Equal("menu", Scene);
		Assert.False(Active("LoadingScreen"));
		Assert.True(Active("IntroPage"));
		Assert.Equal("5,000", Text("Coins"));
		Assert.Equal("5", Text("Stars", "TopBar"));
		Assert.Equal(1, PlayerPrefs.GetInt("init_reward", 0));
		Assert.Equal("Start", Text("PlayButton"));
		Click("PlayButton");
		Assert.False(Active("IntroPage"));
		Assert.True(Active("TopBar"));
	}

	[Fact]
	public void TestSceneGoesBackToTheMenuWithItsEarnings()
	{
		Menu();
		SceneManager.LoadSceneAsync("test");
		Wait(1);
		Assert.Equal("test", Scene);
		Assert.False(Active("LoadingScreen"));
		Assert.Equal("Menu", Text("ToMenuButton"));
		Click("ToMenuButton");
		Wait(5);
		Assert.Equal("menu", Scene);
		// 6000 is the first run's grant of 5,000 plus the 1,000 the test scene adds on its way
		// back.
		Assert.Equal(6000, Coins);
	}
}
