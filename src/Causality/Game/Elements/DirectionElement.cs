/*
 * Carries a direction tile's direction unchanged from its slot-0 static state into every later
 * slot. Each new state is built from the previous slot's state and is also handed that state. A
 * locked tile is drawn in the theme's element colour.
 */
using System.Xml;
using Causality.Game.States;
using Causality.Model.Data;
using UnityEngine;

namespace Causality.Game.Elements
{
    public sealed class DirectionElement : AbstractElement
    {
        public bool IsLocked { get; private set; }

        public DirectionElement(ElementVO vo) : base(vo)
        {
        }

        public DirectionElement() : base(false, GameDefs.kOrderPreCharacter)
        {
        }

        public override Color32 GetTileColor(ThemeVO theme)
        {
            return IsLocked ? theme.colorElements : base.GetTileColor(theme);
        }

        public override void Decode(ElementVO vo, XmlNode node)
        {
            base.Decode(vo, node);

            DirectionState state = GetStaticStateAt(0) as DirectionState;
            // IsLocked is read once when decoding and then drives GetTileColor.
            IsLocked = state.IsLocked;
        }

        public override AbstractElementState GetStateAt(Timeline timeline, Timeslot timeSlot)
        {
            // Slot 0 is recognised by its number, and every later slot needs a direction state in
            // its previous slot.
            if (timeSlot.slot == 0)
            {
                DirectionState dirState = (DirectionState)GetStaticStateAt(0);
                return new DirectionState(this, dirState.direction, dirState, dirState.IsLocked, timeSlot);
            }
            else
            {
                Timeslot prevslot = timeSlot.prev;
                DirectionState prevState = prevslot.GetStateForElement(this) as DirectionState;
                return new DirectionState(this, prevState.direction, prevState, prevState.IsLocked, timeSlot);
            }
        }
    }
}
