using System;

namespace Causality.Model.Data
{
	/// <summary>
	/// One level of a set. file is the Resources path of the level XML, scene the scene loaded
	/// under it, tutorial an optional tutorial prefab path. setIndex and trackedId are set by
	/// DataController at run time.
	/// </summary>
	[Serializable]
	public class LevelVO
	{
		public int id;
		public int levelSetId;
		public int prevID;
		public int nextID;
		public bool isBonus;
		public string file;
		public string scene;
		public string tutorial;
		public bool overridesTheme;
		public ThemeName overridedTheme;
		public int setIndex;
		public int trackedId;
	}
}
