// Stands in for Unity's legacy animation (Animation, AnimationState, AnimationClip) and AnimationCurve/Keyframe: clips keep their curves, playing states advance each frame and sampling applies Transform curves.
using System;
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
	/// <summary>
	/// Only two of Unity's wrap modes; Once, Loop, PingPong and ClampForever have no counterpart
	/// here.
	/// </summary>
	public enum WrapMode { Default = 0, Clamp = 1 }

	/// <summary>
	/// Unlike Unity's Keyframe, there are no tangent fields, so no key can carry a slope.
	/// </summary>
	public struct Keyframe
	{
		public float time, value;
		public Keyframe(float time, float value) { this.time = time; this.value = value; }
	}

	[Serializable]
	public class AnimationCurve
	{
		public Keyframe[] keys = new Keyframe[0];
		public WrapMode preWrapMode, postWrapMode;
		public AnimationCurve() { }
		public AnimationCurve(params Keyframe[] keys) { this.keys = keys ?? new Keyframe[0]; }
		public static AnimationCurve EaseInOut(float timeStart, float valueStart, float timeEnd, float valueEnd)
		{
			return new AnimationCurve(new Keyframe(timeStart, valueStart), new Keyframe(timeEnd, valueEnd));
		}

		public float Evaluate(float t)
		{
			int n = keys.Length;
			if (n == 0) return 0f;
			// Outside the keys the end values hold (Clamp); every key is flat.
			if (t <= keys[0].time) return keys[0].value;
			if (t >= keys[n - 1].time) return keys[n - 1].value;
			int i = 1;
			while (keys[i].time < t) i++;
			Keyframe a = keys[i - 1], b = keys[i];
			float s = (t - a.time) / (b.time - a.time);
			// Cubic Hermite between the two keys, with zero tangents.
			return a.value + (b.value - a.value) * s * s * (3 - 2 * s);
		}
	}

	public class AnimationClip : Object
	{
		internal struct Binding { public string path, property; public AnimationCurve curve; }
		// Replaced, never changed in place, so an Instantiate'd copy does not share edits.
		internal List<Binding> curves = new List<Binding>();

		public float length
		{
			get { float l = 0; foreach (var b in curves) if (b.curve.keys.Length > 0) l = Mathf.Max(l, b.curve.keys[b.curve.keys.Length - 1].time); return l; }
		}

		public void SetCurve(string relativePath, Type type, string propertyName, AnimationCurve curve)
		{
			var l = curves.FindAll(b => b.path != relativePath || b.property != propertyName);
			if (curve != null) l.Add(new Binding { path = relativePath, property = propertyName, curve = curve });
			curves = l;
		}

		// Flips rotation keys whose sign makes the quaternion take the long way round.
		public void EnsureQuaternionContinuity()
		{
			var l = new List<Binding>(curves);
			foreach (var path in new HashSet<string>(l.ConvertAll(b => b.path)))
			{
				var c = new AnimationCurve[4];
				int[] at = new int[4];
				for (int i = 0; i < l.Count; i++)
					if (l[i].path == path && l[i].property.StartsWith("localRotation.")) { int k = "xyzw".IndexOf(l[i].property[14]); at[k] = i; c[k] = l[i].curve; }
				if (Array.IndexOf(c, null) >= 0 || c[0].keys.Length != c[1].keys.Length || c[0].keys.Length != c[2].keys.Length || c[0].keys.Length != c[3].keys.Length) continue;
				var nc = new Keyframe[4][];
				for (int k = 0; k < 4; k++) nc[k] = (Keyframe[])c[k].keys.Clone();
				for (int j = 1; j < nc[0].Length; j++)
				{
					float dot = 0;
					for (int k = 0; k < 4; k++) dot += nc[k][j].value * nc[k][j - 1].value;
					if (dot < 0) for (int k = 0; k < 4; k++) nc[k][j].value = -nc[k][j].value;
				}
				for (int k = 0; k < 4; k++) l[at[k]] = new Binding { path = path, property = l[at[k]].property, curve = new AnimationCurve(nc[k]) };
			}
			curves = l;
		}
	}

	/// <summary>
	/// Unlike Unity's AnimationState, there is no wrapMode, layer or blendMode, so states here
	/// never loop or layer.
	/// </summary>
	[Serializable]
	public class AnimationState
	{
		public string name;
		public AnimationClip clip;
		public bool enabled;
		public float weight, speed = 1f, time;
		public float length { get { return clip != null ? clip.length : 0f; } }
		public float normalizedTime { get { return length > 0 ? time / length : 0f; } set { time = value * length; } }
	}

	public class Animation : Behaviour, IEnumerable
	{
		public AnimationClip clip;
		public AnimationClip[] clips = new AnimationClip[0];
		List<AnimationState> states;
		static readonly List<Animation> playing = new List<Animation>();
		static bool hooked;

		List<AnimationState> States
		{
			get
			{
				if (states != null) return states;
				states = new List<AnimationState>();
				foreach (var c in clips) if (c != null) AddClip(c, c.name);
				if (clip != null && this[clip.name] == null) AddClip(clip, clip.name);
				return states;
			}
		}

		public AnimationState this[string name] { get { return States.Find(s => s.name == name); } }
		public IEnumerator GetEnumerator() { return States.ToArray().GetEnumerator(); }
		public AnimationClip GetClip(string name) { var s = this[name]; return s == null ? null : s.clip; }
		public void AddClip(AnimationClip c, string newName)
		{
			var s = this[newName];
			if (s == null) States.Add(s = new AnimationState { name = newName });
			// As in Unity, the state's clip goes by the name it was added under.
			if (c != null) c.name = newName;
			s.clip = c;
		}
		public void RemoveClip(AnimationClip c) { States.RemoveAll(s => s.clip == c); }

		/// <summary>
		/// Only the default clip can be played, and every other state is stopped because there are
		/// no layers, whereas Unity's Play also takes a clip name and a play mode.
		/// </summary>
		public bool Play()
		{
			var s = clip == null ? null : this[clip.name];
			if (s == null) return false;
			foreach (var o in States) if (o != s) { o.enabled = false; o.time = 0; }
			s.enabled = true; s.weight = 1f;
			if (!playing.Contains(this)) playing.Add(this);
			if (!hooked) { hooked = true; EngineHost.AfterUpdate += Advance; }
			return true;
		}
		public void Stop()
		{
			foreach (var s in States) { s.enabled = false; s.time = 0; }
			playing.Remove(this);
		}

		static void Advance()
		{
			foreach (var a in playing.ToArray())
			{
				if (a == null) { playing.Remove(a); continue; }
				if (!a.isActiveAndEnabled) continue;
				var done = new List<AnimationState>();
				foreach (var s in a.States)
				{
					if (!s.enabled) continue;
					s.time += Time.deltaTime * s.speed;
					if (s.time >= s.length || s.time <= 0) { s.time = Mathf.Clamp(s.time, 0, s.length); done.Add(s); }
				}
				a.Sample();
				foreach (var s in done) s.enabled = false;
				if (!a.States.Exists(s => s.enabled)) playing.Remove(a);
			}
		}

		// Applies the enabled states' Transform curves at their times, blended by weight.
		public void Sample()
		{
			var acc = new Dictionary<string, Vector4[]>();   // "path|property" -> { weighted sum, total weight } per x/y/z/w
			foreach (var s in States)
			{
				if (!s.enabled || s.weight <= 0 || s.clip == null) continue;
				foreach (var b in s.clip.curves)
				{
					int dot = b.property.LastIndexOf('.'), k = dot < 0 ? -1 : "xyzw".IndexOf(b.property[dot + 1]);
					if (k < 0) continue;
					string key = b.path + "|" + b.property.Substring(0, dot);
					Vector4[] a;
					if (!acc.TryGetValue(key, out a)) acc[key] = a = new Vector4[2];
					Add(ref a[0], k, s.weight * b.curve.Evaluate(s.time));
					Add(ref a[1], k, s.weight);
				}
			}
			foreach (var e in acc)
			{
				int bar = e.Key.IndexOf('|');
				string path = e.Key.Substring(0, bar), prop = e.Key.Substring(bar + 1);
				var t = path.Length == 0 ? transform : transform.Find(path);
				// Only localPosition, localRotation and localScale are written, whereas Unity also
				// animates other components' properties.
				bool rot = prop.EndsWith("Rotation"), scale = prop.EndsWith("Scale");
				Quaternion q = t.localRotation;
				Vector4 cur = rot ? new Vector4(q.x, q.y, q.z, q.w) : (Vector4)(scale ? t.localScale : t.localPosition), sum = e.Value[0], w = e.Value[1];
				var r = new Vector4(w.x > 0 ? sum.x / w.x : cur.x, w.y > 0 ? sum.y / w.y : cur.y, w.z > 0 ? sum.z / w.z : cur.z, w.w > 0 ? sum.w / w.w : cur.w);
				if (rot)
				{
					float m = Mathf.Sqrt(r.x * r.x + r.y * r.y + r.z * r.z + r.w * r.w);
					if (m > 0) t.localRotation = new Quaternion(r.x / m, r.y / m, r.z / m, r.w / m);
				}
				else if (scale) t.localScale = r;
				else if (prop.EndsWith("Position")) t.localPosition = r;
			}
		}
		static void Add(ref Vector4 v, int k, float f) { if (k == 0) v.x += f; else if (k == 1) v.y += f; else if (k == 2) v.z += f; else v.w += f; }
	}
}
