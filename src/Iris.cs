/*
 * Writes innerSize and outerSize into the renderer's material as _Inner and _Outer every frame,
 * once Setup has put the mesh on the Overlay sorting layer at order 100 and taken its material.
 */
using UnityEngine;

[RequireComponent(typeof(MeshFilter))]
[RequireComponent(typeof(MeshRenderer))]
public sealed class Iris : MonoBehaviour
{
	public float innerSize;
	public float outerSize;
	private Material _material;

	public void Setup()
	{	
		MeshRenderer mr = GetComponent<MeshRenderer>();
		mr.sortingLayerID = SortingLayer.NameToID("Overlay");
		mr.sortingOrder = 100;
		_material = mr.material;
		ForceUpdate();
	}

	private void Update()
	{
		ForceUpdate();
	}

	public void ForceUpdate()
	{
		// Before Setup the material is null, so updates are skipped.
		if(_material != null)
		{	
			_material.SetFloat("_Outer", outerSize);
			_material.SetFloat("_Inner", innerSize);	
		}
	}
}
