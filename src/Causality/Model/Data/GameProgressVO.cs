using System.Collections.Generic;

namespace Causality.Model.Data
{
	/// <summary>
	/// The player's progress by level id: how often each level was started, which were completed
	/// and the last one started (-1 for none). Saved as JSON by the data provider.
	/// </summary>
	[System.Serializable]
	public class GameProgressVO
	{
		public int lastPlayed = -1;
		public Dictionary<int, int> playCounts = new Dictionary<int, int>();
		public List<int> completed = new List<int>();

		public bool HasPlayed(int levelID)
		{
			return GetPlayCount(levelID) > 0;
		}

		public int GetPlayCount(int levelID)
		{
			int count;
			return playCounts.TryGetValue(levelID, out count) ? count : 0;
		}

		public bool HasCompleted(int levelID)
		{
			return completed.Contains(levelID);
		}

		public void PlayLevel(int levelID)
		{
			playCounts[levelID] = GetPlayCount(levelID) + 1;
			lastPlayed = levelID;
		}

		public void CompleteLevel(int levelID)
		{
			completed.Add(levelID);
		}

		public void Reset()
		{
			lastPlayed = -1;
			playCounts.Clear();
			completed.Clear();
		}
	}
}
