/*
 * Shows one string from a list with previous and next theme buttons that step through it.
 * EventChanged is raised only when the index actually changes. Setup themes both buttons,
 * subscribes to their presses and makes the control fully transparent; SetList must then supply
 * the list and the start index before any press. After each change, a button is enabled only where
 * a step in its direction is possible.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Causality.View.Components
{
	public sealed class ComponentThemeList : MonoBehaviour, IThemeUIComponent
	{
        public delegate void ComponentThemeListEvent( ComponentThemeList sender, int index );
        public event ComponentThemeListEvent EventChanged;

        [SerializeField] private ComponentThemeButton _buttonNext, _buttonPrev;
        [SerializeField] private tk2dTextMesh _textLabel;
        private float _alpha;
        private int _index;

		public ComponentThemeList() {}

        public float alpha
        {
            get { return _alpha; }
            set
            {
                _alpha = value;
                _buttonNext.alpha = _alpha;
                _buttonPrev.alpha = _alpha;
                _textLabel.color = UtilsColor.SetAlpha( _textLabel.color, _alpha );
                _textLabel.Commit();
            }
        }

        public IList<string> list { get; private set; }

        public int selectedIndex
        {
            get { return _index; }
            set
            {
                int prevIndex = _index;
                _index = value;
                _textLabel.text = list[ _index ];
                _textLabel.Commit();
                UpdateButtons();
                // The label and buttons refresh even when the index is unchanged, so SetList with
                // the current index still redraws without raising the event.
                if ( _index != prevIndex && EventChanged != null ) EventChanged(this, _index);
            }
        }

        public void Setup( Color c )
		{
            _buttonNext.Setup( c );
            _buttonPrev.Setup( c );
            _textLabel.color = c;
            _textLabel.Commit();

            _buttonNext.ButtonPressedEvent += HandleNextPressed;
            _buttonPrev.ButtonPressedEvent += HandlePrevPressed;
            alpha = 0f;
		}

        public void SetList( IList<string> content, int startIndex ) {
            list = content;
            selectedIndex = startIndex;
        }

        private void HandleNextPressed( tk2dButton source )
        {
            // The enabled state set by UpdateButtons stops a step past either end of the list.
            if ( !source.enabled ) return;
            selectedIndex++;
        }

        private void HandlePrevPressed( tk2dButton source )
        {
            if ( !source.enabled ) return;
            selectedIndex--;
        }

        private void UpdateButtons()
        {
            // Next is on only below the last index, so index 2 of 3 items disables it; prev is on
            // only above index 0.
            _buttonNext.enabled = list != null && _index < list.Count - 1;
            _buttonPrev.enabled = _index > 0;
        }

        Transform IThemeUIComponent.transform { get { return base.transform; } }
        GameObject IThemeUIComponent.gameObject { get { return base.gameObject; } }
    }
}
