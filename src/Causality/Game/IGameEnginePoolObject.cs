/*
 * Contract for pooled game engine objects that can be released.
 */
using UnityEngine;

namespace Causality.Game
{
    public interface IGameEnginePoolObject
    {
        void Release();
    }
}
