// Stands in for DOTween (DG.Tweening.DOTween and its enums/delegates): tweens advanced each frame by Time.deltaTime.
using System;
using System.Collections.Generic;
using DG.Tweening.Core;
using DG.Tweening.Plugins.Options;
using UnityEngine;

namespace DG.Tweening
{
	public enum UpdateType { Normal, Late, Fixed, Manual }
	public enum LoopType { Restart, Yoyo, Incremental }
	public enum RotateMode { Fast, FastBeyond360, WorldAxisAdd, LocalAxisAdd }
	public enum LogBehaviour { Default, Verbose, ErrorsOnly }
	public delegate void TweenCallback();
	public interface IDOTweenInit { }

	public class DOTween
	{
		public static UpdateType defaultUpdateType = UpdateType.Normal;
		public static bool defaultAutoKill = true;
		internal static readonly List<Tween> tweens = new List<Tween>();
		static DOTweenComponent runner;

		static DOTween() { EngineHost.Resetting += () => { foreach (var t in tweens.ToArray()) t.DoKill(); runner = null; }; }

		/// <summary>
		/// The three arguments are ignored here, while DOTween's Init applies recycling, safe mode
		/// and log behaviour.
		/// </summary>
		public static IDOTweenInit Init(bool? recycleAllByDefault = null, bool? useSafeMode = null, LogBehaviour? logBehaviour = null)
		{
			if (runner == null)
			{
				var go = new GameObject("[DOTween]");
				UnityEngine.Object.DontDestroyOnLoad(go);
				runner = go.AddComponent<DOTweenComponent>();
			}
			return runner;
		}

		public static Sequence Sequence() => Add(new Sequence());

		public static TweenerCore<Vector2, Vector2, VectorOptions> To(DOGetter<Vector2> getter, DOSetter<Vector2> setter, Vector2 endValue, float duration)
			=> Make<Vector2, VectorOptions>(getter, setter, endValue, duration, Vector2.LerpUnclamped);

		public static TweenerCore<Color, Color, ColorOptions> ToAlpha(DOGetter<Color> getter, DOSetter<Color> setter, float endValue, float duration)
			=> Add(new TweenerCore<Color, Color, ColorOptions> { duration = duration, setup = () =>
			{
				float a = getter().a;
				return f => { Color c = getter(); c.a = a + (endValue - a) * f; setter(c); };
			} });

		internal static TweenerCore<T, T, O> Make<T, O>(DOGetter<T> getter, DOSetter<T> setter, T end, float duration, Func<T, T, float, T> lerp) where O : struct
			=> Add(new TweenerCore<T, T, O> { duration = duration, setup = () => { T a = getter(); return f => setter(lerp(a, end, f)); } });

		internal static T Add<T>(T t) where T : Tween
		{
			Init();
			tweens.Add(t);
			return t;
		}

		internal static void Step(UpdateType type)
		{
			foreach (var t in tweens.ToArray())
			{
				if (!t.active || t.updateType != type) continue;
				try { t.Step(Time.deltaTime); }
				catch (Exception e) { Debug.LogWarning("DOTween: tween dropped after an error: " + e.Message); t.DoKill(); }
				if (t.done && t.autoKill) t.DoKill();
			}
		}

		internal static void Call(TweenCallback c)
		{
			try { if (c != null) c(); }
			catch (Exception e) { Debug.LogWarning("DOTween: error in a tween callback: " + e); }
		}
	}
}

namespace DG.Tweening.Core
{
	public delegate T DOGetter<out T>();
	public delegate void DOSetter<in T>(T pNewValue);

	public class DOTweenComponent : MonoBehaviour, IDOTweenInit
	{
		/// <summary>
		/// Only Normal and Late tweens advance in this stub; Fixed and Manual tweens, which DOTween
		/// steps in FixedUpdate or on manual update, never move.
		/// </summary>
		void Update() => DOTween.Step(UpdateType.Normal);
		void LateUpdate() => DOTween.Step(UpdateType.Late);
	}
}

namespace DG.Tweening.Plugins.Options
{
	public struct VectorOptions { }
	public struct ColorOptions { }
	public struct QuaternionOptions { }
}
