using UnityEngine;
using DG.Tweening;
using Causality.Game.States;
using Causality.Game.Elements;
using Causality.IO;

namespace Causality.Game.Display
{
	/// <summary>
	/// Base MonoBehaviour for element views; subclasses set themselves up from an element and tile
	/// and interpolate between states.
	/// </summary>
	public abstract class AbstractElementDisplay : MonoBehaviour
	{
        public AbstractElement element{get; protected set;}

		public abstract void Setup(AbstractElement element, FloorTile tile, GameDisplay display);
        public abstract void LerpState(AbstractElementState current, AbstractElementState next, AbstractElementState prev, float delta, float totalDelta);

        public virtual void SetPosition(int c, int r)
        {
            // Places the view at grid column c and row r, at the floor offset height from
            // GameDefs.
            transform.position = GameDefs.GetWorldPosition(c, r, GameDefs.kFloorOffset);
        }

        /// <summary>
        /// Default no-op overload for subclasses that set up from a static state.
        /// </summary>
        public virtual void Setup(AbstractElementState staticState, FloorTile tile, ElementTile element)
        {

        }
	}
}
