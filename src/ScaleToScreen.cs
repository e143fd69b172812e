/*
 * Stretches the sliced sprite, and the box collider when one is present, to the main camera
 * dimensions plus 10 units on each axis, once in Start and again whenever DisplayController raises
 * a resolution change; OnDestroy removes that handler.
 */
using UnityEngine;

using Causality.Model;

[ExecuteInEditMode]
[RequireComponent(typeof(tk2dSlicedSprite))]
public class ScaleToScreen : MonoBehaviour
{
	private tk2dSlicedSprite _sprite;
	private BoxCollider _boxCollider;


	
	// Use this for initialization
	protected void Start()
	{
		Singleton<DisplayController>.instance.EventResolutionChanged += HandleResolutionChanged;

		_sprite = GetComponent<tk2dSlicedSprite>();
		_boxCollider = GetComponent<BoxCollider>();

		Resize();
	}
	
	protected void OnDestroy()
	{
		Singleton<DisplayController>.instance.EventResolutionChanged -= HandleResolutionChanged;
	}
	
	private void Resize()
	{
		var dims = Singleton<DisplayController>.instance.mainCameraDimensions;

		// Example: camera dimensions 1024×768 give a sprite of 1034×778.
		_sprite.dimensions = new Vector2(dims.x + 10, dims.y + 10);

		// GetComponent returns null when no BoxCollider is attached, so the collider is optional.
		if (_boxCollider != null)
		{
			_boxCollider.size = new Vector3(dims.x + 10, dims.y + 10, 0);
		}
	}

	private void HandleResolutionChanged(DisplayController sender)
	{
		Resize();
	}
}
