/*
 * Builds lookup tables over the element, level-set and theme data held in the serialized arrays,
 * so other code can fetch items by id or theme name. Setup runs from Awake and also flattens every
 * set's regular and bonus levels into one list, stamping each level with its position and a
 * tracking id. Most getters read these dictionaries and return null for unknown keys.
 */
using UnityEngine;
using System.Collections.Generic;
using Causality.Model.Data;

namespace Causality.Model
{
	public class DataController : Singleton<DataController>
	{
		public ElementVO[] elements;
		public LevelSetVO[] levelSets;
		public ThemeVO[] themes;

		public List<LevelVO> levels { get; private set; }

		Dictionary<int, ElementVO> _elementLookup;
		Dictionary<int, LevelVO> _levelLookup;
		Dictionary<int, LevelSetVO> _levelSetLookup;
		Dictionary<ThemeName, ThemeVO> _themeLookup;
		bool _isSetup;

		// ==================================================
		protected override void Awake()
		{
			base.Awake();
			Setup();
		}

		// ==================================================
		public void Setup()
		{
			// Outside play mode every call rebuilds the tables; during play they are built only
			// once.
			if (_isSetup && Application.isPlaying)
				return;

			_isSetup = true;

			_elementLookup = new Dictionary<int, ElementVO>();
			var elementCount = elements.Length;
			for (var i = 0; i < elementCount; ++i)
			{
				var element = elements[i];
				// Dictionary.Add throws on a repeated key, so element, set, level and theme keys
				// must each be unique.
				_elementLookup.Add(element.id, element);
			}

			_levelSetLookup = new Dictionary<int, LevelSetVO>();
			_levelLookup = new Dictionary<int, LevelVO>();
			levels = new List<LevelVO>();
			var setCount = levelSets.Length;
			for (var i = 0; i < setCount; ++i)
			{
				var levelSet = levelSets[i];
				_levelSetLookup.Add(levelSet.id, levelSet);

				var levelCount = 0;
				var levelIndex = 0;

				levelCount = levelSet.levels.Length;
				for (var j = 0; j < levelCount; ++j)
				{
					var level = levelSet.levels[j];
					level.setIndex = levelIndex;
					// Set number times 100 plus position, both counted from one: the third level
					// of the second set (i = 1, levelIndex = 2) gets 203.
					level.trackedId = (i + 1) * 100 + (levelIndex + 1);
					levels.Add(level);
					_levelLookup.Add(level.id, level);
					levelIndex++;
				}

				// Bonus levels keep counting after the regular ones, so with four regular levels
				// the first bonus level gets setIndex 4.
				levelCount = levelSet.bonusLevels.Length;
				for (var j = 0; j < levelCount; ++j)
				{
					var level = levelSet.bonusLevels[j];
					level.setIndex = levelIndex;
					level.trackedId = (i + 1) * 100 + (levelIndex + 1);
					levels.Add(level);
					_levelLookup.Add(level.id, level);
					levelIndex++;
				}
			}

			_themeLookup = new Dictionary<ThemeName, ThemeVO>();
			var themeCount = themes.Length;
			for (var i = 0; i < themeCount; ++i)
			{
				var theme = themes[i];
				_themeLookup.Add(theme.name, theme);
			}
		}

		// ==================================================
		public ThemeVO GetRandomTheme()
		{
			// The integer overload excludes the upper bound, so with five themes this draws 1 to 4
			// and then looks the draw up as a ThemeName value.
			var index = Random.Range(1, _themeLookup.Values.Count);
			return _themeLookup[(ThemeName)index];
		}

		public ThemeVO GetThemeForLevel(LevelVO level)
		{
			LevelSetVO set = instance.GetLevelSetForID(level.levelSetId);

			if (set == null)
			{
				// An unknown set yields a new empty ThemeVO rather than null.
				return ScriptableObject.CreateInstance<ThemeVO>();
			}

			// A level's own theme wins over its set's theme when overridesTheme is set.
			return instance.GetThemeForName(level.overridesTheme ? level.overridedTheme : set.theme);
		}

		public ThemeVO GetThemeForName(ThemeName name)
		{
			return _themeLookup.ContainsKey(name) ? _themeLookup[name] : null;
		}

		public LevelSetVO GetFirstLevelSet()
		{
			return levelSets[0];
		}

		public LevelSetVO GetLevelSetForID(int id)
		{
			return _levelSetLookup.ContainsKey(id) ? _levelSetLookup[id] : null;
		}

		public LevelVO GetFirstLevel()
		{
			var set = GetFirstLevelSet();
			// Throws if there are no level sets or the first set has no regular levels.
			return set.levels[0];
		}

		public LevelVO GetLevelForID(int id)
		{
			return _levelLookup.ContainsKey(id) ? _levelLookup[id] : null;
		}

		public ElementVO GetElementForID(int id)
		{
			return _elementLookup.ContainsKey(id) ? _elementLookup[id] : null;
		}

		public LevelSetVO GetNextSet(LevelSetVO levelSet)
		{
			var index = System.Array.IndexOf(levelSets, levelSet);

			// Returns null for the last set and for a set that is not in the array.
			if (index < 0 || index + 1 >= levelSets.Length)
			{
				return null;
			}

			return levelSets[index + 1];
		}
	}
}
