/*
 * Scales the transform uniformly by the ratio of the main camera dimensions to a reference screen
 * size, clamped between minScale and maxScale, in Start and on every resolution change.
 */
using UnityEngine;

using Causality.Model;

public class tk2dScreenScaler : MonoBehaviour
{
	public float minScale = 1.0f;
	public float maxScale = 2.0f;
	public bool scaleByY = true;
	public Vector2 minScreenSize = new Vector2(1024, 768);
	
	protected void Start()
	{
		Resize();

		Singleton<DisplayController>.instance.EventResolutionChanged += HandleResolutionChanged;
	}
	
	protected void OnDestroy()
	{
		Singleton<DisplayController>.instance.EventResolutionChanged -= HandleResolutionChanged;
	}
	
	private void Resize()
	{
		var dims = Singleton<DisplayController>.instance.mainCameraDimensions;
		// Example with scaleByY: a height of 1536 against 768 gives 2; a height of 600 gives 0.78,
		// clamped up to 1.
		var scale = Mathf.Clamp(scaleByY ? dims.y / minScreenSize.y : dims.x / minScreenSize.x, minScale, maxScale);
		
		transform.localScale = new Vector3(scale, scale, scale);
	}
	
	private void HandleResolutionChanged(DisplayController sender)
	{
		Resize();
	}
	
}
