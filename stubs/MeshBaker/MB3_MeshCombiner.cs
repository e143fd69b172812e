// Stands in for MeshBaker's DigitalOpus.MB.Core.MB3_MeshCombiner: the bone-based bounds update used by src/MB2_UpdateSkinnedMeshBoundsFromBones.cs.
using UnityEngine;

namespace DigitalOpus.MB.Core
{
	public class MB3_MeshCombiner
	{
		// Sets the renderer's local bounds to the box, in its local space, around every bone's position.
		public static void UpdateSkinnedMeshApproximateBoundsFromBonesStatic(Transform[] bones, SkinnedMeshRenderer smr)
		{
			Vector3 min = Vector3.zero, max = Vector3.zero;
			for (int i = 0; i < bones.Length; i++)
			{
				var p = smr.transform.InverseTransformPoint(bones[i].position);
				min = i == 0 ? p : new Vector3(Mathf.Min(min.x, p.x), Mathf.Min(min.y, p.y), Mathf.Min(min.z, p.z));
				max = i == 0 ? p : new Vector3(Mathf.Max(max.x, p.x), Mathf.Max(max.y, p.y), Mathf.Max(max.z, p.z));
			}
			smr.localBounds = new Bounds((min + max) * 0.5f, max - min);
		}
	}
}
