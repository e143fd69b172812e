/*
 * Stores a direction pad's direction and lock flag for one timeslot, with firstDirection and
 * startDirection carried unchanged from state to state. The XML constructor sets the level's
 * starting values, and the constructor taking a last state copies the two carried fields from it.
 * Clone copies all four fields onto a new state for another timeslot.
 */
using System;

using System.Xml;

using Causality.Game.Elements;

namespace Causality.Game.States
{
    public sealed class DirectionState : AbstractElementState
    {
        public DirectionState(Timeslot timeslot) : base(timeslot)
        {
            direction = Direction.Forward;
            firstDirection = Direction.NotSet;
            startDirection = direction;
            IsLocked = false;
        }
        public DirectionState(DirectionElement pad, XmlNode node) : base(pad, node)
        {
            // Any failure here falls back to Forward, whether the direction child is missing or
            // its text names no Direction.
            try
            {
                direction = (Direction) Enum.Parse(typeof(Direction), node["direction"].InnerText);
            } catch
            {
                direction = Direction.Forward;
            }
            startDirection = direction;
            IsLocked = node["IsLocked"] != null ? bool.Parse(node["IsLocked"].InnerText) : false;
            // Unlike direction, a firstDirection child that is present but cannot be parsed
            // throws.
            if (node["firstDirection"] != null)
                firstDirection = (Direction)Enum.Parse(typeof(Direction), node["firstDirection"].InnerText);
            else
                firstDirection = Direction.NotSet;
        }
        public DirectionState(DirectionElement pad, Direction direction, DirectionState lastState, bool isLocked, Timeslot timeslot) : base(pad, timeslot)
        {
            this.direction = direction;
            // lastState must not be null; only direction and IsLocked change from the previous
            // state.
            firstDirection = lastState.firstDirection;
            startDirection = lastState.startDirection;
            IsLocked = isLocked;
        }

        public Direction direction { get; private set; }
        public Direction firstDirection { get; private set; }
        public Direction startDirection { get; private set; }

        public bool IsLocked { get; private set; }

        public override AbstractElementState Clone(Timeslot timeslot)
        {
            var state = (DirectionState)Activator.CreateInstance(typeof(DirectionState), timeslot);
            state.direction = direction;
            state.startDirection = startDirection;
            state.firstDirection = firstDirection;
            state.IsLocked = IsLocked;
            return state;
        }
        public override int GetHashCode()
        {
            return base.GetHashCode();
        }
        public override bool Equals(object obj)
        {
            if(obj is DirectionState)
            {
                var other = obj as DirectionState;
                // Two states match only when all four fields match; objects of other types go to
                // base.Equals.
                return other.direction == this.direction
                    && other.startDirection == this.startDirection
                    && other.firstDirection == this.firstDirection
                    && other.IsLocked == this.IsLocked;
            }
            return base.Equals(obj);
        }
    }
}
