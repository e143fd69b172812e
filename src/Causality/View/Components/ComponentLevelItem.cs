/*
 * Shows one named row in a level list with striped backgrounds, black for even indexes and dark
 * grey for odd ones, and a lighter grey while selected. Setup must run before ToggleSelected,
 * since it stores the index and finds the background sprite.
 */
using UnityEngine;

namespace Causality.View.Components
{
	public sealed class ComponentLevelItem : MonoBehaviour
	{
		public string levelName { get; private set; }
		public tk2dButton button { get; private set; }
		public bool selected { get; private set; }

		private int _index;
		private tk2dSlicedSprite _spriteBg;
		private tk2dTextMesh _textName;

		public void Setup( string levelName, int index )
		{
			_index = index;

			_spriteBg = this.transform.FindChild( "SpriteBg" ).GetComponent<tk2dSlicedSprite>();
			_textName = this.transform.FindChild( "TextLevelName" ).GetComponent<tk2dTextMesh>();
			selected = false;

			button = _spriteBg.GetComponent<tk2dButton>();

			this.levelName = levelName;
			_textName.text = levelName;
			_textName.Commit();

			_spriteBg.color = _index % 2 == 0 ? new Color32( 0, 0, 0, 255 ) : new Color32( 20, 20, 20, 255 );
		}

		public void ToggleSelected( bool selected )
		{
			this.selected = selected;
			// Deselecting restores the stripe colour; for example, index 3 goes back to grey 20.
			_spriteBg.color = selected ? new Color32( 80, 80, 80, 255 ) : _index % 2 == 0 ? new Color32( 0, 0, 0, 255 ) : new Color32( 20, 20, 20, 255 );
		}
	}
}
