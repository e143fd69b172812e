/*
 * Gives a door's open flag for each slot: its static state for that slot, inverted when the door
 * has incoming connections and IsEnabled reports true for the slot.
 */
using Causality.Game.States;
using Causality.Model.Data;

namespace Causality.Game.Elements
{
    public sealed class DoorElement : AbstractConnectableElement
    {
        public DoorElement(ElementVO vo) : base(vo)
        {
        }

        public DoorElement() : base(false, GameDefs.kOrderPreCharacter)
        {
        }

        public override AbstractElementState GetStateAt(Timeline timeline, Timeslot timeSlot)
        {
            DoorState state = GetStaticStateAt(timeSlot.slot) as DoorState;

            if (_incoming.Count > 0)
            {
                if (IsEnabled(timeSlot))
                {
                    return new DoorState(this, !state.open, timeSlot);
                }
                // Returns the static state object itself, not a copy bound to this slot.
                return state;
            }

            return state;
        }
    }
}
