using System;
using System.Linq;
using UnityEngine;
using Xunit;
using Xunit.Abstractions;
public class Scratch : GameTest
{
	readonly ITestOutputHelper o; public Scratch(ITestOutputHelper o) { this.o = o; }
	void Show(string tag) { o.WriteLine(tag + " t=" + Time.time + " scene=" + Scene + " end=" + Active("EndScreen") + " top=" + Active("TopPanel") + " notes=" + string.Join(",", EngineHost.Objects.Where(g => g.activeInHierarchy && g.name.StartsWith("note_")).Select(g => g.name))); }
	[Fact]
	public void Go()
	{
		Online(); Menu(); Swipe(left: true); StartLevel("level_Jingle Bells");
		Wait(4); Show("lost");
		Click("ContinueButton");
		for (int i = 0; i < 10; i++) { Wait(0.2f); Show("c" + i); }
	}
}
