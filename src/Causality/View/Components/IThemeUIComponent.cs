using UnityEngine;

namespace Causality.View.Components
{
	/// <summary>
	/// A menu item drawn in the theme colour that a view fades in and out through alpha.
	/// </summary>
	public interface IThemeUIComponent
	{
		float alpha { get; set; }
		GameObject gameObject { get; }
		Transform transform { get; }

		void Setup( Color color );
	}
}
