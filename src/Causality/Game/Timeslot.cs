/*
 * One step of a timeline, linked to its neighbours through next and prev. It keeps three maps
 * keyed by element: movements planned for characters, actions, and the states computed for the
 * slot. GetStateForElement looks in the actions first, so an action replaces whatever was computed
 * for that element.
 */
using System.Collections.Generic;
using Causality.Game.Elements;
using Causality.Game.States;
using UnityEngine;

namespace Causality.Game
{
    public sealed class Timeslot
    {
        public int slot { get; private set; }
        public bool HasActions { get; private set; }
        public int actionsCount { get { return _actions.Count; } }
        public Timeline timeline { get; private set; }

        public Timeslot next;
        public Timeslot prev;

        private Dictionary<CharacterElement, CharacterMovement> _movement;
        private Dictionary<AbstractElement, AbstractElementState> _actions;
        private Dictionary<AbstractElement, AbstractElementState> _states;

        //--------------------------------------------------------------------

        public Timeslot()
        {
            _movement = new Dictionary<CharacterElement, CharacterMovement>(8);
            _actions = new Dictionary<AbstractElement, AbstractElementState>(8);
            // These are only starting capacities; the maps grow as needed.
            _states = new Dictionary<AbstractElement, AbstractElementState>(30);
        }

        public Timeslot(int slot)
        {
            this.slot = slot;
        }

        //--------------------------------------------------------------------

        public void Setup(int slot, Timeline timeline)
        {
            // Reuses the slot under a new number: actions are dropped, but computed states and
            // movements remain until ResetStates.
            this.slot = slot;
            HasActions = false;
            this.timeline = timeline;
            _actions.Clear();
        }

        public void Setup(Timeslot timeslot, Timeline timeline)
        {
            this.slot = timeslot.slot;
            this.HasActions = timeslot.HasActions;
            this.timeline = timeline;
            // Both slots then share one actions map, so AddAction or RemoveAction on either shows
            // in both.
            this._actions = timeslot._actions; // Just pass a reference to these actions, no need to deep-copy it
        }

        public bool HasAction(AbstractElement element)
        {
            return _actions.ContainsKey(element);
        }

        /// <summary>
        /// Returns true when the element had no action yet, and false when an existing one was
        /// replaced.
        /// </summary>
        public bool AddAction(AbstractElement element, AbstractElementState action)
        {
            if (_actions.ContainsKey(element))
            {
                _actions[element] = action;
                return false;
            }
            else
            {
                _actions.Add(element, action);
                return true;
            }
        }

        public bool RemoveAction(AbstractElement element)
        {
            if (_actions.ContainsKey(element))
            {
                _actions.Remove(element);
                return true;
            }
            
            return false;
        }

        public void RemoveAllActions()
        {
            _actions.Clear();
        }

        public void ResetStates()
        {
            _states.Clear();
            _movement.Clear();
        }

        /// <summary>
        /// HasActions is refreshed only here and in Setup, so it lags behind AddAction and
        /// RemoveAction until this runs.
        /// </summary>
        public void FinalPass()
        {
            HasActions = _actions.Count > 0;
        }

        public void AddState(AbstractElement element, AbstractElementState state)
        {
            // Dictionary.Add throws on a second state for the same element, so ResetStates must
            // clear the slot before it is filled again.
            _states.Add(element, state);
        }

        public AbstractElementState GetStateForElement(AbstractElement element)
        {
            if (_actions.ContainsKey(element))
                return _actions[element];

            if (_states.ContainsKey(element))
                return _states[element];

            return null;
        }

		public void AddMovement(CharacterElement character, CharacterMovement movement)
		{
			// This also throws if the character already has a movement in this slot.
			_movement.Add(character, movement);
		}

		public CharacterMovement GetMovementForCharacter(CharacterElement character)
		{
			// Returns null when no movement was stored for the character.
			return _movement.ContainsKey(character) ? _movement[character] : null;
		}
    }
}
