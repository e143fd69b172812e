/*
 * Works out where every character moves in one timeslot. CheckMovement asks each character for its
 * intended CharacterMovement and stores it in the slot. When the slot has a predecessor,
 * ResolveMovement then edits those same movement objects in place. It closes tiles that cannot be
 * entered and half-turns characters that aim at the same tile. Characters stopped by a taken tile
 * or caught in a head-on swap try another direction, and the check repeats, up to a fixed depth.
 * The two static probe objects are shared by every call and overwritten before each list lookup.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Causality.Game
{
    public static class CharacterMovementMap
    {
        /// <summary>
        /// Reusable probe for List.IndexOf lookups by coordinates; since TileLog equality looks
        /// only at x and z, setting those two fields finds a logged tile without allocating.
        /// </summary>
        private static TileLog _testTile = new TileLog();
        /// <summary>
        /// Same probe idea, used to find an existing TileTarget group for a tile in the attempted
        /// list.
        /// </summary>
        private static TileTarget _testTarget = new TileTarget();

        /// <summary>
        /// A tile closed or claimed during resolution, remembering the character and movement
        /// behind it so a later collision can inspect that movement.
        /// </summary>
        private class TileLog
        {
            public int x;
            public int z;
            public Elements.CharacterElement character;
            public CharacterMovement movement;

            /// <summary>
            /// The -1, -1 defaults are placeholders; the probe always has its coordinates
            /// overwritten before each lookup.
            /// </summary>
            public TileLog()
            {
                x = -1;
                z = -1;
            }

            /// <summary>
            /// With useCurrent true the log takes the tile the character stands on (cx, cz); with
            /// false it takes the tile it is heading to (x, z).
            /// </summary>
            public TileLog(Elements.CharacterElement c, CharacterMovement cm, bool useCurrent = true)
            {
                x = useCurrent ? cm.cx : cm.x;
                z = useCurrent ? cm.cz : cm.z;
                character = c;
                movement = cm;
            }

            /// <summary>
            /// Equal tiles have equal x and z, so the sum keeps hashing consistent with Equals; (1,
            /// 2) and (2, 1) share a hash but Equals still tells them apart.
            /// </summary>
            public override int GetHashCode()
            {
                return x.GetHashCode() + z.GetHashCode();
            }

            /// <summary>
            /// Two logs match when they name the same tile, whatever character or movement they
            /// hold, which is what lets IndexOf find the occupant of a tile.
            /// </summary>
            public override bool Equals(object obj)
            {
                if (obj is TileLog)
                {
                    var t = obj as TileLog;
                    return x == t.x && z == t.z;
                }
                return false;
            }
        }

        /// <summary>
        /// Groups every character whose target is one tile, so a tile wanted by more than one
        /// character can be found once all targets are gathered.
        /// </summary>
        private class TileTarget
        {
            public int x;
            public int z;
            public List<Elements.CharacterElement> characters;

            /// <summary>
            /// Used only for the static probe, whose characters list stays null.
            /// </summary>
            public TileTarget()
            {
            }

            /// <summary>
            /// Starts the group with the first character found aiming at the tile; later ones are
            /// appended in ResolveMovement.
            /// </summary>
            public TileTarget(int x, int z, Elements.CharacterElement c)
            {
                this.x = x;
                this.z = z;
                characters = new List<Elements.CharacterElement>();
                characters.Add(c);
            }

            public override int GetHashCode()
            {
                return x.GetHashCode() + z.GetHashCode();
            }

            public override bool Equals(object obj)
            {
                if (obj is TileTarget)
                {
                    var t = obj as TileTarget;
                    return x == t.x && z == t.z;
                }
                return false;
            }
        }

        /// <summary>
        /// Timeline.Calculate calls this once per slot. The first slot has no prev, so its
        /// movements are stored but never resolved. Characters go into a fresh list because
        /// ResolveMovement removes entries as characters are settled.
        /// </summary>
        public static void CheckMovement(GameEngine engine, Timeline timeline, Timeslot slot)
        {
            Timeslot lastSlot = slot.prev;
            var allCharacters = timeline.characters;

            var charactersLeft = new List<Elements.CharacterElement>();

            for (int i = 0, n = timeline.charactersCount; i < n; i++)
            {
                var character = allCharacters[i];
                var movement = character.GetMovement(timeline, slot);
                slot.AddMovement(character, movement);

                charactersLeft.Add(character);
            }

            if (lastSlot != null)
                ResolveMovement(engine, slot, lastSlot, charactersLeft, new List<TileLog>());
        }

        /// <summary>
        /// Each pass works on the characters not yet settled. filled holds tiles nobody may enter
        /// and is carried into the next pass, so tiles closed in one pass stay closed. depth counts
        /// passes; at 4 an error is logged and the movements are left as they are.
        /// </summary>
        private static void ResolveMovement(GameEngine engine, Timeslot slot, Timeslot lastSlot, List<Elements.CharacterElement> characters, List<TileLog> filled, int depth = 0)
        {
            if (depth == 4)
            {
                Debug.LogError("OVERFLOW");
                return;
            }

            // attempted groups characters by target tile, fullCheck lists every character's
            // current tile, and canBlock lists current tiles of characters that have nowhere to
            // go.
            var attempted = new List<TileTarget>();
            var fullCheck = new List<TileLog>();
            var canBlock = new List<TileLog>();

            for (int j = characters.Count - 1; j >= 0; j--)
            {
                var character = characters[j];
                var movement = slot.GetMovementForCharacter(character);
                if (movement.locked)
                {
                    // A locked character keeps its tile, so that tile is closed to others.
                    filled.Add(new TileLog(character, movement, true));
                }
                fullCheck.Add(new TileLog(character, movement, true));
            }

            for (int j = characters.Count - 1; j >= 0; j--)
            {
                var character = characters[j];
                var movement = slot.GetMovementForCharacter(character);
                // A character that can block and has no free neighbour, judged against everyone's
                // current tile, stays put, so its tile counts as blocked. Example: a character in
                // a dead end whose only neighbour is occupied.
                if (movement.canBlock && !TestCanMove(movement, engine, slot, fullCheck))
                {
                    canBlock.Add(new TileLog(character, movement, true));
                }
            }

            for (int j = characters.Count - 1; j >= 0; j--)
            {
                var character = characters[j];
                var movement = slot.GetMovementForCharacter(character);

                var state = lastSlot.GetStateForElement(character) as States.CharacterState;
                // Only living, spawned characters that have not jumped or reached the exit take
                // part. The state is read from the previous slot because, when called from
                // Timeline.Calculate, the current slot has no character states yet.
                if (state.IsDead == false && state.HasSpawned && state.HasJumped == false && state.IsAtExit == false)
                {
                    _testTile.x = movement.x;
                    _testTile.z = movement.z;
                    // Characters aiming at a closed tile are left out of the grouping but stay in
                    // the list for the occupancy and swap checks below.
                    if (filled.IndexOf(_testTile) == -1 && canBlock.IndexOf(_testTile) == -1)
                    {
                        _testTarget.x = movement.x;
                        _testTarget.z = movement.z;
                        var index = attempted.IndexOf(_testTarget);
                        if (index > -1)
                        {
                            var target = attempted[index];
                            target.characters.Add(character);
                        }
                        else
                        {
                            attempted.Add(new TileTarget(movement.x, movement.z, character));
                        }
                    }
                }
                else
                {
                    // A character at the exit keeps its target tile closed; every character
                    // failing the test above leaves the list, so later passes ignore it.
                    if (state.IsAtExit)
                    {
                        filled.Add(new TileLog(character, movement, false));
                    }
                    // Removing while walking backwards keeps the lower indexes still to visit
                    // valid.
                    characters.Remove(character);
                }
            }

            var n = attempted.Count;
            for (int j = 0; j < n; j++)
            {
                var target = attempted[j];
                // Two or more characters chose the same tile, so each turns back instead of
                // entering it. Example: A at (0,0) and B at (2,0) both aiming at (1,0) both
                // half-turn, closing (0,0) and (2,0).
                if (target.characters.Count > 1)
                {
                    for (int k = 0, m = target.characters.Count; k < m; k++)
                    {
                        var character = target.characters[k];
                        var movement = slot.GetMovementForCharacter(character);
                        movement.HalfTurn(target.x, target.z);
                        // After HalfTurn the target equals the current tile, so this logs the tile
                        // the character stays on.
                        filled.Add(new TileLog(character, movement, false));
                        characters.Remove(character);
                    }
                }
            }

            // Working copy: tiles claimed below count for this pass only, while filled alone goes
            // on to the next pass.
            var newFilled = new List<TileLog>(filled);

            bool retry = false;
            n = characters.Count;
            for (int j = 0; j < n; j++)
            {
                var character = characters[j];
                var movement = slot.GetMovementForCharacter(character);

                _testTile.x = movement.x;
                _testTile.z = movement.z;

                // newFilled also holds current tiles of characters handled earlier in this loop,
                // so a hit means this character heads into a tile someone else holds.
                var index = newFilled.IndexOf(_testTile);
                if (index > -1)
                {
                    var target = newFilled[index];
                    // In a head-on meeting, where the occupant moves opposite to this character,
                    // both try a new direction; otherwise only the newcomer gives way. Example: A
                    // at (0,0) moving Forward to (1,0) is logged at (0,0); B at (1,0) moving Back
                    // to (0,0) then hits A and both switch.
                    if (TestForOverlap(target.movement, movement))
                    {
                        if (SwitchDirection(target.movement, engine, slot, newFilled)) retry = true;
                        if (SwitchDirection(movement, engine, slot, newFilled)) retry = true;
                    }
                    else if (SwitchDirection(movement, engine, slot, newFilled)) retry = true;
                }
                else
                {
                    // The tile logged is the character's current one, not its target, which is
                    // what lets a later character heading here be recognised as a swap.
                    newFilled.Add(new TileLog(character, movement, true));
                }
            }

            // Any changed direction can create new conflicts, so another pass runs on the
            // remaining characters.
            if (retry)
            {
                ResolveMovement(engine, slot, lastSlot, characters, filled, depth + 1);
            }
        }

        /// <summary>
        /// Tries to give a character a free direction from its current floor tile, changing its
        /// movement on success; returns true only if the direction changed.
        /// </summary>
        private static bool SwitchDirection(CharacterMovement movement, GameEngine engine, Timeslot slot, List<TileLog> filled)
        {
            // Locked characters cannot change course, and a half-turned character has already
            // given up its move.
            if (movement.locked || movement.halfTurnDirection != Direction.NotSet) return false;

            // NOTE: We MUST check all other directions before we return
            // false, as the character may become trapped if we do not

            var floor = engine.GetFloorAt(movement.cx, movement.cz);

            // try and move in opposite direction
            if (TestDirection(movement, GameDefs.GetOppositeDirection(movement.direction), floor, slot, filled))
                return true;

            // try and turn
            if (TestDirection(movement, GameDefs.GetRightTurnDirection(movement.direction), floor, slot, filled))
                return true;

            // Order of preference: reverse, then a right turn, then a left turn.
            if (TestDirection(movement, GameDefs.GetLeftTurnDirection(movement.direction), floor, slot, filled))
                return true;

            // All three failed, so the movement keeps its old direction and target.
            return false;
        }

        /// <summary>
        /// A direction is usable when the current tile has a neighbour that way, that neighbour
        /// accepts entry from d in this slot, and its start tile is not in filled. With
        /// setDirection false it only tests.
        /// </summary>
        private static bool TestDirection(CharacterMovement cm, Direction d, Elements.FloorTile current, Timeslot slot, List<TileLog> filled, bool setDirection = true)
        {
            if (current.HasNeighbourAt(d))
            {
                var testFloor = current.GetNeighbourAt(d);
                _testTile.x = testFloor.startX;
                _testTile.z = testFloor.startZ;
                if (testFloor.CanMoveTo(d, slot) && filled.IndexOf(_testTile) == -1)
                {
                    // move to it
                    if (setDirection) cm.SetDirection(d, testFloor);
                    return true;
                }
                return false;
            }
            return false;
        }

        /// <summary>
        /// True when cm2 moves straight against cm1. For a half-turned cm1 its half-turn direction
        /// counts, since its direction now points away; e.g. cm1 half-turned toward Forward and cm2
        /// moving Back gives true.
        /// </summary>
        private static bool TestForOverlap(CharacterMovement cm1, CharacterMovement cm2)
        {
            if (cm1.halfTurnDirection != Direction.NotSet)
            {
                return GameDefs.GetOppositeDirection(cm1.halfTurnDirection) == cm2.direction;
            }
            return GameDefs.GetOppositeDirection(cm1.direction) == cm2.direction;
        }

        /// <summary>
        /// Read-only check of all four neighbours; true as soon as one is free.
        /// </summary>
        private static bool TestCanMove(CharacterMovement cm, GameEngine engine, Timeslot slot, List<TileLog> filled)
        {
            var floor = engine.GetFloorAt(cm.cx, cm.cz);

            if (TestDirection(cm, Direction.Up, floor, slot, filled, false))
                return true;

            if (TestDirection(cm, Direction.Down, floor, slot, filled, false))
                return true;

            if (TestDirection(cm, Direction.Forward, floor, slot, filled, false))
                return true;

            if (TestDirection(cm, Direction.Back, floor, slot, filled, false))
                return true;

            return false;
        }
    }

    /// <summary>
    /// One character's move for a slot: (cx, cz) is the tile it is on and (x, z) the tile it is
    /// heading to. Resolution changes these objects in place, and HalfTurn and SetDirection set
    /// direction and facing together.
    /// </summary>
    public class CharacterMovement
    {
        public Direction direction;
        public Direction facing;
        /// <summary>
        /// NotSet unless HalfTurn has run; SwitchDirection and TestForOverlap read it.
        /// </summary>
        public Direction halfTurnDirection;
        public bool locked;
        public bool canBlock;

        public CharacterMovement(int x, int z, int cx, int cz, Direction direction, Direction facing, bool locked = false, bool canBlock = true)
        {
            this.x = x;
            this.z = z;
            this.cx = cx;
            this.cz = cz;
            this.direction = direction;
            this.facing = facing;
            this.locked = locked;
            this.halfTurnDirection = Direction.NotSet;
            this.canBlock = canBlock;
        }

        public int x { get; private set; }

        public int z { get; private set; }

        public int cx { get; private set; }

        public int cz { get; private set; }

        /// <summary>
        /// Cancels a move into (tx, tz), leaving the character on its own tile facing away. The x
        /// axis is checked first: from (2, 3) toward (3, 3) the half-turn direction is Forward, the
        /// target becomes (2, 3) and facing and direction become Back. A target equal to the
        /// current tile changes nothing.
        /// </summary>
        public void HalfTurn(int tx, int tz)
        {
            Direction d = Direction.NotSet;
            if (tx > cx) d = Direction.Forward;
            else if (tx < cx) d = Direction.Back;
            else if (tz > cz) d = Direction.Up;
            else if (tz < cz) d = Direction.Down;

            if (d != Direction.NotSet)
            {
                x = cx;
                z = cz;
                halfTurnDirection = d;
                facing = GameDefs.GetOppositeDirection(d);
                direction = facing;
            }
        }

        /// <summary>
        /// Points the move at the start tile of next; the current tile is unchanged.
        /// </summary>
        public void SetDirection(Direction d, Elements.FloorTile next)
        {
            direction = d;
            facing = d;
            x = next.startX;
            z = next.startZ;
        }

        /// <summary>
        /// The constructor sets halfTurnDirection to NotSet, so a half-turn is not carried into the
        /// copy.
        /// </summary>
        public CharacterMovement Clone()
        {
            return new CharacterMovement(x, z, cx, cz, direction, facing, locked, canBlock);
        }
    }
}
