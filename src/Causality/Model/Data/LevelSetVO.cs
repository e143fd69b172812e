using UnityEngine;

namespace Causality.Model.Data
{
	/// <summary>
	/// A set of levels with its theme and the Resources path of its level select prefab.
	/// </summary>
	public class LevelSetVO : ScriptableObject
	{
		public int id;
		public ThemeName theme;
		public string prefab;
		public LevelVO[] levels;
		public LevelVO[] bonusLevels;
	}
}
