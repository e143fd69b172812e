/*
 * Lets a tk2d button take part in keyboard or pad selection. Awake binds it to the main camera and
 * finds its optional label, selecting it only records a flag, and confirm presses it as a click
 * would.
 */
using UnityEngine;

namespace Causality.View.Components
{
	public sealed class ComponentButton : tk2dButton, ISelectable
	{
		public tk2dTextMesh textLabel { get; private set; }
		public tk2dSlicedSprite spriteOutline { get; private set; }

        public bool IsSelected { get; private set; }
        public bool IsSelectable { get { return true; } }

		public Vector2 extents { get { return spriteOutline.boxCollider.bounds.extents; } }

		public ComponentButton() {}

		void Awake()
		{
			viewCamera = Camera.main;

            try
            {
                textLabel = this.transform.FindChild("TextLabel").GetComponent<tk2dTextMesh>();
            } catch {
                textLabel = null;
            }

            spriteOutline = this.GetComponent<tk2dSlicedSprite>();
		}

		public void ToggleSelected( bool selected, bool wasFirst )
		{
            IsSelected = selected;
		}

		public void OnHorizontalChange( int dir ) {}

		public void OnSubmit()
		{
			Press();
		}

        Transform ISelectable.transform { get { return base.transform; } }
	}
}
