/*
 * A theme button with a tick box whose toggled state flips each time it is confirmed; the tick
 * shows only while toggled. Its Setup finds the tick and box sprites before calling the base
 * Setup. That order matters because the base Setup calls alpha and ToggleSelected, which this
 * class overrides to colour those sprites too.
 */
using UnityEngine;
using Causality.Model;

namespace Causality.View.Components
{
    public sealed class ComponentThemeToggleButton : ComponentThemeButton
	{
		private bool _toggled;
        private tk2dSprite _spriteTick;
		private tk2dBaseSprite _spriteTickBox;

		public ComponentThemeToggleButton() {}

        public bool IsToggled
        {
            get { return _toggled; }
            set
            {
                _toggled = value;
                if ( _spriteTick != null ) _spriteTick.gameObject.SetActive( _toggled );
            }
        }

        public override float alpha
        {
            get { return base.alpha; }
            set
            {
                base.alpha = value;
                _spriteTick.color = UtilsColor.SetAlpha( _spriteTick.color, alpha );
                _spriteTickBox.color = UtilsColor.SetAlpha( _spriteTick.color, alpha );
            }
        }

        /// <summary>
        /// This overload sets the starting state; the one-argument Setup always starts untoggled.
        /// </summary>
        public void Setup( Color color, bool toggled)
        {
            Setup(color);
            IsToggled = toggled;
        }

        public override void Setup( Color color )
		{
            _toggled = false;
            _spriteTick = this.transform.Find("SpriteTick").GetComponent<tk2dSprite>();
			_spriteTickBox = this.transform.Find("SpriteBox").GetComponent<tk2dBaseSprite>();
            _spriteTick.gameObject.SetActive( _toggled );
            _spriteTick.gameObject.SetActive( false );

            base.Setup( color );
		}

		public override void ToggleSelected( bool selected, bool wasFirst )
		{
			base.ToggleSelected( selected, wasFirst );
			_spriteTick.color = UtilsColor.SetAlpha( IsSelected ? Color.black : _color, _alpha );
			_spriteTickBox.color = UtilsColor.SetAlpha( IsSelected ? Color.black : _color, _alpha );
		}

		/// <summary>
		/// Confirm presses the button first and then inverts IsToggled, which shows or hides the
		/// tick.
		/// </summary>
		public override void OnSubmit()
		{
			base.OnSubmit();
			IsToggled = !IsToggled;
		}

		public new void OnHorizontalChange( int dir ) {}
	}
}
