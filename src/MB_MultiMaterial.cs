/*
 * Pairs one combined material with a list of source materials.
 */
using UnityEngine;
using System.Collections.Generic;

[System.Serializable]
public class MB_MultiMaterial  {
	public Material combinedMaterial;
	public List<Material> sourceMaterials = new List<Material>();
}
