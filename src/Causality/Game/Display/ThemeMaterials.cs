using UnityEngine;
using Causality.Game.Display.FX;
using Causality.Model.Data;

namespace Causality.Game.Display
{
	/// <summary>
	/// The shared materials that change with the theme (Resources "Data/ThemeMaterials").
	/// </summary>
	public sealed class ThemeMaterials : ScriptableObject
	{
		public MaterialReference[] materials;

		/// <summary>
		/// Writes the theme's properties onto each material that has an entry for it.
		/// </summary>
		public void UpdateMaterials(ThemeVO theme)
		{
			for (int i = 0, l = materials.Length; i < l; i++)
			{
				MaterialReference reference = materials[i];
				ThemePropertiesReference properties = reference.GetPropertiesForTheme(theme);
				if (properties != null)
				{
					properties.SetMaterialProperties(reference.material);
					reference.currentTheme = theme.name;
				}
			}
		}

		/// <summary>
		/// Gives every theme colour controller in the loaded scenes the theme's element colour.
		/// </summary>
		public void UpdateMaterialControllers(ThemeVO theme)
		{
			MaterialThemeColorController[] controllers = FindObjectsOfType<MaterialThemeColorController>();
			for (int i = 0, l = controllers.Length; i < l; i++)
			{
				controllers[i].SetThemeColor(theme.colorElements);
			}
		}
	}
}
