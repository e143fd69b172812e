/*
 * Holds a death-zone marker's timeline slot and colors its sprite and mask child. Setup stores the
 * slot and fetches both sprites, so it must precede SetColor.
 */
using UnityEngine;

using DG.Tweening;
using Causality.Model;
using sd = System.Diagnostics;
using Debug = UnityEngine.Debug;

namespace Causality.View.Components {
	public sealed class ComponentTimelineDeathZone : MonoBehaviour {
		#region Variables (Private)
		tk2dSprite _sprite;
		tk2dSprite _spriteMask;

		#endregion

		#region API
		public int slot { get; private set; }
		public void SetColor( Color main, Color bg ) { 
			// Colors are used as given, alpha included, unlike the action icon, which forces full
			// alpha.
			_sprite.color = main; 
			_spriteMask.color = bg;
		}

		public void Setup( int slot ){ 
			this.slot = slot; 
			_sprite = transform.GetComponent<tk2dSprite>();
			_spriteMask = transform.Find("SpriteMask").GetComponent<tk2dSprite>();
		}
		#endregion
	}
}
