// Stands in for 2D Toolkit's camera, camera anchor and system settings: holders that keep what is set on them.
using System;
using UnityEngine;

[Serializable]
public class tk2dCameraSettings
{
	public float orthographicSize = 10f;
}

[Serializable]
public class tk2dCameraResolutionOverride
{
	public float scale = 1f;
}

public class tk2dCamera : MonoBehaviour
{
	public tk2dCameraSettings CameraSettings = new tk2dCameraSettings();
	[SerializeField] tk2dCameraResolutionOverride _resolutionOverride = new tk2dCameraResolutionOverride();

	public tk2dCameraResolutionOverride CurrentResolutionOverride { get { return _resolutionOverride; } }

	// Applies the settings' orthographic size to the Unity camera on this object.
	public void UpdateCameraMatrix()
	{
		var cam = GetComponents<Camera>();
		if (cam.Length > 0) cam[0].orthographicSize = CameraSettings.orthographicSize;
	}
}

public class tk2dCameraAnchor : MonoBehaviour
{
	public Camera AnchorCamera;
}

public static class tk2dSystem
{
	public static string CurrentPlatform { get; set; } = "1x";
}
