using System;

namespace Causality.Model.Data
{
	/// <summary>
	/// An editable state property: name is both the state's property and the level XML tag.
	/// </summary>
	[Serializable]
	public class PropertyVO
	{
		public string name;
		public string typeName;
		public string defaultValue;
		public string displayName;

		public Type type { get { return Type.GetType(typeName); } }
	}
}
