/*
 * Base for display-synced MonoBehaviours that take a display and theme, then update from a
 * playhead value.
 */
using UnityEngine;
using Causality.Model.Data;
using Causality.IO;

namespace Causality.Game.Display
{
	public abstract class AbstractGameDisplaySynced : MonoBehaviour
	{
        public abstract void SetDisplay(GameDisplay display, ThemeVO theme);
		public abstract void OnDisplayUpdate(float playhead);
	}
}
