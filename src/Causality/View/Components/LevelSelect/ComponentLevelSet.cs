/*
 * Groups the level markers of one set. Setup collects every child ComponentLevel and sets each up
 * with the set's theme; the other methods use that array and need Setup to have run. It also maps
 * the screen transition onto the markers and finds neighbouring unlocked levels for stepwise
 * selection.
 */
using System;

using UnityEngine;

using Causality.Model;
using Causality.Model.Data;

namespace Causality.View.Components.LevelSelect
{
	[ExecuteInEditMode]
	public sealed class ComponentLevelSet : MonoBehaviour
	{
		public int id;

		public LevelSetVO vo {get; private set;}
		public ComponentLevel[] levels {get; private set;}
		
		public void Setup(LevelSetVO levelSet, LevelVO nextLevel)
		{
			vo = levelSet;

			levels = GetComponentsInChildren<ComponentLevel>();
			for (int i = 0, l = levels.Length; i < l; i++) 
			{
				levels[i].Setup(DataController.instance.GetThemeForName(levelSet.theme), nextLevel);
			}
		}
		
		public void SetTransition(float d)
		{
			int i = 0, l = levels.Length;

			// Markers wait out the first 30% of the set's transition and then run their own 0 to 1
			// over the rest: a d of 0.65 gives 0.5, and at 0.3 or below they are inactive.
			d = Mathf.Clamp01((d - 0.3f)/0.7f);
			for (; i < l; i++) 
			{
				levels[i].UpdateTransition(d);
				levels[i].gameObject.SetActive(d > 0f);
			}
		}

		public ComponentLevel GetLevel(LevelVO level)
		{
			for (int i = 0, l = levels.Length; i < l; i++) 
			{
				var component = levels[i];
				if(component.vo == level) return component;
			}

			return null;
		}
		
		public ComponentLevel SelectNext(ComponentLevel current)
		{
			// A current that isn't in the array gives IndexOf -1, so selection starts at the first
			// level. Only the next level is checked, and a locked one yields null rather than
			// being skipped.
			int i = Array.IndexOf(levels, current) + 1;

			if(i < levels.Length)
			{
				current = levels[i];
				return (current != null && Model.PlayerController.instance.IsUnlocked(current.vo)) ? current : null;
			}

			return null;
		}
		
		public ComponentLevel SelectPrev(ComponentLevel current)
		{
			// With no current, the search starts from the last level. The loop walks back past
			// locked levels but stops at index 0, so the final check returns null if the first
			// level is also locked.
			int i = (current == null) ? levels.Length - 1 : Array.IndexOf(levels, current) - 1;

			if(i >= 0)
			{
				current = levels[i];
				
				for (; i > 0 && !Model.PlayerController.instance.IsUnlocked(current.vo); i--, current = levels[i])
				{
				
				}
				
				return (current != null && Model.PlayerController.instance.IsUnlocked(current.vo)) ? current : null;
			}

			return null;
		}
	}
}
