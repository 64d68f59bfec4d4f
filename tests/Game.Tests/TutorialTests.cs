/*
 * Plays the first tutorial step from the menu. Starting the level plays a GUI sound and loads the
 * tutorial scene. Tapping notes marks step one green, and restarting from the pause menu clears
 * the marks.
 */
using UnityEngine;
using Xunit;

public class TutorialTests : GameTest
{
	[Fact]
	public void TutorialTeachesTheFirstStepAndMarksItGreen()
	{
		Menu();
		Expand("level_Tutorial");
		AndroidNativeAudio.Played.Clear();
		Click("StartButton", "level_Tutorial");
		Assert.Contains("sounds/gui/1.wav", AndroidNativeAudio.Played);
		Wait(2);
		Assert.Equal("tutorial", Scene);
		Assert.Equal("Welcome! Press start to learn to play.", Text("TutorialMessage"));
		Assert.False(Active("LevelScore"));
		Click("StartButton");
		Wait(0.5f);
		Assert.Equal("Tap each note as it reaches you.", Text("TutorialMessage"));
		// Four taps half a second apart pass step one, shown by its green mark and the Great
		// reaction, while step two stays unmarked.
		for (int i = 0; i < 4; i++)
		{
			Tap("note_" + i);
			Wait(0.5f);
		}
		Assert.True(Active("Step1Green"));
		Assert.False(Active("Step1Red") || Active("Step2Green"));
		Assert.Equal("Great!", Text("Reaction"));
		Wait(1);
		Assert.Equal("Tap in time: quick taps score more.", Text("TutorialMessage"));
		// A restart clears the marks and the blinking of step two; step one blinks again.
		Assert.True(Active("Step2Blink"));
		Click("PauseButton");
		Wait(1);
		Click("PauseRestartButton");
		Wait(1);
		Assert.False(Active("Step2Blink") || Active("Step1Green"));
		Assert.True(Active("Step1Blink"));
	}
}
