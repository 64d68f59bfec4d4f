/*
 * Checks store rewards while online: the rewarded video adds the 400 shown in RewardText to the
 * starting 5000 coins, and logging in adds 500 more and hides its button.
 */
using UnityEngine;
using Xunit;

public class StoreTests : GameTest
{
	[Fact]
	public void StoreGivesCoinsForARewardedVideoAndForLoggingIn()
	{
		Online();
		Menu();
		Click("StoreButton");
		Wait(1);
		Assert.Equal("400", Text("RewardText"));
		Click("RewardedButton");
		Wait(3);
		Assert.Equal(5400, Coins);
		Click("FacebookButton");
		Wait(3);
		Assert.Equal(5900, Coins);
		Assert.Equal("5,900", Text("StoreCoins"));
		Assert.Equal("5,900", Text("Coins"));
		Assert.False(Active("FacebookButton"));
	}
}
