/*
 * Decides for each slot whether a death zone is active and records which characters stand on it.
 * An unconnected zone is active only in the single slot named by its static enabledSlot. A
 * connected zone inverts its per-slot static state whenever IsEnabled reports true for the slot.
 */
using System.Collections.Generic;
using Causality.Game.States;
using Causality.Model.Data;

namespace Causality.Game.Elements
{
    public sealed class DeathZoneElement : AbstractConnectableElement
    {
        public DeathZoneElement(ElementVO vo) : base(vo)
        {
        }

        public DeathZoneElement() : base(false, GameDefs.kOrderPreCharacter)
        {
        }

        public override AbstractElementState GetStateAt(Timeline timeline, Timeslot timeSlot)
        {
            DeathZoneState state = (DeathZoneState)GetStaticStateAt(timeSlot.slot);

            if (_incoming.Count > 0)
            {
                if (IsEnabled(timeSlot))
                {
                    return new DeathZoneState(this, !state.enabled, timeSlot.slot, timeSlot);
                }
                // When not triggered, the static state object for this slot is returned as is
                // rather than a new state.
                return state;
            }

            // With enabledSlot 4 the zone is active in slot 4 and inactive in every other slot.
            return new DeathZoneState(this, timeSlot.slot == state.enabledSlot, state.enabledSlot, timeSlot);
        }

        public override void UpdateStateAt(AbstractElementState state, Timeline timeline, Timeslot timeSlot)
        {
            DeathZoneState deathZoneState = state as DeathZoneState;
            deathZoneState.SetCharacters(GetCharacters(timeline, timeSlot));
        }

        /// <summary>
        /// Collects characters whose state in this slot puts them on the zone and not at an exit;
        /// dead ones are included. A null slot gives an empty array.
        /// </summary>
        private CharacterElement[] GetCharacters(Timeline timeline, Timeslot timeSlot)
        {
            if (timeSlot == null) return new CharacterElement[0];

            List<CharacterElement> characters = new List<CharacterElement>();

            for (int i = 0, n = timeline.charactersCount; i < n; ++i)
            {
                CharacterElement character = timeline.characters[i];

                CharacterState state = timeSlot.GetStateForElement(character) as CharacterState;

                if (state == null || state.IsAtExit) continue;

                if (state.x == startX && state.z == startZ)
                {
                    characters.Add(character);
                }
            }

            return characters.ToArray();
        }
    }
}
