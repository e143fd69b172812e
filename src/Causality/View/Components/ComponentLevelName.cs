/*
 * Builds a level-name label from a text mesh and two divider sprites found under this object,
 * tints all three with the theme's level-select colour, and lets callers fade them together
 * through alpha. Setup must run before alpha is used, because the property reads and writes the
 * components Setup finds; Setup leaves the label hidden at alpha zero.
 */
using Causality.Model.Data;
using UnityEngine;

namespace Causality.View.Components
{
	public sealed class ComponentLevelName : MonoBehaviour
	{
		private tk2dTextMesh _textLevelName;

		private tk2dSlicedSprite _spriteDivider1;

		private tk2dSlicedSprite _spriteDivider2;

		private float _alpha;

		public float alpha
		{
			get
			{
				return _alpha;
			}
			set
			{
				_alpha = value;
				// The text and both dividers get the text's colour with the new alpha; Commit applies
				// it to the mesh.
				_textLevelName.color = _spriteDivider1.color = _spriteDivider2.color = UtilsColor.SetAlpha(_textLevelName.color, _alpha);
				_textLevelName.Commit();
			}
		}

		public void Setup(LevelVO level, ThemeVO theme)
		{
			_textLevelName = base.transform.Find("TextLevelName").GetComponent<tk2dTextMesh>();
			_spriteDivider1 = base.transform.Find("SpriteDivider1").GetComponent<tk2dSlicedSprite>();
			_spriteDivider2 = base.transform.Find("SpriteDivider2").GetComponent<tk2dSlicedSprite>();
			_textLevelName.color = _spriteDivider1.color = _spriteDivider2.color = UtilsColor.SetAlpha(theme.colorLevelSelect, 1f);
			// The format places the localised "Level" string first, then a space, then the tracked
			// id.
			_textLevelName.text = string.Format("{1} {0}", level.trackedId, Singleton<LocalisationController>.instance.GetString("Level"));
			_textLevelName.Commit();
			alpha = 0f;
		}
	}
}
