// Stands in for UnityEngine.Camera: projection settings and real world <-> screen mapping for orthographic and perspective cameras. Draws nothing.
namespace UnityEngine
{
	public enum CameraClearFlags { Skybox = 1, SolidColor = 2, Depth = 3, Nothing = 4 }

	public class Camera : Behaviour
	{
		public bool orthographic;
		public float orthographicSize = 5f;
		public float fieldOfView = 60f;
		public float nearClipPlane = 0.3f;
		public float farClipPlane = 1000f;
		public Color backgroundColor = new Color(0.19f, 0.3f, 0.47f, 0f);
		public CameraClearFlags clearFlags = CameraClearFlags.Skybox;
		public float depth;
		public RenderTexture targetTexture { get; set; }

		// The enabled camera tagged MainCamera, else the first enabled one.
		public static Camera main
		{
			get
			{
				Camera first = null;
				foreach (var c in FindObjectsOfType<Camera>())
				{
					if (!c.enabled) continue;
					if (c.gameObject.tag == "MainCamera") return c;
					if (first == null) first = c;
				}
				return first;
			}
		}

		public int pixelWidth { get { return targetTexture != null ? targetTexture.width : Screen.width; } }
		public int pixelHeight { get { return targetTexture != null ? targetTexture.height : Screen.height; } }
		float aspect { get { return pixelHeight > 0 ? (float)pixelWidth / pixelHeight : 1f; } }
		// Half the view's height at the given distance in front of the camera.
		float HalfHeight(float distance) { return orthographic ? orthographicSize : distance * Mathf.Tan(fieldOfView * Mathf.Deg2Rad / 2); }

		public Matrix4x4 cameraToWorldMatrix
		{
			// The camera looks down its -z.
			get { return Matrix4x4.TRS(transform.position, transform.rotation, new Vector3(1, 1, -1)); }
		}
		public Matrix4x4 worldToCameraMatrix { get { return cameraToWorldMatrix.inverse; } }
		public Matrix4x4 projectionMatrix
		{
			get
			{
				float h = orthographicSize, w = h * aspect;
				return orthographic ? Matrix4x4.Ortho(-w, w, -h, h, nearClipPlane, farClipPlane) : Matrix4x4.Perspective(fieldOfView, aspect, nearClipPlane, farClipPlane);
			}
		}

		public Vector3 WorldToScreenPoint(Vector3 position)
		{
			Vector3 v = worldToCameraMatrix.MultiplyPoint3x4(position);
			float d = -v.z, h = HalfHeight(d), w = h * aspect;
			return new Vector3((v.x / w + 1) / 2 * pixelWidth, (v.y / h + 1) / 2 * pixelHeight, d);
		}

		// z is the distance in front of the camera.
		public Vector3 ScreenToWorldPoint(Vector3 position)
		{
			float d = position.z, h = HalfHeight(d), w = h * aspect;
			var v = new Vector3((position.x / pixelWidth * 2 - 1) * w, (position.y / pixelHeight * 2 - 1) * h, -d);
			return cameraToWorldMatrix.MultiplyPoint3x4(v);
		}

		public Ray ScreenPointToRay(Vector3 position)
		{
			var from = ScreenToWorldPoint(new Vector3(position.x, position.y, nearClipPlane));
			var to = ScreenToWorldPoint(new Vector3(position.x, position.y, nearClipPlane + 1f));
			return new Ray(from, to - from);
		}
	}
}
