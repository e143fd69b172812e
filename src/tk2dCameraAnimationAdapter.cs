/*
 * Holds the tk2dCamera's orthographic size in a public field, which Awake seeds from the camera.
 * In edit mode as well, each Update writes a changed value into the camera settings and rebuilds
 * its matrix.
 */
using UnityEngine;

[ExecuteInEditMode]
[RequireComponent(typeof(tk2dCamera))]
public class tk2dCameraAnimationAdapter : MonoBehaviour 
{
	private tk2dCamera _camera;
	
	public float orthographicSize = 10;
	
	protected void Awake()
	{
		_camera = GetComponent<tk2dCamera>();
		orthographicSize = _camera.CameraSettings.orthographicSize;
	}
	
	protected void Update()
	{
		if(_camera.CameraSettings.orthographicSize != orthographicSize)
		{
			_camera.CameraSettings.orthographicSize = orthographicSize;
			_camera.UpdateCameraMatrix();
		}
	}
}
