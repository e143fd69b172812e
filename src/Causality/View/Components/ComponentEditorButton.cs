/*
 * Toolbar button that shows one element's sprite and signals selection by opacity: full when
 * selected, half otherwise. Setup may run before Unity's Awake, so it calls Awake itself.
 */
using UnityEngine;
using Causality.Model;
using Causality.Model.Data;
using Causality.Game.Elements;

namespace Causality.View.Components
{
	public sealed class ComponentEditorButton : MonoBehaviour
	{
		private tk2dSprite _sprite;
		public ElementVO element { get; private set; }
		public bool selected { get; private set; }
		public tk2dButton button { get; private set; }

		void Awake ()
		{
			// The guard makes a second Awake, whether from Setup or from Unity, do nothing.
			if (_sprite != null) { return; }
			_sprite = GetComponent<tk2dSprite> ();
			button = GetComponent<tk2dButton> ();
			button.viewCamera = Camera.main;
			ToggleSelected (false);
		}

		public void Setup (ElementVO vo)
		{
			if (_sprite == null)
			{
				Awake ();
			}

			element = vo;
			_sprite.SetSprite(element.sprite);
		}
	
		public void ToggleSelected (bool selected)
		{
			this.selected = selected;
			_sprite.color = UtilsColor.SetAlpha (_sprite.color, selected ? 1 : 0.5f);
		}
	}
}
