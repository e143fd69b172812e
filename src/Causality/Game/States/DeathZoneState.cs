/*
 * Holds a death zone's per-timeslot state: the enabled flag and slot inherited from EnabledState,
 * plus a characters array that is set through SetCharacters.
 */
using System;

using System.Xml;

using Causality.Game.Elements;

namespace Causality.Game.States
{
    public sealed class DeathZoneState : EnabledState
    {
        public DeathZoneState(Timeslot timeslot) : base(timeslot) {}
        public DeathZoneState(AbstractElement zone, XmlNode node) : base(zone, node)
        {
            enabled = false;
            // A loaded death zone always starts disabled, and the enabledSlot child must be
            // present and numeric or loading throws.
            enabledSlot = int.Parse(node["enabledSlot"].InnerText);
        }
        public DeathZoneState(AbstractElement zone, bool enabled, int enabledSlot, Timeslot timeslot) : base(zone, enabled, enabledSlot, timeslot)
        {
            // Ensures this constructor leaves characters as an empty array rather than null.
            if (characters == null) characters = new CharacterElement[] {};
        }

        public CharacterElement[] characters { get; private set; }

        public void SetCharacters(CharacterElement[] characters)
        {
            this.characters = characters;
        }

        public override AbstractElementState Clone(Timeslot timeslot)
        {
            var state = (DeathZoneState)Activator.CreateInstance(typeof(DeathZoneState), timeslot);
            state.enabled = enabled;
            state.enabledSlot = enabledSlot;
            // The clone shares the same array instance, and the Equals inherited from EnabledState
            // does not look at characters.
            state.characters = characters;
            return state;
        }
    }
}
