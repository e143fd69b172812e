/*
 * Constants for the level editor: a 50 by 50 grid, its half sizes, and the level file location.
 */
using UnityEngine;

namespace Causality
{
    public static class LevelEditorDefs
    {
        public const int kGridCols = 50;
        public const int kGridRows = 50;

        /// <summary>
        /// Integer division, so 50 gives 25.
        /// </summary>
        public const int kGridCols2 = kGridCols / 2;

        public const int kGridRows2 = kGridRows / 2;

        /// <summary>
        /// Editor levels path
        /// </summary>
        public const string kEditorLevelsPath = "/Resources/Data/Levels/";

        /// <summary>
        /// Stored without a leading dot.
        /// </summary>
        public const string kLevelExtension = "xml";
    }
}
