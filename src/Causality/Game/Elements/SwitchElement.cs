/*
 * Works out for each slot whether a switch is on from the living moving elements that stood on it
 * in the previous slot. A non-toggle switch latches on at its first press and keeps that slot as
 * enabledSlot. A toggle switch flips in every slot whose previous slot had an element on it.
 */
using System.Collections.Generic;
using Causality.Game.States;
using Causality.Model.Data;

namespace Causality.Game.Elements
{
    public sealed class SwitchElement : AbstractConnectableElement
    {
        public bool IsToggle { get; private set; }

        public SwitchElement(ElementVO vo) : base(vo)
        {
        }

        public SwitchElement() : base(false, GameDefs.kOrderSwitches)
        {
        }

        public override void Setup(GameEngine engine)
        {
            base.Setup(engine);

            // The toggle mode is read from the slot-0 static state during setup.
            IsToggle = (GetStaticStateAt(0) as SwitchState).IsToggle;
        }

        public override AbstractElementState GetStateAt(Timeline timeline, Timeslot timeSlot)
        {
            Timeslot prevslot = timeSlot.prev;
            SwitchState prevState = (prevslot == null) ? null : prevslot.GetStateForElement(this) as SwitchState ?? GetStaticStateAt(0) as SwitchState;

            if (prevslot == null)
            {
                SwitchState switchState = GetStaticStateAt(0) as SwitchState;
                return new SwitchState(this, false, -1, switchState.IsToggle, timeSlot);
            }
            else if (prevState == null || !prevState.enabled || IsToggle)
            {
				bool collided = false;
				IList<AbstractMovingElement> movingElements = timeline.GetElementsOfType<AbstractMovingElement>();
				for (int i=0, n=movingElements.Count; i<n; ++i)
				{
					AbstractMovingElement movingItem = movingElements[i];
                    AbstractMovingElementState state = prevslot.GetStateForElement(movingItem) as AbstractMovingElementState;
					if (state != null && !state.IsDead && state.x == this.startX && state.z == this.startZ)
					{
						collided = true;
						break;
					}
				}

                // Example for a toggle switch pressed in slots 2 and 3: slot 3 is on with
                // enabledSlot 3, and slot 4 is off with enabledSlot 4. A slot with no press keeps
                // the flag with enabledSlot -1.
                int enabledSlot = collided ? timeSlot.slot : -1;
                bool enabled = collided ? !prevState.enabled : prevState.enabled;

                return new SwitchState(this, enabled, enabledSlot, prevState.IsToggle, timeSlot);
            }
            else
            {
                return new SwitchState(this, true, prevState.enabledSlot, prevState.IsToggle, timeSlot);
            }
        }
    }
}
