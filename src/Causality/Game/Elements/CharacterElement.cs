/*
 * Works out, one timeslot at a time, where a player character stands and what has happened to it,
 * each slot built from the character's state in the previous slot. GetMovement plans the step and
 * honours direction tiles. GetStateAt reads that step back through the slot's
 * GetMovementForCharacter, which returns only what AddMovement stored, so the movement must be in
 * the slot first. The new state then settles deaths by stalkers, death zones and collapsing tiles,
 * arrival at a matching exit, and teleporting. A second constructor builds the copy that appears
 * after a time jump.
 */
using System.Xml;
using Causality.Game.States;
using Causality.Model.Data;

namespace Causality.Game.Elements
{
    public sealed class CharacterElement : AbstractMovingElement
    {
        public TimeJump jump { get; private set; }
		public CharacterGroup group { get; private set; }
        public CharacterElement parent { get; private set; }
        public string characterID { get; private set; }

        /// <summary>
        /// Slot in which the character appears. It stays 0 for characters read from the level. A
        /// time-jump copy takes the jump's slot and stands unspawned on its start tile until then.
        /// </summary>
        private int _spawnSlot;
        private Direction _startFacing;
        
        //--------------------------------------------------------------------

        public CharacterElement(ElementVO vo) : base(vo)
        {
        }

        /// <summary>
        /// Builds the copy of jump.character that enters at the jump's destination tile. It shares
        /// the parent's data, static states and group, and gets the parent's ID plus "_0", so a
        /// copy of a copy ends in "_0_0".
        /// </summary>
        public CharacterElement(int id, TimeJump jump) : base(false, GameDefs.kOrderCharacter)
        {
            this.id = id;
            this.jump = jump;

            parent = jump.character;

            startX = jump.to.startX;
            startZ = jump.to.startZ;

            vo = parent.vo;
            staticStates = parent.staticStates;
            group = parent.group;

            characterID = parent.characterID + "_0";
            
            _spawnSlot = jump.jumpSlot;
            _startFacing = (jump.slot.GetStateForElement(jump.character) as CharacterState).facing;

            Setup(parent.engine);
        }

        public CharacterElement() : base(false, GameDefs.kOrderCharacter)
        {
            _spawnSlot = 0;
            jump = null;
        }

        //--------------------------------------------------------------------
        
        public override void Decode(ElementVO vo, XmlNode node)
        {
            base.Decode(vo, node);
            
            CharacterState state = GetStaticStateAt(0) as CharacterState;
            
			group = state.group;
            characterID = id.ToString();
            _startFacing = state.facing;
        }

        //--------------------------------------------------------------------

        public CharacterMovement GetMovement(Timeline timeline, Timeslot timeSlot)
        {
            // Up to the spawn slot the character does not move; only the direction it faces may be
            // adjusted by GetNextDirection.
            if (timeSlot.slot <= _spawnSlot)
            {
                FloorTile tile = engine.GetFloorAt(startX, startZ);
                Direction direction = _startFacing;
                GetNextDirection(_startFacing, tile, timeline, timeSlot, ref direction);
                return new CharacterMovement(startX, startZ, startX, startZ, direction, direction, false, false);
            }
            else
            {
                Timeslot prevSlot = timeSlot.prev;
                CharacterState prevState = prevSlot.GetStateForElement(this) as CharacterState;
                FloorTile prevTile = engine.GetFloorAt(prevState.x, prevState.z);

                // Only a spawned, living character on the floor that has not exited or jumped
                // moves; otherwise the fallback below keeps it in place.
                if (prevTile != null &&
                    !prevState.IsDead && !prevState.IsAtExit && !prevState.HasJumped && prevState.HasSpawned)
                {
                    bool useMyDir = false;
                    FloorTile nextTile = prevTile;
                    Direction newDirection = prevState.direction;

                    // A direction tile under the previous position replaces the travel direction
                    // with that tile's direction in the previous slot.
                    if (prevTile.element is DirectionElement)
                    {
                        DirectionState dirState = prevSlot.GetStateForElement(prevTile.element) as DirectionState;
                        newDirection = dirState.direction;
                        useMyDir = true;
                    }

                    // Only when GetNextDirection reports true does the character step to the
                    // neighbour; otherwise it stays on the previous tile.
                    if (GetNextDirection(newDirection, prevTile, timeline, timeSlot, ref newDirection))
                    {
                        nextTile = prevTile.GetNeighbourAt(newDirection);
                    }

                    Direction newFacing = newDirection;

                    return new CharacterMovement(nextTile.startX, nextTile.startZ, prevState.x, prevState.z, newDirection, newFacing, useMyDir, true);
                }

                // Standing still, the final flag stays true for any spawned, living, unjumped
                // character, including one already at an exit.
                return new CharacterMovement(prevState.x, prevState.z, prevState.x, prevState.z, prevState.direction, prevState.facing,
                    false, !prevState.IsDead && !prevState.HasJumped && prevState.HasSpawned);
            }
        }

