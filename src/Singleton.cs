/*
 * Provides one shared instance of T per type. The instance getter, under a lock, first searches
 * the scene for an existing T and otherwise creates a GameObject carrying T, which survives scene
 * loads only in play mode. Awake registers the first component it sees and destroys later
 * duplicates.
 */
using UnityEngine;
using System;

public class Singleton<T> : MonoBehaviour where T : MonoBehaviour
{
	private static T _instance;

	private static readonly object _instanceLock = new object();
	/// <summary>
	/// Once set, the getter no longer searches or creates, so calls during shutdown return the
	/// stored value, which may be null.
	/// </summary>
	private static bool _quitting = false;

	public static T instance
	{
		get
		{
			lock (_instanceLock)
			{
				if (_instance == null && !_quitting)
				{
                    _instance = FindObjectOfType<T>();

                    if (_instance == null)
                    {
                        GameObject go = new GameObject(typeof(T).ToString());
                        _instance = go.AddComponent<T>();
						if (Application.isPlaying)
                        	DontDestroyOnLoad(_instance.gameObject);
                    }
				}

				return _instance;
			}
		}
	}

	protected virtual void Awake()
	{
		if (_instance == null)
		{
			_instance = gameObject.GetComponent<T>();
		}
		else if (_instance.GetInstanceID() != GetInstanceID())
		{
			Destroy(gameObject);
			// Runs after Destroy is scheduled, so the duplicate is still removed even though Awake
			// throws.
			throw new Exception(string.Format("Instance of {0} already exists, removing {1}", GetType().FullName, this.ToString()));
		}
	}

	protected virtual void OnApplicationQuit()
	{
		_quitting = true;
	}

}
