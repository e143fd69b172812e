/*
 * Base for editor input widgets that expose their value as an untyped object.
 */
using UnityEngine;

namespace Causality.View.Components
{
    public abstract class AbstractUIComponent : MonoBehaviour
    {
        public abstract object GetComponentValue();

        public abstract void SetComponentValue(object v);
    }
}
