namespace Causality.Game
{
    using System.Collections.Generic;
    using Elements;

    public sealed class FloorTileList : List<FloorTile>
    {
        private FloorTile _testTile;

        public FloorTileList() : base()
        {
            _testTile = new FloorTile();
        }

        /// <summary>
        /// Returns a FloorTile at the specified coordinates.
        /// </summary>
        /// <returns>Null on failure.</returns>
        public FloorTile GetFloorAt(int x, int z)
        {
            // Reuses one probe tile, whose position decides equality, so the lookup allocates
            // nothing.
            _testTile.SetPosition(x, z);
            int index = IndexOf(_testTile);
            return index < 0 ? null : this[index];
        }
    }
}
