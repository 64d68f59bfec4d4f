// Stands in for DOTween's Tween, Tweener, TweenerCore and Sequence: time, delay, loops, nested playback and callbacks.
using System;
using System.Collections.Generic;

namespace DG.Tweening
{
	public abstract class Tween
	{
		internal float duration, delay, elapsedDelay, time, at;
		internal int loops = 1;
		internal LoopType loopType;
		internal UpdateType updateType = DOTween.defaultUpdateType;
		internal bool autoKill = DOTween.defaultAutoKill, active = true, nested, started, played, done;
		internal TweenCallback onPlay, onComplete;

		internal float Full => duration <= 0 ? 0 : loops < 0 ? float.PositiveInfinity : duration * loops;
		internal bool Locked => started || nested;
		internal int Cycle(float t) => t <= 0 || duration <= 0 ? 0 : (int)Math.Ceiling(t / duration) - 1;
		/// <summary>
		/// LoopType.Incremental plays like Restart in this stub, unlike DOTween, which carries each
		/// loop on from the last end value.
		/// </summary>
		internal float Map(float r, int n) => loopType == LoopType.Yoyo && (n & 1) == 1 ? duration - r : r;
		internal virtual void Startup() { }
		internal abstract void Run(float from, float to, bool update);

		internal void Step(float dt)
		{
			if (elapsedDelay < delay)
			{
				elapsedDelay += dt;
				if (elapsedDelay < delay) return;
				dt = elapsedDelay - delay;
			}
			Goto(time + dt, true);
		}

		internal void Goto(float t, bool update)
		{
			if (!started) { started = true; Startup(); }
			if (!played && update) { played = true; DOTween.Call(onPlay); }
			float old = time;
			time = Math.Max(0, Math.Min(t, Full));
			Run(old, time, update);
			bool was = done;
			done = time >= Full;
			if (done && !was && (update || !nested)) DOTween.Call(onComplete);
		}

		internal void DoComplete()
		{
			if (!active || nested || loops < 0) return;
			elapsedDelay = delay;
			Goto(Full, false);
			if (autoKill) DoKill();
		}

		internal void DoKill()
		{
			active = false;
			DOTween.tweens.Remove(this);
			if (this is Sequence s) foreach (var t in s.items) t.DoKill();
		}
	}

	public abstract class Tweener : Tween
	{
		internal Func<Action<float>> setup;
		Action<float> apply;

		internal override void Startup() => apply = setup();

		internal override void Run(float from, float to, bool update)
		{
			int n = Cycle(to);
			float f = duration > 0 ? Map(to - n * duration, n) / duration : 1;
			// This stub has no other ease than DOTween's default OutQuad, f*(2-f); f = 0.5 gives
			// 0.75.
			apply(f * (2 - f));
		}
	}

	public sealed class Sequence : Tween
	{
		internal readonly List<Tween> items = new List<Tween>();
		internal Sequence() { }

		internal override void Run(float a, float b, bool update)
		{
			if (duration <= 0) { Seg(0, 0, update); return; }
			for (int n = Cycle(a); ; )
			{
				float s = n * duration, e = s + duration;
				Seg(Map(a - s, n), Map(Math.Min(b, e) - s, n), update);
				if (b <= e || !active) return;
				n++;
				a = e;
				if (loopType == LoopType.Restart) Seg(duration, 0, false);
			}
		}

		void Seg(float a, float b, bool update)
		{
			if (b >= a)
			{
				foreach (var t in items)
					if (active && t.at <= b && !t.done) t.Goto(b - t.at, update);
			}
			else for (int i = items.Count - 1; i >= 0; i--)
				{
					var t = items[i];
					if (active && t.time > 0 && t.at + t.Full > b) t.Goto(b - t.at, update);
				}
		}
	}
}

namespace DG.Tweening.Core
{
	public class TweenerCore<T1, T2, TPlugOptions> : Tweener where TPlugOptions : struct
	{
		internal TweenerCore() { }
	}
}
