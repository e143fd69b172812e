/*
 * Adds a jump slot and a jump depth for a teleport entrance to the enabled state. Loading reads
 * the jump slot and leaves depth at -1. The full constructor takes depth from the timeline of the
 * given timeslot, and Clone carries it over unchanged.
 */
using System;

using System.Xml;

using Causality.Game.Elements;

namespace Causality.Game.States
{
    public sealed class TeleportInState : EnabledState
    {
        public TeleportInState(Timeslot timeslot) : base(timeslot)
        {
            enabled = false;
            jumpSlot = 0;
            enabledSlot = -1;
            jumpDepth = -1;
        }
        public TeleportInState(AbstractElement element, XmlNode node) : base(element, node)
        {
            enabled = false;
            // jumpSlot must be present and numeric, otherwise this constructor throws.
            jumpSlot = int.Parse(node["jumpSlot"].InnerText);
            enabledSlot = -1;
            jumpDepth = -1;
        }
        public TeleportInState(AbstractElement element, bool enabled, int jumpSlot, int enabledSlot, Timeslot timeslot) : base(element, enabled, enabledSlot, timeslot)
        {
            this.jumpSlot = jumpSlot;
            // Here timeslot and its timeline must be non-null, unlike the other constructors,
            // which only pass timeslot on.
            this.jumpDepth = timeslot.timeline.depth;
        }

        public int jumpSlot { get; private set; }
        public int jumpDepth { get; private set; }

        public override AbstractElementState Clone(Timeslot timeslot)
        {
            var state = (TeleportInState)Activator.CreateInstance(typeof(TeleportInState), timeslot);
            state.enabled = enabled;
            state.enabledSlot = enabledSlot;
            state.jumpSlot = jumpSlot;
            // The copied depth is the source's, not the depth of the new timeslot's timeline.
            state.jumpDepth = jumpDepth;
            return state;
        }
        public override int GetHashCode()
        {
            return base.GetHashCode();
        }
        public override bool Equals(object obj)
        {
            if (obj is TeleportInState)
            {
                var other = obj as TeleportInState;
                // Equal only when all four fields match.
                return other.enabled == this.enabled
                    && other.jumpSlot == this.jumpSlot
                    && other.enabledSlot == this.enabledSlot
                    && other.jumpDepth == this.jumpDepth;
            }
            return base.Equals(obj);
        }
    }
}
