/*
 * Grid geometry and direction helpers plus per-group colours and symbols. Tiles are kTileSize
 * apart, with column on world x and row on world z. The four directions form one cycle, Forward,
 * Up, Back, Down, whose rotations step by 90 degrees; the next, left, right and opposite helpers
 * move around that cycle, and every direction helper returns its input or a fixed default for
 * values outside the four.
 */
using System;
using UnityEngine;
using Causality;
using Causality.Game.Display;
using Causality.Game.Display.FX;
using Causality.Game.States;
using Causality.IO;
using Causality.Model;
using Causality.Model.Data;

namespace Causality
{
    public static class GameDefs
    {
        public static readonly Vector3 vectorZero = new Vector3(0.0f, 0.0f, 0.0f);
        public static readonly Vector3 vectorOne = new Vector3(1.0f, 1.0f, 1.0f);

        public const int kOrderStatic = 0;
        public const int kOrderFirst = 1;
        public const int kOrderSwitches= 2;
        public const int kOrderPreCharacter = 3;
        public const int kOrderStalker = 4;
        public const int kOrderCharacter = 5;
        public const int kOrderPostCharacter = 6;

        public const float kSwipeDistance = 50;

        public const float kClearTime = 1.5f;

        /// <summary>
        /// World units between tile centres; GetWorldPosition, GetHalfTurnPosition and the level
        /// loader's camera offset all scale by it.
        /// </summary>
        public const float kTileSize = 2f;
        public const float kTileJoinSize = 0.29f;

        public const float kSlotTime = 1f;

        public const float kFloorOffset = -0.18f;
        public const float kConnectionOffset = -0.55f;

        /// <summary>
        /// Example: column 3, row 5 gives (6, y, 10).
        /// </summary>
        public static Vector3 GetWorldPosition(int c, int r, float y = 0)
        {
            return new Vector3(c * kTileSize, y, r * kTileSize);
        }

        /// <summary>
        /// Returns the centre of the tile one step from the character's tile (s.x, s.z) in
        /// direction d, keeping current.y: Forward +1 column, Back -1, Up +1 row, Down -1. With s
        /// at (2, 3) and d Up the result is (4, current.y, 8). Any other direction gives the
        /// character's own tile.
        /// </summary>
        public static Vector3 GetHalfTurnPosition(Direction d, CharacterState s, Vector3 current)
        {
            var cc = s.x;
            var cr = s.z;
            switch (d)
            {
                case Direction.Forward:
                    cc++;
                    break;

                case Direction.Back:
                    cc--;
                    break;

                case Direction.Up:
                    cr++;
                    break;

                case Direction.Down:
                    cr--;
                    break;
            }
            return new Vector3(cc * kTileSize, current.y, cr * kTileSize);
        }

        /// <summary>
        /// Forward faces 0 degrees; Up, Back and Down follow at -90, 180 and 90, and any other
        /// value gives 0.
        /// </summary>
        public static float GetRotation(Direction d)
        {
            switch (d)
            {
                case Direction.Forward:
                    return 0;

                case Direction.Up:
                    return -90;

                case Direction.Back:
                    return 180;

                case Direction.Down:
                    return 90;

                default:
                    return 0;
            }
        }

        /// <summary>
        /// Values other than the four directions come back unchanged.
        /// </summary>
        public static Direction GetOppositeDirection(Direction d)
        {
            switch (d)
            {
                case Direction.Back:
                    return Direction.Forward;

                case Direction.Forward:
                    return Direction.Back;

                case Direction.Up:
                    return Direction.Down;

                case Direction.Down:
                    return Direction.Up;
            }
            return d;
        }

        /// <summary>
        /// Each array is the cycle Forward, Up, Back, Down rotated to start at a different
        /// direction.
        /// </summary>
        static Direction[] _directionsForward = new[] { Direction.Forward, Direction.Up, Direction.Back, Direction.Down };
        static Direction[] _directionsBack = new[] { Direction.Back, Direction.Down, Direction.Forward, Direction.Up };
        static Direction[] _directionsDown = new[] { Direction.Down, Direction.Forward, Direction.Up, Direction.Back };
        static Direction[] _directionsUp = new[] { Direction.Up, Direction.Back, Direction.Down, Direction.Forward };

        /// <summary>
        /// Returns the direction after d in the chosen array, wrapping from the last slot to the
        /// first. Since all four arrays are rotations of the same cycle, the successor is the same
        /// whatever first is, e.g. Back always gives Down, matching GetLeftTurnDirection; first
        /// matters only when d is not in the arrays, where IndexOf gives -1 and the result is first
        /// itself, or Forward for an unlisted first.
        /// </summary>
        public static Direction GetNextDirection(Direction d, Direction first)
        {
            var arr = _directionsForward;
            switch(first)
            {
                case Direction.Down:
                    arr = _directionsDown;
                    break;

                case Direction.Up:
                    arr = _directionsUp;
                    break;

                case Direction.Back:
                    arr = _directionsBack;
                    break;
            }
            var i = Array.IndexOf(arr, d);
            if (i + 1 >= arr.Length)
            {
                i = 0;
            }
            else
            {
                i++;
            }
            return arr[i];
        }

        /// <summary>
        /// One step along the same cycle: each result's GetRotation is 90 lower, mod 360 (Back 180
        /// to Down 90). GetRightTurnDirection undoes it.
        /// </summary>
        public static Direction GetLeftTurnDirection(Direction d)
        {
            switch (d)
            {
                case Direction.Back:
                    return Direction.Down;

                case Direction.Forward:
                    return Direction.Up;

                case Direction.Up:
                    return Direction.Back;

                case Direction.Down:
                    return Direction.Forward;

                default:
                    return d;
            }
        }

        /// <summary>
        /// Inverse of GetLeftTurnDirection; rotation rises by 90 mod 360.
        /// </summary>
        public static Direction GetRightTurnDirection(Direction d)
        {
            switch (d)
            {
                case Direction.Back:
                    return Direction.Up;

                case Direction.Forward:
                    return Direction.Down;

                case Direction.Up:
                    return Direction.Forward;

                case Direction.Down:
                    return Direction.Back;

                default:
                    return d;
            }
        }

        /// <summary>
        /// Any group outside the four gives opaque black.
        /// </summary>
        public static Color GetColorForGroup(CharacterGroup group)
        {
            switch (group)
            {
                case CharacterGroup.Orange:
                    return new Color32(255, 158, 0, 255);

                case CharacterGroup.Purple:
                    return new Color32(190, 74, 226, 255);

                case CharacterGroup.Blue:
                    return new Color32(0, 138, 255, 255);

                case CharacterGroup.Green:
                    return new Color32(0, 177, 39, 255);
            }
            return new Color32(0, 0, 0, 255);
        }

        /// <summary>
        /// Loads the texture from Resources on every call; groups outside the four give null.
        /// </summary>
        public static Texture2D GetSymbolForGroup(CharacterGroup group)
        {
            switch (group)
            {
                case CharacterGroup.Orange:
                    return Resources.Load<Texture2D>(ResourceDefs.kTextures + "symbol_circle");

                case CharacterGroup.Purple:
                    return Resources.Load<Texture2D>(ResourceDefs.kTextures + "symbol_triangle");

                case CharacterGroup.Blue:
                    return Resources.Load<Texture2D>(ResourceDefs.kTextures + "symbol_cross");

                case CharacterGroup.Green:
                    return Resources.Load<Texture2D>(ResourceDefs.kTextures + "symbol_diamond");
            }
            return null;
        }
    }
}
