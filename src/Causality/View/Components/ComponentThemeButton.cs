/*
 * A tk2d button drawn in one theme colour that works with both clicks and keyboard or pad
 * selection. Setup stores the colour, binds the main camera, hooks the press event and finds the
 * optional label and icon children, and it must run before alpha or selection are used. When
 * selected the button shows a filled outline with a black label and icon. When not selected the
 * outline is hidden and the label and icon take the theme colour. Every press plays a sound and
 * flashes the highlight.
 */
using System.Collections;
using UnityEngine;
using Causality.Model;

namespace Causality.View.Components
{
	public class ComponentThemeButton : tk2dButton, ISelectable, IThemeUIComponent
	{
        public string audioOverride;
        public string audioGroupOverride;
        protected float _alpha;
        protected Color _color;
        /// <summary>
        /// Multiplier applied on top of alpha: 1 when enabled and 0.2 when disabled.
        /// </summary>
        protected float _enabledAlpha = 1f;

		public tk2dTextMesh textLabel { get; private set; }
		public tk2dSlicedSprite spriteOutline { get; private set; }
        public tk2dSprite spriteIcon { get; private set; }

        public bool IsSelected { get; protected set; }
        public bool IsSelectable { get { return true; } }

        public Vector2 extents { get { return spriteOutline.boxCollider.bounds.extents; } }

		public ComponentThemeButton() {}

		public virtual void Setup( Color color )
		{
            _color = color;
            viewCamera = Camera.main;
            pressedWaitTime = 0f;
            targetScale = 1f;
            ButtonPressedEvent += HandlePressed;

            // A missing child makes the component lookup throw, which leaves the reference null;
            // the alpha and highlight code check for null.
            try
            {
                textLabel = this.transform.FindChild("TextLabel").GetComponent<tk2dTextMesh>();
            } catch {
                textLabel = null;
            }

            try
            {
                spriteIcon = this.transform.Find("SpriteIcon").GetComponent<tk2dSprite>();
            } catch {
                spriteIcon = null;
            }

            spriteOutline = this.GetComponent<tk2dSlicedSprite>();
            alpha = 1f;
            ToggleSelected( false, false );
		}

		protected void OnDestroy()
		{
			ButtonPressedEvent -= HandlePressed;
		}

		public virtual void ToggleSelected( bool selected, bool wasFirst )
		{
			IsSelected = selected;
            // The wasFirst flag suppresses the select sound for the first highlight a view applies
            // when it gains focus.
            if (IsSelected && !wasFirst) Singleton<AudioController>.instance.Play( "select", "UI", 0f, 1f );
            ToggleHighlight( IsSelected );
		}

        public virtual float alpha
        {
            get { return _alpha; }
            set
            {
                _alpha = value;
                if ( textLabel != null )
                {
                    textLabel.color = UtilsColor.SetAlpha( textLabel.color, _alpha * _enabledAlpha );
                    textLabel.Commit();
                }
                if ( spriteIcon != null ) spriteIcon.color = UtilsColor.SetAlpha( spriteIcon.color, _alpha * _enabledAlpha );
                // The outline shows only while selected; otherwise it stays fully transparent
                // whatever alpha is.
                if ( spriteOutline != null ) spriteOutline.color = UtilsColor.SetAlpha( _color, IsSelected ? _alpha * _enabledAlpha : 0f );
            }
        }

        new public bool enabled
        {
			get { return base.enabled; }
            set
            {
                base.enabled = value;
                // Reapplying alpha recolours every part with the new multiplier; for example,
                // alpha 1 while disabled gives 0.2 opacity.
                _enabledAlpha = value ? 1f : 0.2f;
                alpha = _alpha;
            }
        }

        private void ToggleHighlight( bool enabled )
        {
            spriteOutline.color = UtilsColor.SetAlpha( _color, enabled ? _alpha * _enabledAlpha : 0f );
            if ( textLabel != null )
            {
                textLabel.color = UtilsColor.SetAlpha( enabled ? Color.black : _color, _alpha * _enabledAlpha );
                textLabel.Commit();
            }
            if ( spriteIcon != null ) spriteIcon.color = UtilsColor.SetAlpha( enabled ? Color.black : _color, _alpha * _enabledAlpha );
        }

        private void HandlePressed( tk2dButton source )
        {
            StartCoroutine( RoutineFlash() );
        }

        private IEnumerator RoutineFlash()
        {
            if (!string.IsNullOrEmpty(audioOverride)) Singleton<AudioController>.instance.Play( audioOverride, audioGroupOverride, 0f, 1f );
            else Singleton<AudioController>.instance.Play( "press", "UI", 0f, 1f );
            const float waitTimePerFlash = 0.08f;

            int i = 0;
            // The highlight starts on and toggles c times at 0.08 s intervals. A selected button
            // therefore flashes four times and ends highlighted, and an unselected one flashes
            // three times and ends unhighlighted, matching its state.
            int c = IsSelected ? 4 : 3;
            bool highlight = true;
            ToggleHighlight(highlight);

            while (i < c)
            {
                yield return new WaitForSeconds( waitTimePerFlash );
                highlight = !highlight;
                ToggleHighlight(highlight);
                i++;
            }
        }

		public void OnHorizontalChange( int dir ) {}

		// Confirm from keys or pad presses the button as a click does.
		public virtual void OnSubmit()
		{
			Press();
		}

        Transform ISelectable.transform { get { return base.transform; } }
        GameObject IThemeUIComponent.gameObject { get { return base.gameObject; } }
        Transform IThemeUIComponent.transform { get { return base.transform; } }
    }
}
