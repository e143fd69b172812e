// Stands in for DOTween (DG.Tweening): tweens of values, eases, loops and callbacks, stepped once a frame by EngineHost.AfterUpdate with Time.deltaTime.
using System;
using System.Collections.Generic;
using DG.Tweening.Core;
using UnityEngine;

namespace DG.Tweening.Core
{
	public delegate T DOGetter<out T>();
	public delegate void DOSetter<in T>(T pNewValue);
}

namespace DG.Tweening.Core.Enums
{
	// Where a tween stands in its run (DG.Tweening.Core.Enums is imported by the game).
	public enum TweenState { Waiting, Running, Done }
}

namespace DG.Tweening
{
	using DG.Tweening.Core.Enums;

	public delegate void TweenCallback();

	public enum Ease { Linear, InSine, OutSine, InOutSine, InQuad, OutQuad, InOutQuad, InCubic, OutCubic, InOutExpo, InBack, OutBack }

	public enum LoopType { Restart, Yoyo }

	public enum LogBehaviour { Default }

	public enum RotateMode { Fast, LocalAxisAdd }

	public class Tweener
	{
		internal object id, target;
		internal float duration, delay, elapsed;
		internal int loops = 1;
		internal LoopType loopType;
		internal Ease ease = Ease.OutQuad;
		internal TweenCallback onComplete, onUpdate, onKill;
		internal TweenState state;
		internal Action capture;
		internal Action<float> apply;

		internal Tweener(float duration, object target) { this.duration = duration; this.target = target; }

		public void Kill(bool complete = false)
		{
			if (state == TweenState.Done) return;
			if (complete)
			{
				if (state == TweenState.Waiting) capture();
				Goto(duration * Math.Max(loops, 1));
				onComplete?.Invoke();
			}
			state = TweenState.Done;
			DOTween.tweens.Remove(this);
			onKill?.Invoke();
		}

		internal bool Matches(object o) { return Equals(id, o) || ReferenceEquals(target, o); }

		// Moves the tween to a time after its delay and applies the eased value there.
		internal void Goto(float time)
		{
			elapsed = time;
			float p = 1f;
			if (duration > 0f)
			{
				int loop = (int)(time / duration);
				p = time / duration - loop;
				if (loops >= 0 && loop >= loops) { loop = loops - 1; p = 1f; }
				if (loopType == LoopType.Yoyo && loop % 2 == 1) p = 1f - p;
			}
			apply(DOTween.Evaluate(ease, p));
		}

		internal void Step(float dt)
		{
			if (state == TweenState.Waiting)
			{
				delay -= dt;
				if (delay > 0f) return;
				dt = -delay;
				state = TweenState.Running;
				capture();
			}
			Goto(elapsed + dt);
			onUpdate?.Invoke();
			if (loops >= 0 && elapsed >= duration * loops)
			{
				onComplete?.Invoke();
				Kill();
			}
		}
	}

	public static class DOTween
	{
		internal static readonly List<Tweener> tweens = new List<Tweener>();
		static bool safeMode = true;

		static DOTween() { EngineHost.AfterUpdate += Update; }

		public static void Init(bool recycleAllByDefault, bool useSafeMode, LogBehaviour logBehaviour) { safeMode = useSafeMode; }

		public static Tweener To(DOGetter<float> getter, DOSetter<float> setter, float endValue, float duration)
		{
			return Add(getter, setter, endValue, duration, null, (a, b, p) => a + (b - a) * p);
		}

		public static Tweener To(DOGetter<int> getter, DOSetter<int> setter, int endValue, float duration)
		{
			return Add(getter, setter, endValue, duration, null, (a, b, p) => (int)Math.Round(a + (b - a) * p));
		}

		public static Tweener To(DOGetter<Vector2> getter, DOSetter<Vector2> setter, Vector2 endValue, float duration)
		{
			return Add(getter, setter, endValue, duration, null, (a, b, p) => a + (b - a) * p);
		}

		public static Tweener To(DOGetter<Vector3> getter, DOSetter<Vector3> setter, Vector3 endValue, float duration)
		{
			return Add(getter, setter, endValue, duration, null, (a, b, p) => a + (b - a) * p);
		}

		public static Tweener To(DOGetter<Color> getter, DOSetter<Color> setter, Color endValue, float duration)
		{
			return Add(getter, setter, endValue, duration, null, (a, b, p) => a + (b - a) * p);
		}

		// Tweens only the alpha; the colour's other channels are read fresh each step.
		public static Tweener ToAlpha(DOGetter<Color> getter, DOSetter<Color> setter, float endValue, float duration)
		{
			return Add(() => getter().a, a => { var c = getter(); c.a = a; setter(c); }, endValue, duration, null, (a, b, p) => a + (b - a) * p);
		}

		// Kills every tween whose id or target is the given object; returns how many.
		public static int Kill(object targetOrId, bool complete = false)
		{
			var found = tweens.FindAll(t => t.Matches(targetOrId));
			foreach (var t in found) t.Kill(complete);
			return found.Count;
		}

		internal static Tweener Add<T>(DOGetter<T> getter, DOSetter<T> setter, T endValue, float duration, object target, Func<T, T, float, T> lerp)
		{
			T from = default(T);
			return Add(duration, target, () => from = getter(), p => setter(lerp(from, endValue, p)));
		}

