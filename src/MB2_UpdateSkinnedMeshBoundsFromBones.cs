/*
 * Each frame refits the attached SkinnedMeshRenderer's bounds from its bones through the mesh
 * combiner's static helper; without a renderer it logs an error and does nothing.
 */
using UnityEngine;
using DigitalOpus.MB.Core;

public class MB2_UpdateSkinnedMeshBoundsFromBones : MonoBehaviour {
	SkinnedMeshRenderer smr;
	Transform[] bones;


	void Start () {
		smr = GetComponent<SkinnedMeshRenderer>();
		if (smr == null) {
			Debug.LogError("Need to attach MB2_UpdateSkinnedMeshBoundsFromBones script to an object with a SkinnedMeshRenderer component attached.");
			return;
		} 
		bones = smr.bones;
		smr.updateWhenOffscreen = true;
		smr.updateWhenOffscreen = false;
	}
	
	// Update is called once per frame
	void Update () {
		if (smr != null) {
			MB3_MeshCombiner.UpdateSkinnedMeshApproximateBoundsFromBonesStatic(bones, smr);
		}
	}
}
