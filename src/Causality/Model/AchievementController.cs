/*
 * Unlocks achievements through the application's data provider, based on the player's level
 * progress. Load puts every configured achievement into one list. It evaluates the set and
 * all-levels achievements right away if the provider is authenticated, or subscribes to the
 * provider's authentication event otherwise. After each level result, UpdateAchievements checks
 * the per-level achievements for that level, then that level's set and, when needed, the
 * all-levels achievement. Every unlock passes through CompleteAchievement, which reports to
 * analytics only on a first unlock.
 */
using System.Collections.Generic;
using UnityEngine;
using Causality.Model.Data;
using Causality.Model.Services;
using Causality.Game.Elements;
using Causality.Game.States;

namespace Causality.Model
{
	public class AchievementController : Singleton<AchievementController>
	{
		[SerializeField]
		private AchievementVO _achievementAllLevelsComplete;
		[SerializeField]
		private LevelSetAchievementVO[] _achievementsSetComplete;
		[SerializeField]
		private AchievementVO[] _achievementsLevels;

		private bool _isLoaded;
		private List<AchievementVO> _achievements;

		public bool IsLoaded { get { return _isLoaded; } }

		public int numberOfAchievements
		{
			get { return _achievements.Count; }
		}
			
		public void Load()
		{
			if (_isLoaded)
			{
				return;
			}

			// The list order is all-levels first, then sets, then per-level achievements, and
			// GetAchievementAt indexes into this order.
			_achievements = new List<AchievementVO>();
			_achievements.Add(_achievementAllLevelsComplete);
			_achievements.AddRange(_achievementsSetComplete);
			_achievements.AddRange(_achievementsLevels);

			if (ApplicationController.dataProvider.IsAuthenticated)
			{
				EvaluateAchievements();
			}
			else
			{
				ApplicationController.dataProvider.EventAuthenticated += HandleDataProviderInitialised;
			}

			// This flag is set even while authentication is still pending, so UpdateAchievements
			// can run before the deferred EvaluateAchievements.
			_isLoaded = true;
		}

		protected void OnDestroy()
		{
			if (ApplicationController.dataProvider != null)
			{
				ApplicationController.dataProvider.EventAuthenticated -= HandleDataProviderInitialised;
			}
		}
			
		public void ResetAchievements()
		{
			ApplicationController.dataProvider.ResetAchievements();
		}

		public AchievementVO GetAchievementAt(int index)
		{
			// An out-of-range index returns null instead of throwing.
			return index >= 0 && index < numberOfAchievements ? _achievements[index] : null;
		}
			
		public AchievementVO GetAchievementForID(string achievementID)
		{
			for (int i = 0, m = _achievements.Count; i < m; i++)
			{
				AchievementVO achievement = _achievements[i];

				if (achievement.MatchID(achievementID))
				{
					return achievement;
				}
			}
			return null;
		}

		public void EvaluateAchievements()
		{ 
			for (int i = 0, m = DataController.instance.levelSets.Length; i < m; i++)
			{
				TestSetComplete(DataController.instance.levelSets[i]);
			}
			TestAllLevelsComplete();
		}
			
		public void UpdateAchievements(ResultsVO result, Game.GameEngine engine)
		{
			if (!_isLoaded)
			{
				return;
			}

			// Nothing is checked unless the player has completed this level, whether in this
			// result or earlier.
			if (PlayerController.instance.HasCompleted(result.level))
			{
				for (int i = 0, m = _achievementsLevels.Length; i < m; i++)
				{
					LevelTimeslotsAchievementVO timeslotAchievement = _achievementsLevels[i] as LevelTimeslotsAchievementVO;

					// Each entry is tried against the three achievement types in turn, and
					// continue skips the remaining type checks once one of them unlocks.
					if (timeslotAchievement != null && timeslotAchievement.levelID == result.level.id && timeslotAchievement.completedSlot == engine.currentTimeline.completeSlot)
					{
						CompleteAchievement(timeslotAchievement);
						continue;
					}

					LevelActionsAchievementVO actionAchievement = _achievementsLevels[i] as LevelActionsAchievementVO;

					if (actionAchievement != null && actionAchievement.levelID == result.level.id && actionAchievement.actions == engine.usedActions)
					{
						CompleteAchievement(actionAchievement);
						continue;
					}

					KillStalkerAchievement stalkerAchievement = _achievementsLevels[i] as KillStalkerAchievement;

					if (stalkerAchievement != null && stalkerAchievement.levelID == result.level.id)
					{
						// Uses the first StalkerElement in the engine and its state in the final
						// frame of the current timeline.
						StalkerElement stalker = engine.GetElements<StalkerElement>()[0];
						StalkerState stalkerState = engine.currentTimeline.last.GetStateForElement(stalker) as StalkerState;

						if (stalkerState.IsDead)
						{
							CompleteAchievement(stalkerAchievement);
						}
					}
				}

				// Test if set was completed
				TestSetComplete(DataController.instance.GetLevelSetForID(result.level.levelSetId));

				// Test if all levels completed
				if (!result.wasComplete)
				{
					// This check is skipped when the level was already complete before this
					// result, since replaying it cannot change whether every level is done.
					TestAllLevelsComplete();
				}
			}
		}

		private void TestAllLevelsComplete()
		{
			// Returns at the first incomplete level. With no levels at all, the achievement
			// unlocks.
			for (int i = 0, m = DataController.instance.levels.Count; i < m; i++)
			{
				if (!PlayerController.instance.HasCompleted(DataController.instance.levels[i]))
				{
					return;
				}
			}
			CompleteAchievement(_achievementAllLevelsComplete);
		}

		private void TestSetComplete(LevelSetVO levelSet)
		{
			if (PlayerController.instance.HasCompleted(levelSet))
			{
				// Only the first achievement that matches the set ID is unlocked.
				for (int i = 0, m = _achievementsSetComplete.Length; i < m; i++)
				{
					LevelSetAchievementVO achievement = _achievementsSetComplete[i];
					if (achievement.levelSetID == levelSet.id)
					{
						CompleteAchievement(achievement);
						return;
					}
				}
			}
		}

		private void CompleteAchievement(AchievementVO achievement)
		{
			// UnlockAchievement is still called for achievements that are already unlocked; only
			// the analytics event is limited to the first time.
			if (!ApplicationController.dataProvider.HasUnlockedAchievement(achievement))
			{
				AnalyticsController.instance.TrackAchievement(achievement.name);
			}

			ApplicationController.dataProvider.UnlockAchievement(achievement);
		}

		private void HandleDataProviderInitialised(IGameDataProvider dataProvider)
		{
			EvaluateAchievements();
		}
	}
}
