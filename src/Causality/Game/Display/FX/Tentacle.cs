/*
 * MonoBehaviour that only exposes an anchorPoint Transform field.
 */
using UnityEngine;

namespace Causality.Game.Display.FX
{
    public class Tentacle: MonoBehaviour
    {
        public Transform anchorPoint;

    }

}
