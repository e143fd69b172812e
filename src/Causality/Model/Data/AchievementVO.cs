using UnityEngine;

namespace Causality.Model.Data
{
	/// <summary>
	/// An achievement asset; _id is the id the data provider stores (see GPGSIds).
	/// </summary>
	public class AchievementVO : ScriptableObject
	{
		[SerializeField]
		private string _id;

		public string id { get { return _id; } }

		public bool MatchID(string achievementID)
		{
			return _id == achievementID;
		}
	}
}