        public override AbstractElementState GetStateAt(Timeline timeline, Timeslot timeSlot)
        {
            CharacterMovement movement = timeSlot.GetMovementForCharacter(this);

            if (timeSlot.slot <= _spawnSlot)
            {
                bool isDead = false;
                AbstractElement killedBy = null;
                float killedSlot = -1;

                // Only in the spawn slot itself can a stalker on the start tile kill the
                // character; for spawn slot 6 the death is timed at 6.95.
                if (timeSlot.slot == _spawnSlot)
                {
                    float deathInterval = .95f;

                    StalkerElement stalker = StalkerElement.FindStalkerAt(movement.x, movement.z, timeline, timeSlot);
                    if (stalker != null)
                    {
                        isDead = true;
                        killedBy = stalker;
                        killedSlot = timeSlot.slot + deathInterval;
                    }
                }

                return new CharacterState(this,
                    movement.x, movement.z,
                    movement.direction, movement.facing, Direction.NotSet,
                    isDead, false, timeSlot.slot >= _spawnSlot, false, killedBy, killedSlot,
                    timeSlot);
            }
            else
            {
                Timeslot prevSlot = timeSlot.prev;
                CharacterState prevState = prevSlot.GetStateForElement(this) as CharacterState;

                // Outcome flags carry over from the previous slot, so death, exit and jump are
                // permanent once set.
                bool isDead = prevState.IsDead;
                bool isAtExit = prevState.IsAtExit;
                bool hasSpawned = prevState.HasSpawned;
                bool hasJumped = prevState.HasJumped;
                AbstractElement killedBy = prevState.killedBy;
                float killedSlot = prevState.killedSlot;

                FloorTile tile = engine.GetFloorAt(movement.x, movement.z);

                if (tile != null && !isDead && !isAtExit && !hasJumped && hasSpawned)
                {
                    // A stalker on the target tile kills at slot + .95. Failing that, a stalker on
                    // the tile being left, facing opposite to this character's new facing, kills
                    // at slot + .4. In slot 5 these give 5.95 and 5.4.
                    float deathInterval = .95f;
					StalkerElement stalker = StalkerElement.FindStalkerAt(movement.x, movement.z, timeline, timeSlot);
					if (stalker == null)
					{
                        stalker = StalkerElement.FindStalkerAt(prevState.x, prevState.z, timeline, timeSlot, movement.facing);
                        if (stalker != null)
                        {
                            deathInterval = .4f; // Ew a switch head on kill! Avoid the intersection!
                        }
                    }

					// The checks exclude each other and a stalker comes first; exits, death zones,
					// collapsing tiles and teleports count only when no stalker struck.
					if (stalker != null)
                    {
                        isDead = true;
                        killedBy = stalker;
                        killedSlot = timeSlot.slot + deathInterval;
                    }
                    else if (tile.element is ExitElement)
                    {
						ExitElement exit = tile.element as ExitElement;
						if (exit.group == group)
						{
							isAtExit = true;
						}
					}
                    else if (tile.element is DeathZoneElement)
                    {
                        // An enabled death zone kills at slot + .3.
                        isDead = (timeSlot.GetStateForElement(tile.element) as EnabledState).enabled;
                        killedBy = isDead ? tile.element : null;
                        killedSlot = isDead ? timeSlot.slot + .3f : -1f;
                    }
                    else if (tile.element is CollapsingTileElement)
                    {
                        // A collapsing tile kills with no delay once a moving element has stood on
                        // it in an earlier slot.
                        isDead = (timeSlot.GetStateForElement(tile.element) as CollapsingTileState).touchCount >= 1;
                        killedBy = isDead ? tile.element : null;
                        killedSlot = isDead ? timeSlot.slot : -1;
                    }
                    else if (tile.element is TeleportInElement)
                    {
                        // In the last slot there is no following slot, and hasJumped keeps its
                        // earlier value.
                        if (timeSlot.next != null)
                        {
                            hasJumped = !(timeSlot.GetStateForElement(tile.element) as TeleportInState).enabled;
                        }
                    }

                    return new CharacterState(this, 
						movement.x, movement.z,
						movement.direction, movement.facing, movement.halfTurnDirection,
						isDead, isAtExit, hasSpawned, hasJumped, killedBy, killedSlot,
						timeSlot);
                }
                else
                {
                    // A character that cannot act keeps its previous position and flags; only the
                    // half-turn direction is reset.
                    return new CharacterState(this,
						prevState.x, prevState.z,
						prevState.direction, prevState.facing, Direction.NotSet, 
						prevState.IsDead, prevState.IsAtExit, prevState.HasSpawned, prevState.HasJumped, 
						prevState.killedBy, killedSlot, timeSlot);
                }
            }
        }
    }
}
