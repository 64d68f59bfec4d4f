/*
 * Checks game rules by calling static helpers directly, or by building components on fresh
 * GameObjects and initialising them by hand with Init or Prepare before reading their state. Timed
 * behaviour is moved forward with Wait. Persistence is checked by a Restart followed by Boot. Mesh
 * tests build their own flat strip, so every expected vertex index and distance can be worked out
 * from Strip.
 */
using System.Collections.Generic;
using System.Linq;
using System.Text;
using UnityEngine;
using Xunit;

public class RulesTests : GameTest
{
	/// <summary>
	/// Sums past four digits are cut off, not rounded: 12345 shows as 12,34K rather than 12,35K.
	/// 9999 keeps its grouped form.
	/// </summary>
	[Theory]
	[InlineData(9999, "9,999")]
	[InlineData(12345, "12,34K")]
	[InlineData(2500000, "2,5M")]
	public void CoinsToStringShortensLargeSumsTruncating(int coins, string shown)
	{
		Assert.Equal(shown, MainMenu.CoinsToString(coins));
	}

	[Fact]
	public void MelodyGroupsChordsAndJoinsNotesCloseInTime()
	{
		var melody = new GameObject("melody").AddComponent<MelodyController>();
		// Init must run before GetNextNote, because the note groups read below come from what Init
		// sets up.
		melody.Init();
		// The first two notes sound together (the second from another track), the next comes 192 later.
		Assert.True(melody.GetNextNote(out Note first));
		Assert.Equal((2, 192f, 0), (first.chords, first.dist, first.melodyId));
		Assert.True(melody.GetNextNote(out Note second));
		Assert.Equal((1, 1), (second.chords, second.melodyId));
		// A longer stick (300 / 1.5 = 200 after the first) joins the next note of the same track too.
		melody.stickHeight = 300;
		melody.Reset();
		melody.GetNextNote(out first);
		Assert.Equal((3, 384f), (first.chords, first.dist));
		// read starts at 1 for the group already taken. The last id equals the group count minus
		// one, so ids run from 0 with one per group.
		int read = 1;
		while (melody.GetNextNote(out _)) read++;
		Assert.Equal(read - 1, melody.LastMelodyId);
	}

	[Theory]
	[InlineData(0, 0)]
	[InlineData(7, 4)]
	[InlineData(11, 6)]
	[InlineData(48, 7)]
	public void NoteLineCountsHalfStepsWithWholeStepsAtFourAndTen(int tone, int line)
	{
		Assert.Equal(line, new GameObject().AddComponent<MelodyController>().NoteLine(tone));
	}

	// A strip of quads, 600 wide and 50 long each, split along its length into triangle pairs.
	static Mesh Strip(int quads)
	{
		// Vertex 2i is the left corner at x = -300 and vertex 2i+1 is the right corner at x = 300,
		// both at z = 50i.
		var v = new Vector3[2 * quads + 2];
		var t = new List<int>();
		for (int i = 0; i <= quads; i++)
		{
			v[2 * i] = new Vector3(-300, 0, 50 * i);
			v[2 * i + 1] = new Vector3(300, 0, 50 * i);
		}
		// For quad 0 this gives triangles (0,2,1) and (1,2,3), which share the diagonal 1-2.
		for (int i = 0; i < quads; i++) t.AddRange(new[] { 0, 2, 1, 1, 2, 3 }.Select(d => 2 * i + d));
		return new Mesh { vertices = v, triangles = t.ToArray() };
	}

	[Fact]
	public void BoundaryDropsSharedEdgesAndSortsTheRestIntoALoop()
	{
		// Three quads make six triangles with three edges each, so shared edges are kept twice.
		var edges = EdgeHelpers.GetEdges(Strip(3).triangles);
		Assert.Equal(18, edges.Count);
		// The diagonals 1-2, 3-4 and 5-6 and the rungs 2-3 and 4-5 each appear twice. That is ten
		// edges dropped, which leaves 8.
		var loop = edges.FindBoundary().SortEdges();
		Assert.Equal(8, loop.Count);
		// Each edge starts where the previous one ended, and the modulo closes the loop.
		for (int i = 0; i < loop.Count; i++) Assert.Equal(loop[i].v[1], loop[(i + 1) % loop.Count].v[0]);
		// Direction is evened out so the comparison only checks which sides are present.
		var sides = loop.Select(e => (Mathf.Min(e.v[0], e.v[1]), Mathf.Max(e.v[0], e.v[1]))).OrderBy(s => s).ToArray();
		Assert.Equal(new[] { (0, 1), (0, 2), (1, 3), (2, 4), (3, 5), (4, 6), (5, 7), (6, 7) }, sides);
	}

