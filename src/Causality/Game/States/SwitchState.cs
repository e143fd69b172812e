/*
 * Extends the enabled state of a switch with an IsToggle flag. A loaded switch always starts
 * disabled with no slot, and Clone and Equals cover the inherited pair plus IsToggle.
 */
using System;

using System.Xml;

using Causality.Game.Elements;

namespace Causality.Game.States
{
    public sealed class SwitchState : EnabledState
    {
        public SwitchState(Timeslot timeSlot) : base(timeSlot)
        {
            IsToggle = false;
        }
        public SwitchState(AbstractElement element, XmlNode node) : base(element, node)
        {
            // These reset what the base constructor read from the enabled child, so a saved
            // enabled value has no effect on a switch.
            enabled = false;
            enabledSlot = -1;

            // A missing IsToggle means false; if present, its text must parse as a bool.
            IsToggle = node["IsToggle"] != null ? bool.Parse(node["IsToggle"].InnerText) : false;
        }
        public SwitchState(AbstractElement element, bool enabled, int enabledSlot, bool isToggle, Timeslot timeslot) : base(element, enabled, enabledSlot, timeslot)
        {
            IsToggle = isToggle;
        }

        public bool IsToggle { get; private set; }

        public override AbstractElementState Clone(Timeslot timeslot)
        {
            var state = (SwitchState)Activator.CreateInstance(typeof(SwitchState), timeslot);
            state.enabled = enabled;
            state.enabledSlot = enabledSlot;
            state.IsToggle = IsToggle;

            return state;
        }
        public override int GetHashCode()
        {
            return base.GetHashCode();
        }
        public override bool Equals(object obj)
        {
            if (obj is SwitchState)
            {
                var other = obj as SwitchState;
                // All three fields must match; other types fall to base.Equals.
                return other.enabled == this.enabled
                    && other.IsToggle == this.IsToggle
                    && other.enabledSlot == this.enabledSlot;
            }
            return base.Equals(obj);
        }
    }
}
