/*
 * Identifies the active input device, with None for no input.
 */
using UnityEngine;

namespace Causality.IO
{
    public enum InputSource
    {
        None,
        Mouse,
        Keyboard,
        Controller
    }
}
