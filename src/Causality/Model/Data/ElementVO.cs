using System;
using UnityEngine;

namespace Causality.Model.Data
{
	/// <summary>
	/// One kind of level element. The element and state classes are kept as type names, since
	/// System.Type does not serialize.
	/// </summary>
	public class ElementVO : ScriptableObject
	{
		public int id;
		public new string name;
		public string prefab;
		public string sprite;
		public string typeName;
		public string stateTypeName;
		public PropertyVO[] properties;
		public Color32 tileColor;
		public bool UseThemeColor;
		public bool HasEditableProperties;
		public bool HasIncomingConnections;
		public bool HasOutgoingConnections;
		public bool HasStatesLocked;

		public Type type { get { return Type.GetType(typeName); } }
		public Type stateType { get { return Type.GetType(stateTypeName); } }
		public bool HasProperties { get { return properties != null && properties.Length > 0; } }
	}
}
