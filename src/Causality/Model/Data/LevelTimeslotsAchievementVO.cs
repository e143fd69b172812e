namespace Causality.Model.Data
{
	/// <summary>
	/// Unlocked when the level with this id is completed at time slot completedSlot.
	/// </summary>
	public class LevelTimeslotsAchievementVO : AchievementVO
	{
		public int levelID;
		public int completedSlot;
	}
}
