/*
 * Base state for elements with an enabled flag and the slot they were enabled at, where -1 marks
 * no slot. Subclasses reuse its constructors, copy both fields in their own Clone and compare them
 * in Equals. SortBySlot orders states by slot.
 */
using System;

using System.Xml;

using Causality.Game.Elements;

namespace Causality.Game.States
{
    public class EnabledState : AbstractElementState
    {
        public EnabledState(Timeslot timeslot) : base(timeslot)
        {
            enabled = false;
            enabledSlot = -1;
        }
        public EnabledState(AbstractElement element, XmlNode node) : base(element, node)
        {
            // A missing enabled element loads as false. enabledSlot starts at -1, as in the
            // Timeslot constructor.
            enabled = node["enabled"] != null ? bool.Parse(node["enabled"].InnerText) : false;
            enabledSlot = -1;
        }
        public EnabledState(AbstractElement element, bool enabled, int enabledSlot, Timeslot timeslot) : base(element, timeslot)
        {
            this.enabled = enabled;
            this.enabledSlot = enabledSlot;
        }

        public bool enabled { get; protected set; }
        public int enabledSlot { get; protected set; }

        public override AbstractElementState Clone(Timeslot timeslot)
        {
            // Activator picks the public constructor that takes a Timeslot, which sets the
            // defaults before the fields are copied over.
            var state = (EnabledState)Activator.CreateInstance(typeof(EnabledState), timeslot);
            state.enabled = enabled;
            state.enabledSlot = enabledSlot;
            return state;
        }
        public override int GetHashCode()
        {
            return base.GetHashCode();
        }
        public override bool Equals(object obj)
        {
            // Subclass instances also pass this check, so only the two shared fields are compared.
            if (obj is EnabledState)
            {
                var other = obj as EnabledState;
                return other.enabled == this.enabled && other.enabledSlot == this.enabledSlot;
            }
            return base.Equals(obj);
        }

        public static int SortBySlot(EnabledState s1, EnabledState s2)
        {
            // Sorts ascending by slot: for slots 3 and -1 it returns 1, so the state with -1 comes
            // first.
            return s1.enabledSlot < s2.enabledSlot ? -1 : (s2.enabledSlot < s1.enabledSlot ? 1 : 0);
        }
    }
}
