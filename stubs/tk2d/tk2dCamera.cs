// Stands in for 2D Toolkit's camera, camera anchor and system settings: holders that keep what is set on them; a pixels-per-meter camera keeps its Unity camera's size to the screen.
using System;
using UnityEngine;

[Serializable]
public class tk2dCameraSettings
{
	public enum OrthographicType { PixelsPerMeter, OrthographicSize }

	public OrthographicType orthographicType = OrthographicType.OrthographicSize;
	public float orthographicPixelsPerMeter = 1f;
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

	// Applies the settings' orthographic size to the Unity camera on this object; pixels per meter, divided by the
	// resolution override's scale, make it fit the camera's pixel height.
	public void UpdateCameraMatrix()
	{
		var cam = GetComponents<Camera>();
		if (cam.Length == 0) return;
		bool perPixel = CameraSettings.orthographicType == tk2dCameraSettings.OrthographicType.PixelsPerMeter;
		cam[0].orthographicSize = perPixel ? cam[0].pixelHeight / (2f * CameraSettings.orthographicPixelsPerMeter * _resolutionOverride.scale) : CameraSettings.orthographicSize;
	}

	void Awake() { FitToScreen(); }
	void Update() { FitToScreen(); }

	// tk2d keeps a pixels-per-meter camera fitted to the screen every frame.
	void FitToScreen()
	{
		if (CameraSettings.orthographicType == tk2dCameraSettings.OrthographicType.PixelsPerMeter) UpdateCameraMatrix();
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