		// capture reads the start value when the tween starts (after its delay); apply sets the value at an eased progress.
		internal static Tweener Add(float duration, object target, Action capture, Action<float> apply)
		{
			var t = new Tweener(duration, target) { capture = capture, apply = apply };
			tweens.Add(t);
			return t;
		}

		static bool Gone(object o) { return o is UnityEngine.Object u && u == null; }

		static void Update()
		{
			foreach (var t in tweens.ToArray())
			{
				if (t.state == TweenState.Done) continue;
				// Safe mode: a tween whose target is destroyed, or that throws, is killed instead of breaking the frame.
				if (safeMode && (Gone(t.target) || Gone(t.id))) { t.Kill(); continue; }
				try { t.Step(Time.deltaTime); }
				catch (Exception e) when (safeMode)
				{
					Debug.LogWarning("DOTween: tween killed after an error: " + e.Message);
					t.Kill();
				}
			}
		}

		internal static float Evaluate(Ease ease, float t)
		{
			const float c1 = 1.70158f, c3 = c1 + 1f;
			switch (ease)
			{
				case Ease.InSine: return 1f - (float)Math.Cos(t * Math.PI / 2);
				case Ease.OutSine: return (float)Math.Sin(t * Math.PI / 2);
				case Ease.InOutSine: return -((float)Math.Cos(Math.PI * t) - 1f) / 2f;
				case Ease.InQuad: return t * t;
				case Ease.OutQuad: return 1f - (1f - t) * (1f - t);
				case Ease.InOutQuad: return t < 0.5f ? 2f * t * t : 1f - (-2f * t + 2f) * (-2f * t + 2f) / 2f;
				case Ease.InCubic: return t * t * t;
				case Ease.OutCubic: return 1f - (1f - t) * (1f - t) * (1f - t);
				case Ease.InOutExpo:
					if (t <= 0f || t >= 1f) return t;
					return t < 0.5f ? (float)Math.Pow(2, 20 * t - 10) / 2f : (2f - (float)Math.Pow(2, -20 * t + 10)) / 2f;
				case Ease.InBack: return c3 * t * t * t - c1 * t * t;
				case Ease.OutBack: return 1f + c3 * (t - 1f) * (t - 1f) * (t - 1f) + c1 * (t - 1f) * (t - 1f);
				default: return t;
			}
		}
	}

	public static class TweenSettingsExtensions
	{
		public static T SetEase<T>(this T t, Ease ease) where T : Tweener { t.ease = ease; return t; }
		public static T SetDelay<T>(this T t, float delay) where T : Tweener { t.delay = delay; return t; }
		public static T SetId<T>(this T t, object id) where T : Tweener { t.id = id; return t; }
		public static T SetLoops<T>(this T t, int loops, LoopType loopType) where T : Tweener { t.loops = loops; t.loopType = loopType; return t; }
		public static T OnComplete<T>(this T t, TweenCallback action) where T : Tweener { t.onComplete = action; return t; }
		public static T OnUpdate<T>(this T t, TweenCallback action) where T : Tweener { t.onUpdate = action; return t; }
		public static T OnKill<T>(this T t, TweenCallback action) where T : Tweener { t.onKill = action; return t; }
	}

	public static class ShortcutExtensions
	{
		static Tweener V3(Component c, DOGetter<Vector3> getter, DOSetter<Vector3> setter, Vector3 end, float duration)
		{
			return DOTween.Add(getter, setter, end, duration, c, (a, b, p) => a + (b - a) * p);
		}

		public static Tweener DOMove(this Transform t, Vector3 endValue, float duration) { return V3(t, () => t.position, v => t.position = v, endValue, duration); }
		public static Tweener DOLocalMove(this Transform t, Vector3 endValue, float duration) { return V3(t, () => t.localPosition, v => t.localPosition = v, endValue, duration); }
		public static Tweener DOScale(this Transform t, Vector3 endValue, float duration) { return V3(t, () => t.localScale, v => t.localScale = v, endValue, duration); }

		public static Tweener DOLocalMoveX(this Transform t, float endValue, float duration)
		{
			return DOTween.Add(() => t.localPosition.x, x => { var p = t.localPosition; p.x = x; t.localPosition = p; }, endValue, duration, t, (a, b, p) => a + (b - a) * p);
		}

		// Fast turns each axis the short way round; LocalAxisAdd turns by the given angles about the local axes.
		public static Tweener DOLocalRotate(this Transform t, Vector3 endValue, float duration, RotateMode mode = RotateMode.Fast)
		{
			Quaternion q = Quaternion.identity;
			Vector3 e = Vector3.zero;
			if (mode == RotateMode.LocalAxisAdd)
				return DOTween.Add(duration, t, () => q = t.localRotation, p => t.localRotation = q * Quaternion.Euler(endValue * p));
			return DOTween.Add(duration, t, () => e = t.localEulerAngles, p => t.localEulerAngles = new Vector3(
				e.x + Mathf.DeltaAngle(e.x, endValue.x) * p, e.y + Mathf.DeltaAngle(e.y, endValue.y) * p, e.z + Mathf.DeltaAngle(e.z, endValue.z) * p));
		}

		public static Tweener DOOrthoSize(this Camera c, float endValue, float duration)
		{
			return DOTween.Add(() => c.orthographicSize, v => c.orthographicSize = v, endValue, duration, c, (a, b, p) => a + (b - a) * p);
		}

		public static int DOKill(this Component target, bool complete = false) { return DOTween.Kill(target, complete); }
	}
}
