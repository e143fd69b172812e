/*
 * Serializable data, filled in the inspector, that holds per-theme shader values for a material.
 * MaterialReference picks the entry whose themeName matches a theme. That entry's
 * SetMaterialProperties writes each value onto a material through the setter chosen by its type.
 */
using System;
using UnityEngine;

using Causality.Model.Data;

namespace Causality.Game.Display
{
	[Serializable]
	public class MaterialReference
	{
		public Material material;
		public ThemeName currentTheme;
		public ThemePropertiesReference[] themeProperties;

		/// <summary>
		/// Returns the first entry that matches theme.name, or null when none does.
		/// </summary>
		public ThemePropertiesReference GetPropertiesForTheme(ThemeVO theme)
		{
			int count = this.themeProperties.Length;
			for (int i = 0; i < count; i++)
			{
				ThemePropertiesReference props = this.themeProperties[i];
				if (props.themeName == theme.name)
				{
					return props;
				}
			}

			return null;
		}
	}

	[Serializable]
	public class ThemePropertiesReference
	{
		public ThemeName themeName;
		public ShaderPropertyReference[] properties;

		/// <summary>
		/// Values are applied in array order, so a later entry with the same property name wins.
		/// </summary>
		public void SetMaterialProperties(Material material)
		{
			int count = this.properties.Length;
			for (int i = 0; i < count; i++)
			{
				ShaderPropertyReference def = this.properties[i];

				switch (def.type) {
				case ShaderPropertyReference.ShaderProperty.Color:
					material.SetColor(def.propertyName, def.colorValue);
					break;

				case ShaderPropertyReference.ShaderProperty.Float:
					material.SetFloat(def.propertyName, def.floatValue);
					break;

				case ShaderPropertyReference.ShaderProperty.Texture:
					material.SetTexture(def.propertyName, def.textureValue);
					break;

				case ShaderPropertyReference.ShaderProperty.Vector:
					material.SetVector(def.propertyName, def.vectorValue);
					break;
				}
			}
		}
	}

	[Serializable]
	public class ShaderPropertyReference
	{
		public enum ShaderProperty 
		{
			Texture, Float, Color, Vector
		}

		/// <summary>
		/// Only the value field that matches type is used; the others are ignored.
		/// </summary>
		public ShaderProperty type;
		public string propertyName;
		public Texture2D textureValue;
		public float floatValue;
		public Color colorValue;
		public Vector4 vectorValue;
	}
}
