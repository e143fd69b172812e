using Causality.Model.Data;
using UnityEngine;

namespace Causality.Model
{
	public class PlayerController : Singleton<PlayerController>
	{
		public bool IsLoaded {
			get;
			private set;
		}

		public bool IsUnlocked (LevelSetVO levelSet)
		{
			// IndexOf gives -1 for a set not in the list, so an unknown set counts as unlocked,
			// like the first one.
			int index = System.Array.IndexOf (DataController.instance.levelSets, levelSet);
			
			// First set should be unlocked
			// All levels unlocked via cheat mode
			if (index <= 0 || OptionsController.instance.AllLevelsUnlocked)
				return true;

			// Otherwise unlocked if previous set completed
			LevelSetVO previousSet = DataController.instance.levelSets [index - 1];
			return HasCompleted (previousSet);
		}

		public bool IsUnlocked (LevelVO level)
		{
			if (level == null)
				return false;

			// Completed levels are unlocked
			// All levels unlocked via cheat mode
			if (HasCompleted (level) || OptionsController.instance.AllLevelsUnlocked)
				return true;

			// Check unlock status of level set
			LevelSetVO levelSet = DataController.instance.GetLevelSetForID (level.levelSetId);
			// A level whose set ID matches no set skips this check.
			if (levelSet != null && !IsUnlocked (levelSet))
				return false;

			// Bonus levels are unlocked if main set is completed
			if (level.isBonus && HasCompleted (DataController.instance.GetLevelSetForID (level.levelSetId)))
				return true;

			// Level is unlocked if previous level has been completed
			if (!level.isBonus && (level.prevID == 0 || HasCompleted (DataController.instance.GetLevelForID (level.prevID))))
				return true;

			// No progress for this level
			return false;
		}
		
		public bool HasPlayed (LevelSetVO levelSet)
		{
			for (int i = 0, imax = levelSet.levels.Length; i < imax; i++)
				if (HasPlayed (levelSet.levels [i]))
					return true;

			return false;
		}

		public bool HasPlayed (LevelVO level)
		{
			// A null level counts as played.
			return level != null ? _progress.HasPlayed (level.id) : true;
		}

		public bool HasCompleted (LevelSetVO levelSet)
		{
			// Only main levels are checked, so bonus levels are never needed to complete a set,
			// and a set with no levels counts as completed.
			for (int i = 0, imax = levelSet.levels.Length; i < imax; i++)
				if (!HasCompleted (levelSet.levels [i]))
					return false;
			
			return true;
		}

		public int GetPlayCount (LevelVO level)
		{
			return level != null ? _progress.GetPlayCount (level.id) : 0;
		}

		public bool HasCompleted (LevelVO level)
		{
			return level != null ? _progress.HasCompleted (level.id) : false;
		}

		public LevelVO GetNextLevelToPlay ()
		{
			// Bonus levels are skipped here. If every main level is complete this returns the last
			// played level, which is null when nothing has been played.
			for (int i = 0, imax = DataController.instance.levelSets.Length; i < imax; i++) {
				LevelSetVO set = DataController.instance.levelSets [i];
				for (int j = 0, jmax = set.levels.Length; j < jmax; j++) {
					LevelVO level = set.levels [j];
					
					// Return first level that isn't complete (default to first level)
					if (!level.isBonus && !HasCompleted (level))
						return level;
				}
			}

			// All main levels are complete, return the last played level
			return GetLastPlayedLevel ();
		}

		public LevelVO GetNextLevelToPlay (LevelSetVO levelSet)
		{
			// Return first level that exists in given set that is not complete
			for (int i = 0, imax = levelSet.levels.Length; i < imax; i++) {
				LevelVO level = levelSet.levels [i];
				if (!HasCompleted (level))
					return level;
			}

			// Otherwise return first incomplete bonus level
			for (int i = 0, imax = levelSet.bonusLevels.Length; i < imax; i++) {
				LevelVO level = levelSet.bonusLevels [i];
				if (!HasCompleted (level))
					return level;
			}

			// Everything is complete
			return null;
		}

		public LevelVO GetLastPlayedLevel ()
		{
			// A lastPlayed of -1 means nothing has been played yet.
			return _progress.lastPlayed == -1 ? null : DataController.instance.GetLevelForID (_progress.lastPlayed);
		}

		public void Reset ()
		{
			_progress.Reset ();
			Save ();
		}

		public void Save ()
		{
			ApplicationController.dataProvider.SaveData (ApplicationDefs.KEY_PLAYER_PROGRESS, _progress);
		}

		public void Load ()
		{
			// Don't load player progress if already loaded
			if (IsLoaded)
				return;

			// Already have data provider, finish up
			if (ApplicationController.dataProvider.IsInitialised)
				FinishLoad ();
			// Otherwise wait for data provider to initialise first
			else
				ApplicationController.dataProvider.EventInitialised += HandleDataProviderInitialised;
		}

		public void PlayLevel (LevelVO level)
		{
			_progress.PlayLevel (level.id);
			Save ();
		}

		public ResultsVO CompleteLevel (LevelVO level)
		{
			// Collect some information about state before level completion
			LevelSetVO levelSet = DataController.instance.GetLevelSetForID (level.levelSetId);
			// These states must be read before the level is marked complete. Reading them
			// afterwards would make every "newly" comparison below false.
			bool levelCompleteBefore = HasCompleted (level);
			bool setCompleteBefore = HasCompleted (levelSet);

			// Identify next level and/or set to unlock
			LevelVO nextLevel = DataController.instance.GetLevelForID (level.nextID);
			LevelSetVO nextSet = DataController.instance.GetNextSet (levelSet);
			object unlocked = null;
			bool wasLevelUnlocked = IsUnlocked (nextLevel);
			bool wasSetUnlocked = IsUnlocked (nextSet);

			// Complete level if not yet done
			if (!_progress.HasCompleted (level.id)) {
				_progress.CompleteLevel (level.id);
				Save ();
			}

			// See what's unlocked now
			if (IsUnlocked (nextSet) && !wasSetUnlocked)
				unlocked = nextSet;
			else if (IsUnlocked (nextLevel) && !wasLevelUnlocked)
				unlocked = nextLevel;

			return new ResultsVO (level, levelCompleteBefore, HasCompleted (levelSet) && !setCompleteBefore, unlocked);
		}

		private void FinishLoad ()
		{
			try {
				// Any load failure is logged and replaced by empty progress, so the controller
				// still ends up loaded.
				_progress = ApplicationController.dataProvider.LoadData<GameProgressVO> (ApplicationDefs.KEY_PLAYER_PROGRESS);
			} catch (System.Exception e) {
				Debug.LogError (e.Message);
				_progress = new GameProgressVO ();
			}

			IsLoaded = true;
		}

		private void HandleDataProviderInitialised (Model.Services.IGameDataProvider dataProvider)
		{
			// Unsubscribes first so the load runs only once per initialisation.
			ApplicationController.dataProvider.EventInitialised -= HandleDataProviderInitialised;
			FinishLoad ();
		}

		private GameProgressVO _progress;
	}
}
