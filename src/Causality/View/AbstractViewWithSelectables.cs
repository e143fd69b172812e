/*
 * Keeps keyboard or pad focus on one ISelectable child of a view and moves it when
 * UIInputController reports input. SetupSelectables gathers the children and pushes the view as
 * input focus, and OnHideComplete pops that focus again. Every selection change goes through the
 * selected setter, which deselects the old item, selects the new one and then calls
 * OnSelectedChanged. Directional events pick the nearest selectable item in that direction. When
 * no item lies that way, Left and Right go to the current item instead.
 */
using UnityEngine;
using UView;
using Causality.View.Components;
using Causality.IO;

namespace Causality.View
{
	public abstract class AbstractViewWithSelectables : AbstractView, IUIEventReceiver
	{
		public ISelectable defaultSelectable { get; private set; }

		ISelectable _selected;
		public ISelectable selected
		{
			get { return _selected; }
			set
			{
                // Assigning the item that is already selected returns early, so no toggle and no
                // OnSelectedChanged callback happen.
                if (_selected == value) return;

				if ( _selected != null ) _selected.ToggleSelected( false, false );
                // The second flag is true only when going from no selection to the default item,
                // so items can tell that first highlight apart from a user move; theme buttons
                // skip their select sound for it.
                bool inFocusedTransition = _selected == null && value == defaultSelectable;
				_selected = value;
				if ( _selected != null ) _selected.ToggleSelected( true, inFocusedTransition );
				OnSelectedChanged();
			}
		}

		protected ISelectable[] _selectables { get; private set; }

		protected AbstractViewWithSelectables() {}

        public void SetupSelectables( ISelectable defaultSelectable = null  )
		{
            // On mobile nothing is gathered and no focus is pushed.
            if (ApplicationController.platform == Platform.Mobile) return;

			this.defaultSelectable = defaultSelectable;
			_selectables = GetComponentsInChildren<ISelectable>();
            Singleton<UIInputController>.instance.PushFocus( this );
            // While the mouse is the active source the view starts with nothing selected, and the
            // first directional event then selects the default or first item.
            if (_selectables.Length > 0 && Singleton<UIInputController>.instance.activeInputSource != InputSource.Mouse ) selected = defaultSelectable != null ? defaultSelectable : _selectables[ 0 ];
		}

		protected void Update()
		{
			if ( state == ViewState.Active ) OnViewUpdate();
		}

		protected virtual void OnViewUpdate() {}

		protected virtual void OnSelectedChanged() {}

        protected override void OnHideComplete()
        {
            Singleton<UIInputController>.instance.PopFocus( this );
            base.OnHideComplete();
        }

		public override void DestroyView()
		{
			_selected = null;
			_selectables = null;
            defaultSelectable = null;
			base.DestroyView();
		}

		public virtual void OnSelectionChanged( UIInputController sender, SelectDirection direction )
		{
			if ( state != ViewState.Active || _selectables.Length == 0 ) return;

			// With nothing selected, a directional press only selects the default or first item
			// and does not move.
			if ( _selected == null )
			{
				selected = defaultSelectable != null ? defaultSelectable : _selectables[0];
                return;
			}

			var oldSelected = selected;
			Vector3 selectedPos = _selected.transform.position;

			ISelectable candidate = null;
			float bestDist = float.MaxValue;

			// Up and Down take the item with the smallest vertical gap on that side, whatever its
			// horizontal offset. Left and Right only look at items on exactly the same y. Example:
			// from y 0, pressing Down with items at y -40 and y -10 picks y -10.
			for ( int i = 0, n = _selectables.Length; i < n; i++ )
			{
				var item = _selectables[i];

				if ( item == _selected || !item.IsSelectable ) continue;

                Vector3 pos = item.transform.position;
                float dx = pos.x - selectedPos.x;
                float dy = pos.y - selectedPos.y;

				if ( direction == SelectDirection.Down && dy < 0 && Mathf.Abs( dy ) < bestDist )
				{
					bestDist = Mathf.Abs( dy );
					candidate = item;
                    continue;
				}

                if (direction == SelectDirection.Up && dy > 0 && Mathf.Abs(dy) < bestDist)
				{
					bestDist = Mathf.Abs( dy );
					candidate = item;
                    continue;
				}

                if (direction == SelectDirection.Left && dx < 0 && dy == 0 && Mathf.Abs(dx) < bestDist)
                {
                    bestDist = Mathf.Abs(dx);
                    candidate = item;
                    continue;
                }

                if (direction == SelectDirection.Right && dx > 0 && dy == 0 && Mathf.Abs(dx) < bestDist)
                {
                    bestDist = Mathf.Abs(dx);
                    candidate = item;
                    continue;
                }
            }

            // With no candidate, Left and Right are passed to the current item as -1 and +1, which
            // sliders use to step their value.
            if (candidate != null)
            {
				selected = candidate;
                return;
            }

            if (oldSelected == selected)
            {
                if ( direction == SelectDirection.Left || direction == SelectDirection.Right ) selected.OnHorizontalChange( direction == SelectDirection.Left ? -1 : 1 );
            }
        }

		public virtual void OnConfirm( UIInputController sender )
		{
			if ( state != ViewState.Active ) return;
			if ( _selected != null ) _selected.OnSubmit();
		}

		public virtual void OnBack( UIInputController sender ) {}

        public virtual void OnDeviceChanged( UIInputController sender )
        {
			// Switching to the mouse clears the backing field directly, so the highlight is
			// dropped without calling OnSelectedChanged.
			if ( Singleton<UIInputController>.instance.activeInputSource == InputSource.Mouse && _selected != null )
			{
				_selected.ToggleSelected( false, false );
				_selected = null;
			}
        }
	}
}
