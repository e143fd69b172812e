// Stands in for UnityEngine.Transform: the hierarchy with local and world position, rotation and scale.
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
	public class Transform : Component, IEnumerable
	{
		internal Transform parentRef;
		internal readonly List<Transform> children = new List<Transform>();
		Vector3 localPos = Vector3.zero;
		Quaternion localRot = Quaternion.identity;
		Vector3 localScl = Vector3.one;

		public Vector3 localPosition { get { return localPos; } set { localPos = value; } }
		public Quaternion localRotation { get { return localRot; } set { localRot = value; } }
		public Vector3 localScale { get { return localScl; } set { localScl = value; } }
		public Vector3 localEulerAngles { get { return localRot.eulerAngles; } set { localRot = Quaternion.Euler(value); } }

		public Vector3 position
		{
			get { return parentRef == null ? localPos : parentRef.TransformPoint(localPos); }
			set { localPos = parentRef == null ? value : parentRef.InverseTransformPoint(value); }
		}
		public Quaternion rotation
		{
			get { return parentRef == null ? localRot : parentRef.rotation * localRot; }
			set { localRot = parentRef == null ? value : Quaternion.Inverse(parentRef.rotation) * value; }
		}
		public Vector3 lossyScale { get { return parentRef == null ? localScl : Vector3.Scale(parentRef.lossyScale, localScl); } }

		public Vector3 up { get { return rotation * Vector3.up; } }
		public Vector3 forward { get { return rotation * Vector3.forward; } }

		public Matrix4x4 localToWorldMatrix
		{
			get
			{
				var m = Matrix4x4.TRS(localPos, localRot, localScl);
				return parentRef == null ? m : parentRef.localToWorldMatrix * m;
			}
		}

		public Vector3 TransformPoint(Vector3 p)
		{
			var w = localRot * Vector3.Scale(localScl, p) + localPos;
			return parentRef == null ? w : parentRef.TransformPoint(w);
		}
		public Vector3 InverseTransformPoint(Vector3 p)
		{
			if (parentRef != null) p = parentRef.InverseTransformPoint(p);
			var v = Quaternion.Inverse(localRot) * (p - localPos);
			return new Vector3(Div(v.x, localScl.x), Div(v.y, localScl.y), Div(v.z, localScl.z));
		}
		static float Div(float a, float b) { return b == 0f ? 0f : a / b; }

		public void LookAt(Transform target)
		{
			var dir = target.position - position;
			if (dir.magnitude > 0f) rotation = Quaternion.LookRotation(dir, Vector3.up);
		}

		public Transform parent { get { return parentRef; } set { SetParent(value, true); } }
		public Transform root { get { var t = this; while (t.parentRef != null) t = t.parentRef; return t; } }
		public IEnumerator GetEnumerator() { return children.ToArray().GetEnumerator(); }

		public void SetParent(Transform p, bool worldPositionStays) { Runtime.SetParent(this, p, worldPositionStays); }

		// Called by Runtime.SetParent after the hierarchy link changed, to keep the world pose when asked.
		internal void Relink(Transform p, bool worldPositionStays)
		{
			Vector3 wp = position, ws = lossyScale; Quaternion wr = rotation;
			if (parentRef != null) parentRef.children.Remove(this);
			parentRef = p;
			if (p != null) p.children.Add(this);
			if (!worldPositionStays) return;
			position = wp;
			rotation = wr;
			var ps = p == null ? Vector3.one : p.lossyScale;
			localScl = new Vector3(Div(ws.x, ps.x), Div(ws.y, ps.y), Div(ws.z, ps.z));
		}

		public Transform Find(string path)
		{
			var t = this;
			foreach (var part in path.Split('/'))
			{
				if (part.Length == 0) continue;
				t = t.Child(part);
				// Unity's Transform.Find gives null for a path that isn't there. Here, on an
				// object made from a file, each missing step is created as an empty child and the
				// last one is returned.
				if (t == null) return Placeholders.MissingChild(this, path);
			}
			return t;
		}
		public Transform FindChild(string path) { return Find(path); }
		internal Transform Child(string name) { return children.Find(c => c.gameObject.name == name && !c.destroyed); }
	}
}
