using System;
using System.Linq;
using UnityEngine;
using Xunit;
using Xunit.Abstractions;
public class Scratch : GameTest
{
	readonly ITestOutputHelper o; public Scratch(ITestOutputHelper o) { this.o = o; }
	void Show(string tag) { o.WriteLine(tag + " t=" + Time.time + " scene=" + Scene + " msg=" + (Active("TutorialMessage") ? Text("TutorialMessage") : "-") + " react=" + (Active("Reaction") ? Text("Reaction") : "-") + " marks=" + string.Join(",", EngineHost.Objects.Where(g => g.activeInHierarchy && g.name.StartsWith("Step")).Select(g => g.name)) + " notes=" + string.Join(",", EngineHost.Objects.Where(g => g.activeInHierarchy && g.name.StartsWith("note_")).Select(g => g.name))); }
	[Fact]
	public void Go()
	{
		Menu(); StartLevel("level_Tutorial"); Show("start");
		Click("StartButton"); 
		for (int i = 0; i < 6; i++) { Wait(0.5f); Show("s" + i); }
		for (int i = 0; i < 6; i++) { if (Active("note_"+i)) Tap("note_" + i); Wait(0.5f); Show("t" + i); }
		Wait(3); Show("end");
	}
}
