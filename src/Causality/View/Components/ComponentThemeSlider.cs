/*
 * A themed horizontal slider whose amount runs from 0 to 1. It can be dragged with the mouse or a
 * touch, or stepped with Left and Right while selected. Setting amount clamps the value, resizes
 * the bar, moves the drag handle and raises EventChanged only when the value really changes. Setup
 * must run first: it colours every part, makes the slider transparent at amount 0.5 and applies
 * the unselected look.
 */
using UnityEngine;
using Causality.Model;

namespace Causality.View.Components
{
	public sealed class ComponentThemeSlider : MonoBehaviour, IThemeUIComponent, ISelectable
	{
        public delegate void ComponentThemeSliderEvent( ComponentThemeSlider sender, float amount );

		/// <summary>
		/// Local x of the track's left end; together with kWidth the track spans -65 to 135.
		/// </summary>
		private const float kX = -65f;
		private const float kWidth = 200f;
		private const float kBarBgAlpha = 0.35f;

		[SerializeField] private tk2dTextMesh _textLabel;
		[SerializeField] private tk2dSlicedSprite _spriteBarBg, _spriteBar;
		[SerializeField] private tk2dSlicedSprite _spriteDrag, _spriteOutline;
		[SerializeField] private BoxCollider _hitArea;

		private float _amount;
		private float _alpha;
		private Color _color;
		private bool _mouseDown;
		private bool _mouseHit;

		public event ComponentThemeSliderEvent EventChanged;

        public bool IsSelected { get; private set; }
        public bool IsSelectable { get { return true; } }

        public Vector2 extents { get { return _spriteOutline.boxCollider.bounds.extents; } }

		public ComponentThemeSlider() {}

		public void Setup( Color c )
		{
			_color = c;
            _textLabel.color = c;
            _textLabel.Commit();
			_spriteBarBg.color = c;
			_spriteBar.color = c;
			_spriteDrag.color = c;

			alpha = 0f;
			amount = 0.5f;

			ToggleSelected( false, false );
		}

		public void ToggleSelected( bool selected, bool wasFirst )
		{
			IsSelected = selected;
            if (IsSelected && !wasFirst) Singleton<AudioController>.instance.Play( "select", "UI", 0f, 1f );
			_spriteOutline.color = UtilsColor.SetAlpha( _color, IsSelected ? _alpha : 0f );
			if ( _textLabel != null )
			{
				_textLabel.color = UtilsColor.SetAlpha( IsSelected ? Color.black : _color, _alpha );
				_textLabel.Commit();
			}
			_spriteBar.color = UtilsColor.SetAlpha( IsSelected ? Color.black : _color, _alpha );
			_spriteBarBg.color = UtilsColor.SetAlpha( IsSelected ? Color.black : _color, _alpha * kBarBgAlpha );
			_spriteDrag.color = UtilsColor.SetAlpha( IsSelected ? Color.black : _color, _alpha );
		}

        public float alpha
        {
            get { return _alpha; }
            set
            {
				_alpha = value;
                _textLabel.color = UtilsColor.SetAlpha( _textLabel.color, _alpha );
                _textLabel.Commit();
				_spriteBarBg.color = UtilsColor.SetAlpha( _spriteBarBg.color, _alpha * kBarBgAlpha );
				_spriteBar.color = UtilsColor.SetAlpha( _spriteBar.color, _alpha );
				_spriteDrag.color = UtilsColor.SetAlpha( _spriteDrag.color, _alpha );
            }
        }

        public float amount
        {
            get { return _amount; }
            set
            {
                float v = Mathf.Clamp01( value );
                // Equal values return early, so dragging on one spot or stepping at an end raises
                // no event.
                if ( v == _amount ) return;
                _amount = v;
                Vector2 dims = _spriteBar.dimensions;
                dims.x = kWidth * _amount;
                _spriteBar.dimensions = dims;
				// For example, amount 0.25 gives a bar 50 wide and puts the handle at x -15.
				_spriteDrag.transform.localPosition = new Vector3( kX + kWidth * _amount, 0, 0 );
                if (EventChanged != null) EventChanged(this, _amount);
            }
        }

        void Update()
        {
            if ( Input.GetMouseButton(0) )
            {
                // The first touch is used when there is one, otherwise the mouse.
                Vector3 mousePos = Input.touchCount > 0 ? (Vector3)Input.GetTouch(0).position : Input.mousePosition;
				Vector3 worldPos = Camera.main.ScreenToWorldPoint( mousePos );
				Ray mouseRay = Camera.main.ScreenPointToRay( mousePos );
				RaycastHit hit;

                // Dragging starts only if the press begins on the hit area. After that, _mouseHit
                // keeps the slider tracking the pointer even outside the area until release. A
                // press that begins elsewhere sets _mouseDown, so it can never grab the slider.
                if (_hitArea.Raycast(mouseRay, out hit, float.MaxValue) && !_mouseDown || _mouseHit )
                {
					_mouseHit = true;
					Vector3 localPos = transform.InverseTransformPoint( worldPos );
                    // The local x is clamped to the track and mapped to the range 0 to 1; for
                    // example, x 35 gives 0.5.
                    float newAmount = Mathf.Clamp( localPos.x, kX, kX + kWidth );
                    amount = Mathf.InverseLerp(kX, kX + kWidth, newAmount);
                }

                _mouseDown = true;
            }
			else
			{
				_mouseDown = false;
				_mouseHit = false;
			}
        }

		public void OnSubmit() {}

        public void OnHorizontalChange( int dir )
        {
            // Steps by 0.1 and rounds to hundredths, so 0.47 stepped right becomes 0.57. The clamp
            // keeps the value between 0 and 1, and the sound plays only if the value moved.
            float v = Mathf.Clamp01( Mathf.Round( ( _amount + 0.1f * dir ) * 100f ) / 100f );
            if ( _amount != v )
			{
				amount = v;
                Singleton<AudioController>.instance.Play( "press", "UI", 0f, 1f );
			}
        }

        GameObject IThemeUIComponent.gameObject { get { return base.gameObject; } }
        Transform IThemeUIComponent.transform { get { return base.transform; } }
        Transform ISelectable.transform { get { return base.transform; } }
	}
}
