/*
 * Counts touches on a collapsing tile one slot behind. Each slot's count is the previous slot's
 * count plus one if any moving element, dead or alive, stood on the tile in the previous slot.
 * Counting stops at 2, when the tile has collapsed.
 */
using System.Collections.Generic;
using Causality.Game.States;
using Causality.Model.Data;

namespace Causality.Game.Elements
{
    public sealed class CollapsingTileElement : AbstractElement
    {
        public CollapsingTileElement(ElementVO vo) : base(vo)
        {
        }

        public CollapsingTileElement() : base(false, GameDefs.kOrderPreCharacter)
        {
        }

        public override AbstractElementState GetStateAt(Timeline timeline, Timeslot timeSlot)
        {
            Timeslot prevslot = timeSlot.prev;

            // The first slot takes its count from the static state.
            if (prevslot == null)
            {
                CollapsingTileState collapsingTile = GetStaticStateAt(0) as CollapsingTileState;
                return new CollapsingTileState(this, collapsingTile.touchCount, timeSlot);
            }

            CollapsingTileState prevState = prevslot.GetStateForElement(this) as CollapsingTileState;

            if (!prevState.HasCollapsed)
            {
                var collided = false;

                IList<AbstractMovingElement> movingElements = timeline.GetElementsOfType<AbstractMovingElement>();
                for (int i = 0, n = movingElements.Count; i < n; ++i)
                {
                    AbstractMovingElement movingItem = movingElements[i];
                    AbstractMovingElementState state = prevslot.GetStateForElement(movingItem) as AbstractMovingElementState;
                    if (state != null && state.x == this.startX && state.z == this.startZ)
                    {
                        collided = true;
                        break;
                    }
                }

                // Example: an element on the tile in slots 3 and 4 gives a count of 1 in slot 4
                // and 2 in slot 5.
                return new CollapsingTileState(this, collided ? prevState.touchCount + 1 : prevState.touchCount, timeSlot);
            }

            return new CollapsingTileState(this, prevState.touchCount, timeSlot);
        }
    }
}
