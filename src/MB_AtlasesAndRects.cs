/*
 * Holds baked atlas textures, their property names and each material's rectangle.
 */
using UnityEngine;
using System.Collections.Generic;

[System.Serializable]
public class MB_AtlasesAndRects  {
	public Texture2D[] 	atlases;
	public Dictionary<Material, Rect> mat2rect_map;
	public string[] 	texPropertyNames;
}
