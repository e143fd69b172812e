/*
 * Lists four movement directions, plus a trailing NotSet value.
 */
using UnityEngine;

namespace Causality
{
    public enum Direction
    {
        Up,
        Forward,
        Down,
        Back,
        NotSet,
    }
}
