/*
 * Moves a stalker over the floor from slot 0 and lets characters look up stalkers by tile. Each
 * slot's movement comes from the previous slot's state and follows direction tiles as a character
 * does, but GetStateAt computes it directly instead of reading it from the slot. Only an enabled
 * death zone or a touched collapsing tile kills a stalker, which then stays where it is.
 * FindStalkerAt reads stalker states from the slot it is given, so they must be stored before
 * characters are evaluated there.
 */
using System.Collections.Generic;
using System.Xml;
using Causality.Game.States;
using Causality.Model.Data;

namespace Causality.Game.Elements
{
    public sealed class StalkerElement : AbstractMovingElement
    {
        private Direction _startFacing;
        
        public StalkerElement(ElementVO vo) : base(vo)
        {
        }

        public StalkerElement() : base(false, GameDefs.kOrderStalker)
        {
        }

        public override void Decode(ElementVO vo, XmlNode node)
        {
            base.Decode(vo, node);

            StalkerState state = GetStaticStateAt(0) as StalkerState;
            _startFacing = state.facing;
        }

        public CharacterMovement GetMovement(Timeline timeline, Timeslot timeSlot)
        {
            // In slot 0 the stalker stays on its start tile; only its direction may be adjusted by
            // GetNextDirection.
            if (timeSlot.slot <= 0)
            {
                FloorTile tile = engine.GetFloorAt(startX, startZ);
                Direction direction = _startFacing;
                GetNextDirection(_startFacing, tile, timeline, timeSlot, ref direction);
                return new CharacterMovement(startX, startZ, startX, startZ, direction, direction, false, true);
            }
            else
            {
                Timeslot prevSlot = timeSlot.prev;
                StalkerState prevState = prevSlot.GetStateForElement(this) as StalkerState;
                FloorTile prevTile = engine.GetFloorAt(prevState.x, prevState.z);

                if (prevTile != null && !prevState.IsDead)
                {
                    bool useMyDir = false;
                    FloorTile nextTile = prevTile;
                    Direction newDirection = prevState.direction;

                    // A direction tile under the previous position takes over the travel direction
                    // from that tile's state in the previous slot.
                    if (prevTile.element is DirectionElement)
                    {
                        DirectionState dirState = prevSlot.GetStateForElement(prevTile.element) as DirectionState;
                        newDirection = dirState.direction;
                        useMyDir = true;
                    }

                    // Only when GetNextDirection reports true does the stalker step to the
                    // neighbour; otherwise it stays put.
                    if (GetNextDirection(newDirection, prevTile, timeline, timeSlot, ref newDirection))
                    {
                        nextTile = prevTile.GetNeighbourAt(newDirection);
                    }

                    Direction newFacing = newDirection;

                    return new CharacterMovement(nextTile.startX, nextTile.startZ, prevState.x, prevState.z, newDirection, newFacing, useMyDir, true);
                }

                // A dead stalker, or one off the floor, keeps its previous position and
                // directions.
                return new CharacterMovement(prevState.x, prevState.z, prevState.x, prevState.z, prevState.direction, prevState.facing, false, true);
            }
        }

        public override AbstractElementState GetStateAt(Timeline timeline, Timeslot timeSlot)
        {
            CharacterMovement movement = GetMovement(timeline, timeSlot);

            if (timeSlot.slot <= 0)
            {
                return new StalkerState(this, movement.x, movement.z, movement.direction, movement.facing, false, null, -1, timeSlot);
            }
            else
            {
                Timeslot prevSlot = timeSlot.prev;
                StalkerState prevState = prevSlot.GetStateForElement(this) as StalkerState;

                // Death carries over from the previous slot, so a dead stalker stays dead.
                bool isDead = prevState.IsDead;
                AbstractElement killedBy = prevState.killedBy;
                float killedSlot = prevState.killedSlot;

                FloorTile tile = engine.GetFloorAt(movement.x, movement.z);

                if (tile != null && !isDead)
                {
                    if (tile.element is DeathZoneElement)
                    {
                        // An enabled death zone kills at slot + .3, so slot 7 gives 7.3. A
                        // collapsing tile touched at least once kills in the slot itself.
                        isDead = (timeSlot.GetStateForElement(tile.element) as EnabledState).enabled;
                        killedBy = isDead ? tile.element : null;
                        killedSlot = isDead ? timeSlot.slot + .3f : -1f;
                    }
                    else if (tile.element is CollapsingTileElement)
                    {
                        isDead = (timeSlot.GetStateForElement(tile.element) as CollapsingTileState).touchCount >= 1;
                        killedBy = isDead ? tile.element : null;
                        killedSlot = isDead ? timeSlot.slot : -1;
                    }

                    return new StalkerState(this, movement.x, movement.z, movement.direction, movement.facing, isDead, killedBy, killedSlot, timeSlot);
                }
                else
                {
                    return new StalkerState(this, prevState.x, prevState.z, prevState.direction, prevState.facing, isDead, killedBy, killedSlot, timeSlot);
                }
            }
        }

		/// <summary>
		/// Returns the first stalker whose state in slot is at (x, z). With a facing given, that
		/// stalker's facing must also be the opposite of it; with NotSet any facing matches.
		/// </summary>
		public static StalkerElement FindStalkerAt(int x, int z, Timeline timeline, Timeslot slot, Direction facing=Direction.NotSet)
		{
			// With no stalkers the type lookup is skipped.
			if (timeline.stalkersCount == 0) return null;
			
			IList<StalkerElement> stalkers = timeline.GetElementsOfType<StalkerElement>();
			for (int i=0, n=stalkers.Count; i<n; ++i)
			{
				StalkerElement stalker = stalkers[i];
                StalkerState state = slot.GetStateForElement(stalker) as StalkerState;

				if (state.x == x && state.z == z)
				{
                    if (facing == Direction.NotSet || facing == GameDefs.GetOppositeDirection(state.facing))
                    {
					    return stalker;
                    }
				}
			}

			return null;
		}
    }
}