	[Fact]
	public void TrackMovesThePlayerAlongItsEdgeForwardBackAndRoundTheLap()
	{
		var g = new GameObject("track");
		// Ten quads make a strip 500 long on each side.
		g.AddComponent<MeshFilter>().sharedMesh = Strip(10);
		g.AddComponent<MeshRenderer>();
		var track = g.AddComponent<Track>();
		track.Init();
		var player = new GameObject("player");
		var prepare = track.Prepare(player);
		// Prepare steps like a coroutine: its first step yields false, and after a short wait it
		// finishes.
		Assert.True(prepare.MoveNext() && !prepare.Current);
		Wait(0.1f);
		Assert.False(prepare.MoveNext());
		track.SetPlayerPoint(0);
		Assert.Equal(new Vector3(300, 0, 50), player.transform.position);
		// A positive distance moves the player along the edge from z = 50 to z = 125. A negative
		// one undoes it.
		track.MovePlayerObject(75);
		Assert.Equal(new Vector3(300, 0, 125), player.transform.position);
		track.MovePlayerObject(-75);
		Assert.Equal(new Vector3(300, 0, 50), player.transform.position);
		// One lap: 400 out along one side, across, 350 back along the other, and across again.
		float lap = 400 + System.MathF.Sqrt(600 * 600 + 50 * 50) + 350 + System.MathF.Sqrt(600 * 600 + 100 * 100);
		// The lap is taken in 40 small moves, so the position has to carry correctly across every
		// corner of the boundary.
		for (int i = 0; i < 40; i++) track.MovePlayerObject(lap / 40);
		Assert.True(Vector3.Distance(new Vector3(300, 0, 50), player.transform.position) < 0.1f);
		// The index wraps; the absolute one counts the lap.
		Assert.Equal((1, track.Length + 1), (track.NextIndex, track.NextIndexAbsolute));
	}

	[Fact]
	public void SwipeDetectorTellsDirectionAndIgnoresShortSlowOrWildDrags()
	{
		// The drag starts at (540, 960), is half done at Moved and fully done at Ended. Each phase
		// waits half of seconds, and the last non-null detection is kept.
		Swipe Drag(float dx, float dy, float seconds, SwipeDirection type = SwipeDirection.Both)
		{
			var detector = new SwipeDetector();
			Swipe found = null;
			foreach (var (phase, part) in new[] { (TouchPhase.Began, 0f), (TouchPhase.Moved, 0.5f), (TouchPhase.Ended, 1f) })
			{
				EngineHost.SetTouches(new Touch { phase = phase, position = new Vector2(540 + dx * part, 960 + dy * part) });
				Wait(seconds / 2);
				found = detector.Detect(type) ?? found;
			}
			// Clearing the touches keeps the next drag from seeing this one.
			EngineHost.SetTouches();
			return found;
		}
		var right = Drag(600, 0, 0.1f);
		// Strength is the signed horizontal drag, so a left swipe reports -600.
		Assert.Equal((SwipeType.Right, 600f), (right.Type, right.Strength));
		var left = Drag(-600, 100, 0.1f);
		Assert.Equal((SwipeType.Left, -600f), (left.Type, left.Strength));
		// Here the vertical movement dominates, so the swipe reads as Down.
		Assert.Equal(SwipeType.Down, Drag(100, -600, 0.1f).Type);
		// Limiting detection to Horizontal drops the vertical swipe entirely.
		Assert.Null(Drag(100, -600, 0.1f, SwipeDirection.Horizontal));
		// The last three drags are too short, too slow and too long, in that order.
		Assert.Null(Drag(200, 0, 0.1f));
		Assert.Null(Drag(600, 0, 2.5f));
		Assert.Null(Drag(6000, 0, 0.1f));
	}

