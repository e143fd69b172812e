using UnityEngine;
using System;
using DigitalOpus.MB.Core;

public class MB3_BatchPrefabBaker : MonoBehaviour {
	
	[Serializable]
	public class MB3_PrefabBakerRow{
		public GameObject sourcePrefab;
		public GameObject resultPrefab;
	}

	public MB3_PrefabBakerRow[]   prefabRows;
#if UNITY_EDITOR
	[SerializeField] bool _EditorFoldout;
#endif
}
