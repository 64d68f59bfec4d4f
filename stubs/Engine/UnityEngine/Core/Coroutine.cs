// Stands in for the Unity engine here: coroutines and the yield instructions (Coroutine, WaitForSeconds, WaitForEndOfFrame, AsyncOperation...).
using System;
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
	public class YieldInstruction { }

	public sealed class Coroutine : YieldInstruction
	{
		internal MonoBehaviour owner;
		internal readonly Stack<IEnumerator> stack = new Stack<IEnumerator>();
		internal object wait;
		internal int frame;
		internal float until;
		internal bool done;
		internal Coroutine() { }

		internal bool Ready => frame < EngineHost.frame && (wait is WaitForSeconds ? Time.time >= until : wait is Coroutine c ? c.done : !(wait is AsyncOperation a) || a.isDone);

		internal void Step()
		{
			while (!done)
			{
				var e = stack.Peek();
				bool more;
				try { more = e.MoveNext(); }
				catch (Exception x) { EngineHost.Log(x); done = true; return; }
				if (done) return;
				if (!more)
				{
					stack.Pop();
					done = stack.Count == 0;
					continue;
				}
				if (e.Current is IEnumerator n) { stack.Push(n); continue; }
				wait = e.Current;
				frame = EngineHost.frame;
				if (wait is WaitForSeconds w) until = Time.time + w.seconds;
				return;
			}
		}
	}

	public abstract class CustomYieldInstruction : IEnumerator
	{
		public abstract bool keepWaiting { get; }
		public object Current => null;
		public bool MoveNext() => keepWaiting;
		public virtual void Reset() { }
	}

	public sealed class WaitForSeconds : YieldInstruction
	{
		internal float seconds;
		public WaitForSeconds(float seconds) { this.seconds = seconds; }
	}

	public class WaitForSecondsRealtime : CustomYieldInstruction
	{
		float until;
		public WaitForSecondsRealtime(float time) { until = Time.realtimeSinceStartup + time; }
		public override bool keepWaiting => Time.realtimeSinceStartup < until;
	}

	public sealed class WaitForEndOfFrame : YieldInstruction { }

	public class AsyncOperation : YieldInstruction
	{
		internal bool done = true;
		public bool isDone => done;
		public float progress => done ? 1 : 0;
	}
}
