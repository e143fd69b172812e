/*
 * Fires a teleport entrance once. The first living character not at an exit that stood on it in
 * the previous slot makes the timeline record a time jump to the first linked teleport exit, and
 * from then on the entrance stays enabled. Without a previous slot or outgoing links the entrance
 * is disabled; jumpSlot is carried forward from the static state.
 */
using Causality.Game.States;
using Causality.Model.Data;

namespace Causality.Game.Elements
{
    public sealed class TeleportInElement : AbstractConnectableElement
    {
        public TeleportInElement(ElementVO vo) : base(vo)
        {
        }

        public TeleportInElement() : base(false, GameDefs.kOrderSwitches)
        {
        }

        public override AbstractElementState GetStateAt(Timeline timeline, Timeslot timeSlot)
        {
            Timeslot prevslot = timeSlot.prev;
            // When the previous slot holds no state for this entrance, the static state takes its
            // place.
            TeleportInState prevState = (prevslot == null) ? GetStaticStateAt(0) as TeleportInState : prevslot.GetStateForElement(this) as TeleportInState ?? GetStaticStateAt(0) as TeleportInState;

            if (prevslot == null || _outgoing.Count == 0)
            {
                return new TeleportInState(this, false, prevState.jumpSlot, -1, timeSlot);
            }
            else
            {
                if (prevState == null || !prevState.enabled)
                {
                    if (prevslot.next != null)
                    {
						CharacterElement character = null;
						// Characters are searched in timeline order, and only the first match
						// jumps in this slot.
						for (int i=0, n=timeline.charactersCount; i<n; ++i)
						{
							CharacterElement item = timeline.characters[i];
                            CharacterState state = prevslot.GetStateForElement(item) as CharacterState;
                            if (state == null || state.IsDead || state.IsAtExit) continue;

                            if (state.x == this.startX && state.z == this.startZ)
							{
								character = item;
								break;
							}
						}

						if (character != null)
						{
							TeleportOutElement teleOut = _outgoing[0] as TeleportOutElement;
							// Only the first outgoing link is used as the destination.
							timeline.AddTimeJump(timeSlot, character, this, teleOut);

							return new TeleportInState(this, true, prevState.jumpSlot, timeSlot.slot, timeSlot);
						}

                        return new TeleportInState(this, prevState.enabled, prevState.jumpSlot, prevState.enabledSlot, timeSlot);
                    }
                }
            }

            return new TeleportInState(this, prevState.enabled, prevState.jumpSlot, prevState.enabledSlot, timeSlot);
        }
    }
}
