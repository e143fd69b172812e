namespace Causality.Model.Data
{
	/// <summary>
	/// Unlocked when the level with this id is completed with its first stalker dead; the level
	/// must hold a stalker.
	/// </summary>
	public class KillStalkerAchievement : AchievementVO
	{
		public int levelID;
	}
}
