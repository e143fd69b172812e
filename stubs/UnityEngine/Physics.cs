// Stands in for Unity's 3D physics queries: Collider/BoxCollider with real ray-box tests, RaycastHit, Physics.Raycast over the active colliders.
namespace UnityEngine
{
	public struct RaycastHit
	{
		public Collider collider;
		public Vector3 point;
		public float distance;
		public Transform transform { get { return collider == null ? null : collider.transform; } }
	}

	// A bare Collider (a placeholder) has no shape and is never hit.
	public class Collider : Component
	{
		public bool enabled = true;
		public virtual Bounds bounds { get { return new Bounds(transform.position, Vector3.zero); } }
		public bool Raycast(Ray ray, out RaycastHit hit, float maxDistance)
		{
			hit = new RaycastHit();
			float t;
			if (!enabled || !Intersect(ray, out t) || t > maxDistance) return false;
			hit = new RaycastHit { collider = this, point = ray.GetPoint(t), distance = t };
			return true;
		}
		internal virtual bool Intersect(Ray ray, out float distance) { distance = 0; return false; }
	}

	public class BoxCollider : Collider
	{
		public Vector3 center = Vector3.zero;
		public Vector3 size = Vector3.one;

		public override Bounds bounds
		{
			get
			{
				var m = transform.localToWorldMatrix;
				Vector3 e = size * 0.5f, min = new Vector3(float.MaxValue, float.MaxValue, float.MaxValue), max = -min;
				for (int i = 0; i < 8; i++)
				{
					var p = m.MultiplyPoint3x4(center + new Vector3((i & 1) == 0 ? -e.x : e.x, (i & 2) == 0 ? -e.y : e.y, (i & 4) == 0 ? -e.z : e.z));
					min = new Vector3(Mathf.Min(min.x, p.x), Mathf.Min(min.y, p.y), Mathf.Min(min.z, p.z));
					max = new Vector3(Mathf.Max(max.x, p.x), Mathf.Max(max.y, p.y), Mathf.Max(max.z, p.z));
				}
				return new Bounds((min + max) * 0.5f, max - min);
			}
		}

		// Slab test in the box's local space; the ray parameter stays the world distance.
		internal override bool Intersect(Ray ray, out float distance)
		{
			var w2l = transform.localToWorldMatrix.inverse;
			Vector3 o = w2l.MultiplyPoint3x4(ray.origin) - center, d = w2l.MultiplyVector(ray.direction);
			// Since tmin starts at 0, a ray that starts inside the box hits it at distance 0,
			// whereas Unity's raycasts do not detect colliders that contain the ray's origin.
			float tmin = 0f, tmax = float.MaxValue;
			distance = 0;
			for (int a = 0; a < 3; a++)
			{
				float oa = a == 0 ? o.x : a == 1 ? o.y : o.z, da = a == 0 ? d.x : a == 1 ? d.y : d.z, ea = (a == 0 ? size.x : a == 1 ? size.y : size.z) * 0.5f;
				ea = Mathf.Abs(ea);
				if (Mathf.Abs(da) < 1e-9f) { if (oa < -ea || oa > ea) return false; continue; }
				float t1 = (-ea - oa) / da, t2 = (ea - oa) / da;
				tmin = Mathf.Max(tmin, Mathf.Min(t1, t2));
				tmax = Mathf.Min(tmax, Mathf.Max(t1, t2));
				if (tmin > tmax) return false;
			}
			distance = tmin;
			return true;
		}
	}

	public static class Physics
	{
		// Nearest hit among enabled colliders on active objects, skipping the Ignore Raycast layer.
		public static bool Raycast(Ray ray, out RaycastHit hit)
		{
			hit = new RaycastHit();
			bool any = false;
			foreach (var c in Object.FindObjectsOfType<Collider>())
			{
				RaycastHit h;
				if (c.gameObject.layer != 2 && c.Raycast(ray, out h, float.MaxValue) && (!any || h.distance < hit.distance)) { hit = h; any = true; }
			}
			return any;
		}
		public static bool Raycast(Ray ray) { RaycastHit h; return Raycast(ray, out h); }
	}
}
