/*
 * Decides for each slot whether a teleport exit is active. With incoming links it is active from a
 * linked entrance's jumpSlot onward, provided that entrance ended the previous timeline enabled.
 * Otherwise, and with no links, the static state for the slot is used.
 */
using Causality.Game.States;
using Causality.Model.Data;

namespace Causality.Game.Elements
{
    public sealed class TeleportOutElement : AbstractConnectableElement
    {
        public TeleportOutElement(ElementVO vo) : base(vo)
        {
        }

        public TeleportOutElement() : base(false, GameDefs.kOrderPreCharacter)
        {
        }

        public override AbstractElementState GetStateAt(Timeline timeline, Timeslot timeSlot)
        {
            EnabledState state = GetStaticStateAt(timeSlot.slot) as EnabledState;

            if (_incoming.Count > 0)
            {
                if (IsTeleportEnabled(timeline.prev, timeSlot))
                {
                    return new EnabledState(this, true, -1, timeSlot);
                }
                return state;
            }

            return state;
        }

        /// <summary>
        /// Checks the final slot of the timeline passed in, the previous one; with no previous
        /// timeline nothing is enabled. The search stops at the first matching entrance.
        /// </summary>
        private bool IsTeleportEnabled(Timeline timeline, Timeslot timeSlot)
        {
            if (timeline == null) return false;

            bool found = false;
            for (int i=0, n=_incoming.Count; i<n && !found; ++i)
            {
                TeleportInElement ele = _incoming[i] as TeleportInElement;
                TeleportInState startState = ele.GetStaticStateAt(0) as TeleportInState;
                TeleportInState state = timeline.last.GetStateForElement(ele) as TeleportInState;
                found = (timeSlot.slot >= startState.jumpSlot && state.enabled);
            }
            return found;
        }
    }
}
