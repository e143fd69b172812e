/*
 * Shows one level tile in a level grid and reports confirm presses through EventSubmit. Setup must
 * run first: it finds the label, the outline and the fill sprites and styles them from the level's
 * complete and unlocked flags. ShowComplete and ShowUnlocked later animate the same parts with
 * DOTween and update those flags. Locked tiles are not selectable, so directional navigation skips
 * them.
 */
using UnityEngine;
using DG.Tweening;
using Causality.Model.Data;

namespace Causality.View.Components
{
	public sealed class ComponentLevelButton : MonoBehaviour, ISelectable
	{
        public delegate void ComponentLevelButtonEvent( ComponentLevelButton sender );
        public event ComponentLevelButtonEvent EventSubmit;

        public LevelVO level { get; private set; }
        public tk2dButton button { get; private set; }

        public bool IsSelected { get; private set; }
        public bool IsSelectable { get { return _isUnlocked; } }

        public Vector2 extents { get { return _spriteOutline.boxCollider.bounds.extents; } }

        private bool _isUnlocked, _isComplete;
		private tk2dSlicedSprite _spriteFill, _spriteOutline;
		private tk2dTextMesh _textLabel;

        public void Setup( string label, LevelVO level, bool isComplete, bool isUnlocked )
		{
            _isUnlocked = isUnlocked;
            _isComplete = isComplete;
            this.level = level;
            button = this.GetComponent<tk2dButton>();

            _textLabel = this.transform.FindChild("TextLabel").GetComponent<tk2dTextMesh>();
			_textLabel.text = label;
            // Locked levels hide the label. Unlocked ones use black text over the visible fill
            // when complete and white text otherwise.
            if (!isUnlocked) _textLabel.gameObject.SetActive(false);
            else _textLabel.color = isComplete ? Color.black : Color.white;
            _textLabel.Commit();

			_spriteOutline = this.GetComponent<tk2dSlicedSprite>();
            // Locked tiles draw their outline at 20% opacity.
            _spriteOutline.color = UtilsColor.SetAlpha( Color.white, isUnlocked ? 1f : 0.2f );

            _spriteFill = this.transform.FindChild("SpriteFill").GetComponent<tk2dSlicedSprite>();
            _spriteFill.gameObject.SetActive(isComplete);

            button.enabled = isUnlocked;
		}

        public void ShowComplete()
        {
            _spriteFill.gameObject.SetActive(true);
            _spriteFill.scale = GameDefs.vectorZero;

            const float scaleTime = 0.3f;
            const float time = 0.5f;
            // The fill grows from zero to full scale in 0.3 s while the label fades to black over
            // 0.5 s. The label is committed on every tween step so the text mesh shows the colour
            // change.
            DOTween.To(() => _spriteFill.scale, x => _spriteFill.scale = x, GameDefs.vectorOne, scaleTime).SetEase(Ease.OutQuad);
            DOTween.To(() => _textLabel.color, x => _textLabel.color = x, Color.black, time).SetEase(Ease.OutQuad).OnUpdate(_textLabel.Commit);
            _isComplete = true;
        }

        public void ShowUnlocked()
        {
            _textLabel.gameObject.SetActive(true);
            _textLabel.color = Color.black;

            const float time = 0.5f;
            DOTween.To(() => _spriteOutline.color, x => _spriteOutline.color = x, Color.white, time).SetEase(Ease.OutQuad);
            DOTween.To(() => _textLabel.color, x => _textLabel.color = x, Color.white, time).SetEase(Ease.OutQuad).OnUpdate(_textLabel.Commit);
            button.enabled = true;
            _isUnlocked = true;
        }

		public void ToggleSelected( bool selected, bool wasFirst )
		{
			IsSelected = selected;
            _spriteOutline.color = IsSelected ? Color.red : Color.white;
            _spriteFill.color = IsSelected ? Color.red : Color.white;
            // Complete levels keep their black label so it stays readable on the fill.
            if ( !_isComplete ) _textLabel.color = IsSelected ? Color.red : Color.white;
		}

		public void OnSubmit()
		{
			if ( EventSubmit != null ) EventSubmit( this );
		}

		public void OnHorizontalChange( int dir ) {}

        Transform ISelectable.transform { get { return base.transform; } }
	}
}
