using UnityEngine;

namespace Causality.Model.Data
{
	/// <summary>
	/// What a transition overlay does: cover the screen (In), uncover it (Out) or both (InAndOut),
	/// changing location to targetLocation with targetData while covered. waitTillShowComplete keeps
	/// the overlay up until the target view has shown; reverse plays the iris closing instead of
	/// opening; fadeColor tints the plain fade (only its rgb is used, so the default is black).
	/// </summary>
	public class TransitionVO
	{
		public readonly TransitionType type;
		public readonly System.Type targetLocation;
		public readonly object targetData;
		public readonly float delay;
		public readonly bool waitTillShowComplete;
		public readonly bool reverse;
		public readonly Color fadeColor;

		private TransitionVO(TransitionType type, System.Type targetLocation, object targetData, float delay, bool waitTillShowComplete, bool reverse, Color fadeColor)
		{
			this.type = type;
			this.targetLocation = targetLocation;
			this.targetData = targetData;
			this.delay = delay;
			this.waitTillShowComplete = waitTillShowComplete;
			this.reverse = reverse;
			this.fadeColor = fadeColor;
		}

		public static TransitionVO In<T>(object data = null, float delay = 0.0f, bool waitTillShowComplete = true, bool reverse = false, Color fadeColor = default(Color))
		{
			return new TransitionVO(TransitionType.In, typeof(T), data, delay, waitTillShowComplete, reverse, fadeColor);
		}

		public static TransitionVO Out<T>(object data = null, float delay = 0.0f, bool waitTillShowComplete = true, bool reverse = false, Color fadeColor = default(Color))
		{
			return new TransitionVO(TransitionType.Out, typeof(T), data, delay, waitTillShowComplete, reverse, fadeColor);
		}

		public static TransitionVO InAndOut<T>(object data = null, float delay = 0.0f, bool waitTillShowComplete = true, bool reverse = false, Color fadeColor = default(Color))
		{
			return new TransitionVO(TransitionType.InAndOut, typeof(T), data, delay, waitTillShowComplete, reverse, fadeColor);
		}
	}
}
