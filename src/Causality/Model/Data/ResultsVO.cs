namespace Causality.Model.Data
{
	/// <summary>
	/// The outcome of completing a level: whether it was already complete before, whether this
	/// completion finished its set, and what it newly unlocked (a LevelSetVO, a LevelVO or null).
	/// </summary>
	public class ResultsVO
	{
		public readonly LevelVO level;
		public readonly bool wasComplete;
		public readonly bool setCompleted;
		public readonly object unlocked;

		public ResultsVO(LevelVO level, bool wasComplete, bool setCompleted, object unlocked)
		{
			this.level = level;
			this.wasComplete = wasComplete;
			this.setCompleted = setCompleted;
			this.unlocked = unlocked;
		}
	}
}
