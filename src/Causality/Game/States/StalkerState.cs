/*
 * Captures a moving stalker's grid position, travel direction, facing and death details at a
 * timeslot. Loading reads only the direction, sets facing to match it and leaves the stalker
 * alive. The full constructor sets every field, and Clone copies them onto a fresh state.
 */
using System;
using System.Xml;

using Causality.Game.Elements;

namespace Causality.Game.States
{
    public sealed class StalkerState : AbstractMovingElementState
    {
        public StalkerState(Timeslot slot) : base(slot)
        {
            direction = Direction.Forward;
            facing = direction;
            IsDead = false;
        }
        public StalkerState(StalkerElement element, XmlNode node) : base(element, node)
        {
            // The direction child is required here; a missing or unknown value throws.
            direction = (Direction) Enum.Parse(typeof(Direction), node["direction"].InnerText);
            facing = direction;
            IsDead = false;
        }
        public StalkerState(StalkerElement element, int x, int z, Direction direction, Direction facing, bool isDead, AbstractElement killedBy, float killedSlot, Timeslot timeslot) : base(element, timeslot)
        {
            this.x = x;
            this.z = z;
            this.direction = direction;
            this.facing = facing;
            IsDead = isDead;
            this.killedBy = killedBy;
            this.killedSlot = killedSlot;
        }
        public override AbstractElementState Clone(Timeslot timeslot)
        {
            // Built with the Timeslot constructor and an object initializer, so the initializer
            // values replace that constructor's defaults.
            return new StalkerState(timeslot)
            {
                x = x,
                z = z,
                direction = this.direction,
                facing = this.facing,
                IsDead = this.IsDead,
                killedBy = this.killedBy,
                killedSlot = this.killedSlot,
            };
        }
        public override int GetHashCode()
        {
            return base.GetHashCode();
        }
        public override bool Equals(object obj)
        {
            if(obj is StalkerState)
            {
                var other = obj as StalkerState;
                // killedSlot is copied by Clone but not compared here, so states that differ only
                // in kill slot count as equal.
                return other.x == x && other.z == z
                    && other.direction == this.direction
                    && other.facing == this.facing
                    && other.IsDead == this.IsDead
                    && other.killedBy == this.killedBy;
            }
            return base.Equals(obj);
        }
    }
}
