using UnityEngine;
using Causality.Model.Data;

namespace Causality.Game.Display.Tools
{
	/// <summary>
	/// Loops the object's animation clip with the playhead: one loop every duration slots,
	/// starting at startFrame.
	/// </summary>
	[RequireComponent(typeof(Animation))]
	public class TimelineAnimator : AbstractGameDisplaySynced
	{
		public float startFrame;
		public float duration = 1f;

		private Animation _animation;

		public override void SetDisplay(GameDisplay display, ThemeVO theme)
		{
			_animation = GetComponent<Animation>();
		}

		public override void OnDisplayUpdate(float playhead)
		{
			float loops = (playhead - startFrame) / duration;
			UtilsAnimation.SampleAndHold(_animation, _animation.clip.name, loops - Mathf.Floor(loops));
		}
	}
}
