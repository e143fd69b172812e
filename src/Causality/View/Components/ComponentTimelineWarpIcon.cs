/*
 * Holds a slot number and exposes the colour of the sprite on the same object. Setup must run
 * before color is used.
 */
using UnityEngine;

namespace Causality.View.Components
{
	public class ComponentTimelineWarpIcon : MonoBehaviour
	{
		private tk2dSprite _sprite;

		public int slot { get; private set; }

		public Color color
		{
			get
			{
				return _sprite.color;
			}
			set
			{
				_sprite.color = value;
			}
		}

		public void Setup(int slot, Color color)
		{
			this.slot = slot;
			_sprite = GetComponent<tk2dSprite>();
			_sprite.color = color;
		}
	}
}
