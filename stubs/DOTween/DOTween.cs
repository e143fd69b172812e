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

namespace DG.Tweening
{
	public delegate void TweenCallback();

	public enum Ease { Linear, InSine, OutSine, InOutSine, InQuad, OutQuad, InOutQuad, InCubic, OutCubic, InOutExpo, InBack, OutBack }

	public enum LoopType { Restart, Yoyo }

	public enum LogBehaviour { Default }

	public enum RotateMode { Fast, LocalAxisAdd }

	public class Tweener
	{
		// Where a tween stands in its run.
		internal enum TweenState { Waiting, Running, Done }

		internal object id, target;
		internal float duration, delay, elapsed;
		internal int loops = 1;
		internal LoopType loopType;
		internal Ease ease = Ease.OutQuad;
		internal TweenCallback onComplete, onUpdate, onKill;
		internal TweenState state;
		internal Action capture;
		internal Action<float> apply;

		// The game only kills without completing.
		public void Kill(bool complete = false)
		{
			// complete is ignored here, so a kill never runs onComplete, whereas DOTween with
			// complete set first jumps the tween to its end and calls onComplete.
			if (state == TweenState.Done) return;
			state = TweenState.Done;
			DOTween.tweens.Remove(this);
			onKill?.Invoke();
		}

		// Runs the delay, then applies the eased value at the tween's time (looping, a Yoyo loop backwards).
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
			elapsed += dt;
			float p = 1f;
			if (duration > 0f)
			{
				int loop = (int)(elapsed / duration);
				p = elapsed / duration - loop;
				if (loops >= 0 && loop >= loops) { loop = loops - 1; p = 1f; }
				if (loopType == LoopType.Yoyo && loop % 2 == 1) p = 1f - p;
			}
			apply(DOTween.Evaluate(ease, p));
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

		static DOTween() { EngineHost.AfterUpdate += Update; }

		// The game turns safe mode on, which this stand-in always runs in.
		public static void Init(bool recycleAllByDefault, bool useSafeMode, LogBehaviour logBehaviour) { }

		public static Tweener To(DOGetter<float> getter, DOSetter<float> setter, float endValue, float duration)
		{
			return Add(getter, setter, endValue, duration, (a, b, p) => a + (b - a) * p);
		}

		public static Tweener To(DOGetter<int> getter, DOSetter<int> setter, int endValue, float duration)
		{
			return Add(getter, setter, endValue, duration, (a, b, p) => (int)Math.Round(a + (b - a) * p));
		}

		public static Tweener To(DOGetter<Vector2> getter, DOSetter<Vector2> setter, Vector2 endValue, float duration)
		{
			return Add(getter, setter, endValue, duration, (a, b, p) => a + (b - a) * p);
		}

		public static Tweener To(DOGetter<Vector3> getter, DOSetter<Vector3> setter, Vector3 endValue, float duration)
		{
			return Add(getter, setter, endValue, duration, (a, b, p) => a + (b - a) * p);
		}

		public static Tweener To(DOGetter<Color> getter, DOSetter<Color> setter, Color endValue, float duration)
		{
			return Add(getter, setter, endValue, duration, (a, b, p) => a + (b - a) * p);
		}

		// Tweens only the alpha; the colour's other channels are read fresh each step.
		public static Tweener ToAlpha(DOGetter<Color> getter, DOSetter<Color> setter, float endValue, float duration)
		{
			return To(() => getter().a, a => { var c = getter(); c.a = a; setter(c); }, endValue, duration);
		}

		// Kills every tween whose id or target is the given object.
		public static void Kill(object targetOrId, bool complete = false)
		{
			// complete is ignored and nothing is returned, unlike DOTween's Kill, which completes
			// the matching tweens when complete is true and returns how many it killed.
			foreach (var t in tweens.FindAll(t => Equals(t.id, targetOrId) || ReferenceEquals(t.target, targetOrId))) t.Kill();
		}

		static Tweener Add<T>(DOGetter<T> getter, DOSetter<T> setter, T endValue, float duration, Func<T, T, float, T> lerp)
		{
			T from = default(T);
			return Add(duration, () => from = getter(), p => setter(lerp(from, endValue, p)));
		}

		// capture reads the start value when the tween starts (after its delay); apply sets the value at an eased progress.
		internal static Tweener Add(float duration, Action capture, Action<float> apply)
		{
			var t = new Tweener { duration = duration, capture = capture, apply = apply };
			tweens.Add(t);
			return t;
		}

		static bool Gone(object o) { return o is UnityEngine.Object u && u == null; }

		static void Update()
		{
			foreach (var t in tweens.ToArray())
			{
				if (t.state == Tweener.TweenState.Done) continue;
				// Safe mode: a tween whose target is destroyed, or that throws, is killed instead of breaking the frame.
				if (Gone(t.target) || Gone(t.id)) { t.Kill(); continue; }
				try { t.Step(Time.deltaTime); }
				catch (Exception e)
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
		static Tweener On(Tweener tween, object target) { tween.target = target; return tween; }

		public static Tweener DOMove(this Transform t, Vector3 endValue, float duration) { return On(DOTween.To(() => t.position, v => t.position = v, endValue, duration), t); }
		public static Tweener DOLocalMove(this Transform t, Vector3 endValue, float duration) { return On(DOTween.To(() => t.localPosition, v => t.localPosition = v, endValue, duration), t); }
		public static Tweener DOScale(this Transform t, Vector3 endValue, float duration) { return On(DOTween.To(() => t.localScale, v => t.localScale = v, endValue, duration), t); }

		public static Tweener DOLocalMoveX(this Transform t, float endValue, float duration)
		{
			return On(DOTween.To(() => t.localPosition.x, x => { var p = t.localPosition; p.x = x; t.localPosition = p; }, endValue, duration), t);
		}

		// Fast turns each axis the short way round; LocalAxisAdd turns by the given angles about the local axes.
		public static Tweener DOLocalRotate(this Transform t, Vector3 endValue, float duration, RotateMode mode = RotateMode.Fast)
		{
			Quaternion q = Quaternion.identity;
			Vector3 e = Vector3.zero;
			if (mode == RotateMode.LocalAxisAdd)
				return On(DOTween.Add(duration, () => q = t.localRotation, p => t.localRotation = q * Quaternion.Euler(endValue * p)), t);
			return On(DOTween.Add(duration, () => e = t.localEulerAngles, p => t.localEulerAngles = new Vector3(
				e.x + Mathf.DeltaAngle(e.x, endValue.x) * p, e.y + Mathf.DeltaAngle(e.y, endValue.y) * p, e.z + Mathf.DeltaAngle(e.z, endValue.z) * p)), t);
		}

		public static Tweener DOOrthoSize(this Camera c, float endValue, float duration)
		{
			return On(DOTween.To(() => c.orthographicSize, v => c.orthographicSize = v, endValue, duration), c);
		}

		/// <summary>
		/// As with DOTween.Kill in this stub, complete is ignored and no count is returned, unlike
		/// DOTween's DOKill, which returns the number of tweens killed.
		/// </summary>
		public static void DOKill(this Component target, bool complete = false) { DOTween.Kill(target, complete); }
	}
}
