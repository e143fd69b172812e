/*
 * Records whether a door is open at a timeslot: it is closed by default, read from a required open
 * child when loaded, and copied by Clone.
 */
using System;

using System.Xml;

using Causality.Game.Elements;

namespace Causality.Game.States
{
    public sealed class DoorState : AbstractElementState
    {
        public DoorState(Timeslot timeslot) : base(timeslot)
        {
            open = false;
        }
        public DoorState(DoorElement door, XmlNode node) : base(door, node)
        {
            // bool.Parse accepts True or False in any letter case and fails on other text or a
            // missing child.
            open = bool.Parse(node["open"].InnerText);
        }
        public DoorState(DoorElement door, bool open, Timeslot timeslot) : base(door, timeslot)
        {
            this.open = open;
        }

        public bool open { get; private set; }

        public override AbstractElementState Clone(Timeslot timeslot)
        {
            var state = (DoorState)Activator.CreateInstance(typeof(DoorState), timeslot);
            state.open = open;
            return state;
        }
    }
}
