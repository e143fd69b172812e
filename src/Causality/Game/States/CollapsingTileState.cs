/*
 * Holds a collapsing tile's touch count for one slot; the tile counts as collapsed from two
 * touches on. Read from XML, the count always starts at 0.
 */
using System;
using System.Xml;
using Causality.Game.Elements;

namespace Causality.Game.States
{
    public sealed class CollapsingTileState : AbstractElementState
    {
        public int touchCount { get; private set; }

        public CollapsingTileState(Timeslot timeslot) : base(timeslot)
        {
            touchCount = 0;
        }

        public CollapsingTileState(CollapsingTileElement tile, XmlNode node) : base(tile, node)
        {
            touchCount = 0;
        }

        public CollapsingTileState(CollapsingTileElement tile, int touchCount, Timeslot timeslot) : base(tile, timeslot)
        {
            this.touchCount = touchCount;
        }

        public override AbstractElementState Clone(Timeslot timeslot)
        {
            // The copy is made through the timeslot constructor and takes over only the count.
            CollapsingTileState state = (CollapsingTileState)Activator.CreateInstance(typeof(CollapsingTileState), new object[] { timeslot });
            state.touchCount = touchCount;
            return state;
        }

        public bool HasCollapsed
        {
            get { return touchCount >= 2; }
        }
    }
}