	[Fact]
	public void SoundManagerWrapsTonesByOctavesAndHoldsQueuedNotesInOrder()
	{
		Boot();
		var sound = SoundManager.Instance;
		AndroidNativeAudio.Played.Clear();
		// The tone is wrapped by 12 into range and the file number is the tone plus one: 90
		// becomes 78 and plays 79.wav, while -5 becomes 7 and plays 8.wav.
		sound.PlayInstrument(90, 1, 0, 1, 0);
		sound.PlayInstrument(-5, 1, 0, 1, 0);
		Assert.Equal(new[] { "sounds/piano/79.wav", "sounds/piano/8.wav" }, AndroidNativeAudio.Played);
		AndroidNativeAudio.Played.Clear();
		// The third argument delays the note. The 0.1 note still waits behind the 0.5 note and is
		// not heard at 0.3, so queued notes keep their order.
		sound.PlayInstrument(10, 1, 0.5f, 1, 0);
		sound.PlayInstrument(20, 1, 0.1f, 1, 0);
		Wait(0.3f);
		Assert.Empty(AndroidNativeAudio.Played);
		Wait(0.3f);
		Assert.Equal(new[] { "sounds/piano/11.wav", "sounds/piano/21.wav" }, AndroidNativeAudio.Played);
		// Interface sounds are silent while the music is off.
		sound.BgEnabled = false;
		sound.PlayGUISound(1);
		Assert.Equal(2, AndroidNativeAudio.Played.Count);
		// The global volume scales a tone once: half of a half.
		sound.GlobalVolume = 0.5f;
		sound.PlayInstrument(10, 1, 0, 1, 0);
		Assert.Equal(0.25f, AndroidNativeAudio.Volumes.Last());
	}

	[Fact]
	public void SongListParsingSkipsIncompleteSongsAndRejectsBadLists()
	{
		Menu();
		var menu = Object.FindObjectOfType<MainMenu>();
		List<LevelItem> Parse(string json) => BundleManager.Instance.CreateSongsFromJSON(Encoding.UTF8.GetBytes(json), menu);
		// Song 4 has no scene and song 5 has no name, so both are dropped. The remaining two come
		// out as A then B, although B is listed first.
		var songs = Parse(@"{""songs"":[
			{""id"":9,""name"":""B"",""author"":""b"",""scene"":""b"",""chapter"":2,""price"":30},
			{""id"":3,""name"":""A"",""author"":""a"",""scene"":""a"",""file_android"":{""url"":""u""}},
			{""id"":4,""name"":""No scene"",""author"":""c""},
			{""id"":5,""author"":""no name"",""scene"":""d""}]}");
		Assert.Equal(new[] { "A", "B" }, songs.Select(s => s.Row.Name));
		var (a, b) = (songs[0].Row, songs[1].Row);
		// Missing fields fall back to chapter 0, unlocked, and empty preview and environment URLs.
		// The URL is read from file_android.
		Assert.Equal(("u", "a", 0, false, "", ""), (a.URL, a.SceneName, a.Chapter, a.Locked, a.PreviewURL, a.EnvUrl));
		// A price marks the song as locked and becomes its unlock price.
		Assert.Equal((2, true, 30), (b.Chapter, b.Locked, b.UnlockPrice));
		// Truncated JSON, a missing songs key and an empty list each fail the whole parse. So does
		// one song whose price is text, rather than that song alone being skipped.
		Assert.Null(Parse("{\"songs\":["));
		Assert.Null(Parse("{\"list\":[]}"));
		Assert.Null(Parse("{\"songs\":[]}"));
		Assert.Null(Parse(@"{""songs"":[{""id"":1,""name"":""A"",""author"":""a"",""scene"":""a"",""price"":""free""}]}"));
	}

	[Fact]
	public void ServerSettingsFallBackToDefaultsThenToTheLastSavedList()
	{
		Boot();
		// Before any online start, every key returns the given default.
		Assert.Equal(500, BundleManager.GetSetting("reward", 500));
		Assert.Equal("x", BundleManager.GetSetting("privacyPolicyUrl", "x"));
		Online();
		Restart();
		Boot();
		// Settings fetched during the online start are saved and survive the restart.
		Assert.Equal(400, BundleManager.GetSetting("reward", 500));
		// An empty key gets the default.
		Assert.Equal(5, BundleManager.GetSetting("", 5));
		// A setting that is not a number reads as 0, not as the default.
		Assert.Equal(0, BundleManager.GetSetting("privacyPolicyUrl", 5));
		Online(false);
		Restart();
		Boot();
		// An offline start reads the last saved list instead of the defaults.
		Assert.Equal(400, BundleManager.GetSetting("reward", 500));
		Assert.Equal(3000, BundleManager.GetSetting("doubleLimit", 2000));
	}

	[Fact]
	public void DebugSettingsFallBackOnBadInput()
	{
		EngineHost.LoadScene("jingbell");
		var settings = Object.FindObjectOfType<DebugSettings>();
		// Without a fixed speed the ratio is 0.3. Setting fixedSpeed overrides it.
		Assert.Equal(0.3f, settings.SpeedRatio);
		settings.fixedSpeed = 0.7f;
		Assert.Equal(0.7f, settings.SpeedRatio);
		Set("MaxScoreInput", "lots");
		// Input that is not a number leaves MaxScore at 50.
		Assert.Equal(50, settings.MaxScore);
	}
}
