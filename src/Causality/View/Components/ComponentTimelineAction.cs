/*
 * Colors a timeline action icon and its background mask and sets their draw order. Setup must run
 * first, since it fetches both sprites: the icon from this object and the mask from a child named
 * "Sprite".
 */
using UnityEngine;

using DG.Tweening;
using Causality.Model;
using sd = System.Diagnostics;
using Debug = UnityEngine.Debug;

namespace Causality.View.Components {
	public sealed class ComponentTimelineAction : MonoBehaviour {
		#region Variables (Private)
		tk2dSprite _spriteIcon;
		tk2dSprite _spriteMask;
		#endregion

		#region API
			
		public void SetColor( Color main, Color bg ) {
			_spriteIcon.color = main.SetAlpha(1f);
			_spriteMask.color = bg.SetAlpha(1f);
		}

		public void Setup() {
			_spriteIcon = GetComponent<tk2dSprite>();
			_spriteMask = transform.FindChild("Sprite").GetComponent<tk2dSprite>();

		}

		public void SetIndex( int i ){
			// Each index takes two sorting slots with the mask below the icon; e.g. index 0 gives
			// 2 and 3, index 1 gives 4 and 5.
			int order = 2 + ( i * 2 );
			_spriteIcon.SortingOrder = order + 1;
			_spriteMask.SortingOrder = order;
		}
		#endregion
	}
}
