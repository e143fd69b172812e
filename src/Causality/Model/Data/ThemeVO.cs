/*
 * Colours, background scene and music of one theme; name hides UnityEngine.Object.name with a
 * ThemeName.
 */
using UnityEngine;

namespace Causality.Model.Data
{
	public class ThemeVO : ScriptableObject
	{
		public new ThemeName name;
		public string backgroundScene;
		public string music;
		public Color colorBG;
		public Color colorGUI;
		public Color colorLevelSelect;
		public Color32 colorElements;
	}
}
