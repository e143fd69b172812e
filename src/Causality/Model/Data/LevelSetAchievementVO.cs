namespace Causality.Model.Data
{
	/// <summary>
	/// Unlocked when every main level of the set with this id is completed.
	/// </summary>
	public class LevelSetAchievementVO : AchievementVO
	{
		public int levelSetID;
	}
}
