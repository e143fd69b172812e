using UnityEngine;

namespace Causality.View.Components
{
	/// <summary>
	/// An item a view with selectables can move to with keys or pad and submit.
	/// </summary>
	public interface ISelectable
	{
		bool IsSelectable { get; }
		Transform transform { get; }

		void ToggleSelected( bool selected, bool wasFirst );
		void OnSubmit();
		void OnHorizontalChange( int dir );
	}
}
