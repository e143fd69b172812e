namespace Causality.Model.Data
{
	/// <summary>
	/// Unlocked when the level with this id is completed using exactly this many actions.
	/// </summary>
	public class LevelActionsAchievementVO : AchievementVO
	{
		public int levelID;
		public int actions;
	}
}
