using UnityEngine;

public static class UtilsGeneric
{
	/// <summary>
	/// Instantiates the prefab at a Resources path under parent (SetParent's worldPositionStays).
	/// </summary>
	public static Transform InstantiateFromResource(string path, Transform parent = null, bool worldPositionStays = false)
	{
		return InstantiateFromResource<Transform>(path, parent, worldPositionStays);
	}

	public static T InstantiateFromResource<T>(string path, Transform parent = null, bool worldPositionStays = false) where T : Component
	{
		T prefab = Resources.Load<T>(path);

		if (prefab == null)
		{
			throw new UnityException("Resource not found: " + path);
		}

		T instance = Object.Instantiate(prefab);
		instance.transform.SetParent(parent, worldPositionStays);
		return instance;
	}

	public static void SetLayer(Transform transform, string layerName)
	{
		int layer = LayerMask.NameToLayer(layerName);
		transform.gameObject.layer = layer;

		foreach (Transform child in transform)
		{
			SetLayer(child, layerName);
		}
	}

	/// <summary>
	/// Rounds x and y to whole units (pixels in the UI); z is kept.
	/// </summary>
	public static Vector3 SnapToPixel(Vector3 position)
	{
		return new Vector3(Mathf.Round(position.x), Mathf.Round(position.y), position.z);
	}
}
