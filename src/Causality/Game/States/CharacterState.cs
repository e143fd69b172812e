/*
 * Holds a character's position, directions, group and outcome flags for one timeslot. It can be
 * built with defaults, read from level XML, or filled from values computed by CharacterElement.
 * Clone copies the fields into a state for another slot, and Equals compares the fields that
 * describe what the character is doing.
 */
using System.Xml;
using Causality.Game.Elements;

namespace Causality.Game.States
{
    public sealed class CharacterState : AbstractMovingElementState
    {
        public Direction halfTurnDirection { get; private set; }
        public CharacterGroup group { get; private set; }
        public bool IsAtExit { get; private set; }
		public bool HasJumped { get; private set; }
		public bool HasSpawned { get; private set; }
        
        /// <summary>
        /// Defaults: facing Forward, Blue group, already spawned, no half turn.
        /// </summary>
        public CharacterState(Timeslot timeslot) : base(timeslot)
        {
            direction = Direction.Forward;
            group = CharacterGroup.Blue;
            facing = direction;
            HasSpawned = true;
            halfTurnDirection = Direction.NotSet;
        }

        public CharacterState(CharacterElement character, XmlNode node) : base(character, node)
        {
            // The direction child is required and must name a Direction value, or Enum.Parse
            // throws; a missing group means Blue.
            direction = (Direction) System.Enum.Parse(typeof (Direction), node["direction"].InnerText);
			group = node["group"] != null ? (CharacterGroup) System.Enum.Parse(typeof(CharacterGroup), node["group"].InnerText) : CharacterGroup.Blue;
            
            facing = direction;
            HasSpawned = true;
            halfTurnDirection = Direction.NotSet;
        }

        public CharacterState(CharacterElement character, int x, int z, Direction direction, Direction facing, Direction halfTurnDirection,
			bool IsDead, bool IsAtExit, bool HasSpawned, bool HasJumped, AbstractElement killedBy, float killedSlot,
			Timeslot timeslot) : base(character, timeslot)
        {
            this.x = x;
            this.z = z;
            this.direction = direction;
            this.facing = facing;
            // The group is taken from the character, not passed in.
            this.group = character.group;

            this.IsDead = IsDead;
            this.IsAtExit = IsAtExit;
			this.HasSpawned = HasSpawned;
			this.HasJumped = HasJumped;
            this.halfTurnDirection = halfTurnDirection;

            this.killedBy = killedBy;
            this.killedSlot = killedSlot;
        }

        public override AbstractElementState Clone(Timeslot timeslot)
        {
            // The copy is bound to the given slot and carries every field over, including half
            // turn and killedSlot.
            return new CharacterState(timeslot)
            {
                direction = direction,
                facing = facing,
                x = x,
                z = z,
                IsDead = IsDead,
                IsAtExit = IsAtExit,
				HasJumped = HasJumped,
				HasSpawned = HasSpawned,
                group = group,
                halfTurnDirection = halfTurnDirection,
                killedBy = killedBy,
                killedSlot = killedSlot
            };
        }

        /// <summary>
        /// The hash ignores the fields that Equals compares. That stays consistent only as long as
        /// base.GetHashCode does not depend on reference identity.
        /// </summary>
        public override int GetHashCode()
        {
            return base.GetHashCode();
        }

        public override bool Equals(object obj)
        {
            if (obj is CharacterState)
            {
                CharacterState other = obj as CharacterState;
				// Equal states match in position, direction, facing, the four flags, group and
				// killer by reference; halfTurnDirection and killedSlot are not compared.
				return other.x == x && other.z == z && other.direction == direction && other.facing == facing &&
					other.IsDead == IsDead && other.IsAtExit == IsAtExit && other.HasJumped == HasJumped &&
					other.HasSpawned == HasSpawned && other.group == group && other.killedBy == killedBy;
            }
            return base.Equals(obj);
        }
    }
}
