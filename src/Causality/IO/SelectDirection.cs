/*
 * The four directions in which a UI selection can move.
 */
using UnityEngine;

namespace Causality.IO
{
    public enum SelectDirection
    {
        Up,
        Down,
        Left,
        Right
    }
}
