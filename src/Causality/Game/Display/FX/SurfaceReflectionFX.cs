using UnityEngine;

namespace Causality.Game.Display.FX
{
	/// <summary>
	/// A floor that mirrors what a camera sees: a second camera is kept at the source camera's
	/// mirror image below this surface (its up axis is the normal); with clearToTint it clears to
	/// the tint colour, so the reflection fades into it.
	/// </summary>
	public class SurfaceReflectionFX : MonoBehaviour
	{
		private Camera _source;
		private Camera _reflection;

		public void Setup(Camera source, Color32 tint, bool clearToTint)
		{
			_source = source;
			if (_reflection == null)
			{
				_reflection = new GameObject("CameraReflection").AddComponent<Camera>();
				_reflection.transform.SetParent(transform, false);
				// Rendered on demand for the reflection, never as a screen camera.
				_reflection.enabled = false;
			}

			_reflection.backgroundColor = tint;
			_reflection.clearFlags = clearToTint ? CameraClearFlags.SolidColor : CameraClearFlags.Depth;
			GetComponent<Renderer>().material.SetColor(ShaderPropertyDefs.k_TintColor, tint);
		}

		public void ForceUpdate()
		{
			Vector3 n = transform.up;
			Transform s = _source.transform;

			_reflection.transform.position = s.position - 2f * Vector3.Dot(s.position - transform.position, n) * n;
			_reflection.transform.rotation = Quaternion.LookRotation(Mirror(s.forward, n), Mirror(s.up, n));
			_reflection.orthographic = _source.orthographic;
			_reflection.orthographicSize = _source.orthographicSize;
			_reflection.fieldOfView = _source.fieldOfView;
		}

		private static Vector3 Mirror(Vector3 v, Vector3 n)
		{
			return v - 2f * Vector3.Dot(v, n) * n;
		}
	}
}
