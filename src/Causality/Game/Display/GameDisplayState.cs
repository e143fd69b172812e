/*
 * Tracks the game display as not ready, ready, or complete.
 */
using UnityEngine;

namespace Causality.Game.Display
{
    public enum GameDisplayState
    {
        NotReady,
        Ready,
        Complete
    }
}
