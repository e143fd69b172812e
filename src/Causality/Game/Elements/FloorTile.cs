/*
 * Represents one floor cell of the level grid: its position, four connection flags and four
 * neighbour links, both indexed by the integer value of Direction, plus the element placed on the
 * cell. Tiles keep no state of their own per slot. CanMoveTo joins the neighbour link with the
 * slot's state of a door or collapsing tile on the cell.
 */
using Causality.Game.States;
using Causality.Model.Data;
using UnityEngine;

namespace Causality.Game.Elements
{
    public sealed class FloorTile : AbstractElement
    {
        public bool[] connections { get; private set; }
        public FloorTile[] neighbours { get; private set; }
        public AbstractElement element { get; set; }

        public FloorTile(ElementVO vo) : base(vo)
        {
        }

        public FloorTile() : base(true, GameDefs.kOrderStatic)
        {
            connections = new bool[4];
            neighbours = new FloorTile[4];
        }
		
        /// <summary>
        /// A connection flag is true only for the value 1; any other number means no connection.
        /// </summary>
        public FloorTile(int x, int z, int c0, int c1, int c2, int c3) : base(true, GameDefs.kOrderStatic)
        {
            SetPosition(x, z);

            connections = new bool[] { c0 == 1, c1 == 1, c2 == 1, c3 == 1 };
            neighbours = new FloorTile[4];
        }

        public void SetPosition(int x, int z)
        {
            startX = x;
            startZ = z;
        }

        /// <summary>
        /// Tiles are equal by position alone. The hash adds the coordinates, so (1, 2) and (2, 1)
        /// share a hash but still differ under Equals.
        /// </summary>
        public override int GetHashCode()
        {
            return startX.GetHashCode() + startZ.GetHashCode();
        }

        public override bool Equals(object obj)
        {
            if (obj is FloorTile)
            {
                FloorTile other = obj as FloorTile;
                return other.startX == startX && other.startZ == startZ;
            }
            return base.Equals(obj);
        }

        public bool CanMoveTo(Direction from, Timeslot slot)
        {
            // A mover travelling in direction from enters this tile from the opposite side, so
            // that side must have a neighbour.
            Direction realFrom = GameDefs.GetOppositeDirection(from);
            
            if (!HasNeighbourAt(realFrom))
            {
                return false;
            }
            else if (element is DoorElement)
            {
                // A door admits only while it is open in this slot, and a collapsing tile only
                // until it has collapsed at two touches; any other tile admits.
                DoorState state = slot.GetStateForElement(this.element) as DoorState;
                return state.open;
            }
            else if (element is CollapsingTileElement)
            {
                CollapsingTileState state = slot.GetStateForElement(this.element) as CollapsingTileState;
                return !state.HasCollapsed;
            }
            return true;
        }

        public bool CanMoveFrom(Direction from, Timeslot slot)
        {
            return true;
        }

        /// <summary>
        /// There is no range check here: a Direction value outside 0 to 3 throws, whereas the
        /// neighbour methods below return null or do nothing.
        /// </summary>
        public bool HasConnectionAt(Direction connection)
        {
            return connections[(int)connection];
        }

        public bool HasNeighbourAt(Direction connection)
        {
            return GetNeighbourAt(connection) != null;
        }

        public FloorTile GetNeighbourAt(Direction connection)
        {
            int index = (int)connection;
            if (index < 0 || index >= neighbours.Length) return null;
            return neighbours[index];
        }

        public void SetNeighbourAt(Direction connection, FloorTile tile)
        {
            int index = (int)connection;
            if (index < 0 || index >= neighbours.Length) return;
            neighbours[index] = tile;
        }

        public override AbstractElementState GetStateAt(Timeline timeline, Timeslot timeSlot)
        {
            return null;
        }
    }
}
