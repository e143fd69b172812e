/*
 * Tracks whether a character of the exit's own group has reached it. The flag is false in the
 * first slot and, once true, is copied forward for good. Until then each slot checks the character
 * states of that same slot, so those states must already be stored in it.
 */
using System.Xml;
using Causality.Game.States;
using Causality.Model.Data;

namespace Causality.Game.Elements
{
    public sealed class ExitElement : AbstractElement
    {
		public CharacterGroup group { get; private set; }
        
        public ExitElement(ElementVO vo) : base(vo)
        {
        }

        public ExitElement() : base(false, GameDefs.kOrderPostCharacter)
        {
        }
        
        public override void Decode(ElementVO vo, XmlNode node)
        {
            base.Decode(vo, node);

            ExitState state = GetStaticStateAt(0) as ExitState;
            // The exit's group is fixed by its slot-0 static state.
            group = state.group;
        }

        public override AbstractElementState GetStateAt(Timeline timeline, Timeslot timeSlot)
        {
            Timeslot prevslot = timeSlot.prev;
            ExitState prevState = (prevslot == null) ? null : prevslot.GetStateForElement(this) as ExitState ?? GetStaticStateAt(0) as ExitState;

			if (prevslot == null)
			{
				ExitState exit = GetStaticStateAt(0) as ExitState;
				return new ExitState(this, exit.group, false, timeSlot);
			}
			else if (prevState == null || !prevState.CharacterAtExit)
            {
                bool characterMatch = false;
                for (int i = 0, n = timeline.charactersCount; i < n; ++i)
                {
                    CharacterElement character = timeline.characters[i];
                    CharacterState state = timeSlot.GetStateForElement(character) as CharacterState;

					// A character matches only if it is in this exit's group, on its tile and
					// alive; the first match ends the search.
					if (character.group == group && state.x == this.startX && state.z == this.startZ && !state.IsDead)
					{
						characterMatch = true;
						break;
					}
                }

                // prevState is non-null here: with no exit state in the previous slot it is the
                // static state.
                return new ExitState(this, prevState.group, characterMatch, timeSlot);
            }
            else
            {
                return new ExitState(this, prevState.group, prevState.CharacterAtExit, timeSlot);
            }
        }
    }
}
