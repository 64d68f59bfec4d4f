// Stands in for DOTween's extension classes (ShortcutExtensions, DOTweenModuleUI, TweenSettingsExtensions, TweenExtensions).
using System;
using DG.Tweening.Core;
using DG.Tweening.Plugins.Options;
using UnityEngine;
using UnityEngine.UI;

namespace DG.Tweening
{
	public static class ShortcutExtensions
	{
		public static TweenerCore<Vector3, Vector3, VectorOptions> DOScale(this Transform target, Vector3 endValue, float duration)
			=> DOTween.Make<Vector3, VectorOptions>(() => target.localScale, x => target.localScale = x, endValue, duration, Vector3.LerpUnclamped);

		/// <summary>
		/// Here and in DOLocalMove, snapping is ignored, while DOTween rounds the values to
		/// integers when it is true.
		/// </summary>
		public static TweenerCore<Vector3, Vector3, VectorOptions> DOMove(this Transform target, Vector3 endValue, float duration, bool snapping = false)
			=> DOTween.Make<Vector3, VectorOptions>(() => target.position, x => target.position = x, endValue, duration, Vector3.LerpUnclamped);

		public static TweenerCore<Vector3, Vector3, VectorOptions> DOLocalMove(this Transform target, Vector3 endValue, float duration, bool snapping = false)
			=> DOTween.Make<Vector3, VectorOptions>(() => target.localPosition, x => target.localPosition = x, endValue, duration, Vector3.LerpUnclamped);

		/// <summary>
		/// RotateMode.WorldAxisAdd turns to endValue as absolute angles in this stub, unlike
		/// DOTween, which adds endValue around world axes.
		/// </summary>
		public static TweenerCore<Quaternion, Vector3, QuaternionOptions> DORotate(this Transform target, Vector3 endValue, float duration, RotateMode mode = RotateMode.Fast)
			=> DOTween.Add(new TweenerCore<Quaternion, Vector3, QuaternionOptions> { duration = duration, setup = () =>
			{
				Quaternion q = target.rotation;
				if (mode == RotateMode.LocalAxisAdd) return f => target.rotation = q * Quaternion.Euler(endValue * f);
				Vector3 s = q.eulerAngles, c = endValue - s;
				if (mode == RotateMode.Fast) c = new Vector3(Short(c.x), Short(c.y), Short(c.z));
				return f => target.rotation = Quaternion.Euler(s + c * f);
			} });

		static float Short(float a)
		{
			a %= 360;
			return a > 180 ? a - 360 : a < -180 ? a + 360 : a;
		}

		/// <summary>
		/// randomness and snapping are ignored: the shake swings along strength, while DOTween
		/// shakes toward random directions.
		/// </summary>
		public static Tweener DOShakePosition(this Transform target, float duration, Vector3 strength, int vibrato = 10, float randomness = 90, bool snapping = false, bool fadeOut = true)
			=> DOTween.Add(new TweenerCore<Vector3, Vector3[], VectorOptions> { duration = duration, setup = () =>
			{
				Vector3 s = target.localPosition;
				return f => target.localPosition = s + strength * ((float)Math.Sin(f * vibrato * 2 * Math.PI) * (fadeOut ? 1 - f : 1));
			} });
	}

	public static class DOTweenModuleUI
	{
		public static TweenerCore<Color, Color, ColorOptions> DOFade(this Image target, float endValue, float duration)
			=> DOTween.ToAlpha(() => target.color, x => target.color = x, endValue, duration);
	}

	public static class TweenSettingsExtensions
	{
		public static Sequence Append(this Sequence s, Tween t) => s.Insert(s.duration, t);

		public static Sequence Insert(this Sequence s, float atPosition, Tween t)
		{
			DOTween.tweens.Remove(t);
			t.nested = true;
			t.autoKill = false;
			t.at = atPosition + t.delay;
			t.delay = 0;
			if (t.loops < 0) t.loops = 1;
			s.items.Add(t);
			s.duration = Math.Max(s.duration, t.at + t.Full);
			return s;
		}

		public static T OnComplete<T>(this T t, TweenCallback action) where T : Tween { t.onComplete = action; return t; }
		public static T OnPlay<T>(this T t, TweenCallback action) where T : Tween { t.onPlay = action; return t; }

		public static T SetDelay<T>(this T t, float delay) where T : Tween
		{
			if (t.Locked) return t;
			if (t is Sequence s)
			{
				foreach (var i in s.items) i.at += delay;
				s.duration += delay;
			}
			else t.delay = delay;
			return t;
		}

		public static T SetLoops<T>(this T t, int loops, LoopType loopType) where T : Tween
		{
			if (t.Locked) return t;
			t.loops = loops < -1 ? -1 : loops == 0 ? 1 : loops;
			t.loopType = loopType;
			return t;
		}
	}

	public static class TweenExtensions
	{
		public static void Kill(this Tween t, bool complete = false)
		{
			if (t == null || !t.active || t.nested) return;
			if (complete) t.DoComplete();
			t.DoKill();
		}

		public static void Complete(this Tween t) { if (t != null) t.DoComplete(); }
		public static T Play<T>(this T t) where T : Tween => t;
		public static bool IsActive(this Tween t) => t != null && t.active;
	}
}
