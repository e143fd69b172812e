/*
 * Keeps an exit's character group and whether a character has reached it at a timeslot. Loading
 * reads only the group, and the arrival flag becomes true only through the constructor that takes
 * hasCharacter.
 */
using System;

using System.Xml;

using Causality.Game.Elements;

namespace Causality.Game.States
{
    public sealed class ExitState : AbstractElementState
    {
        public ExitState(Timeslot timeslot) : base(timeslot)
        {
            group = CharacterGroup.Blue;
            CharacterAtExit = false;
        }
        public ExitState(AbstractElement element, XmlNode node) : base(element, node)
        {
            // The group is optional and defaults to Blue; text that names no CharacterGroup makes
            // Enum.Parse throw.
            group = node["group"] != null ? (CharacterGroup)Enum.Parse(typeof(CharacterGroup), node["group"].InnerText) : CharacterGroup.Blue;
            // An exit always loads empty.
            CharacterAtExit = false;
        }
        public ExitState(AbstractElement element, CharacterGroup group, bool hasCharacter, Timeslot timeslot) : base(element, timeslot)
        {
            this.group = group;
            CharacterAtExit = hasCharacter;
        }

        public bool CharacterAtExit { get; private set; }
        public CharacterGroup group { get; private set; }

        public override AbstractElementState Clone(Timeslot timeslot)
        {
            // Clone starts from the Timeslot constructor's defaults and then copies both fields.
            var state = (ExitState)Activator.CreateInstance(typeof(ExitState), timeslot);
            state.group = group;
            state.CharacterAtExit = CharacterAtExit;
            return state;
        }
        public override int GetHashCode()
        {
            return base.GetHashCode();
        }
        public override bool Equals(object obj)
        {
            if (obj is ExitState)
            {
                var other = obj as ExitState;
                // Both the group and the arrival flag must match; other types fall to base.Equals.
                return other.group == this.group && other.CharacterAtExit == this.CharacterAtExit;
            }
            return base.Equals(obj);
        }
    }
}
