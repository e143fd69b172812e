using System;
using System.Collections.Generic;
using Causality.Model.Data;
using Causality.Game.States;

namespace Causality.Game
{
	public abstract class AbstractConnectableElement : AbstractElement
	{
		protected List<AbstractConnectableElement> _incoming { get; private set; }
		protected List<AbstractConnectableElement> _outgoing { get; private set; }

		public AbstractConnectableElement(ElementVO vo) : base(vo)
		{
		}

		/// <summary>
		/// Only this constructor creates the connection lists; the ElementVO one leaves them null.
		/// </summary>
		public AbstractConnectableElement(bool isStatic, int sortOrder) : base(isStatic, sortOrder)
		{
			_incoming = new List<AbstractConnectableElement>();
			_outgoing = new List<AbstractConnectableElement>();
		}

		public void AddIncoming(AbstractConnectableElement from)
		{
			_incoming.Add(from);
		}

		public void AddOutgoing(AbstractConnectableElement to)
		{
			_outgoing.Add(to);
		}

		/// <summary>
		/// The result is true when an odd number of incoming connections are enabled in this slot,
		/// so each enabled input flips the state.
		/// </summary>
		protected bool IsEnabled(Timeslot timeSlot)
		{
			// find all connections that are enabled and sort from the earliest started to the latest
			List<EnabledState> enabledIn = new List<EnabledState>();
			for (int i = 0, l = _incoming.Count; i < l; i++)
			{
				AbstractConnectableElement connection = _incoming[i];
				EnabledState state = timeSlot.GetStateForElement(connection) as EnabledState;
				// Connection might not be in this time slot or have become active yet at some earlier point in time - so returning null will let the state know to look earlier
				if (state != null && state.enabled) enabledIn.Add(state);
			}
			
			// Sorting does not change the count, so the parity and the result do not depend on it.
			enabledIn.Sort(EnabledState.SortBySlot);
			
			// count the states, alternating between positive and negative states
			bool enable = false;
			for (int i = 0, l = enabledIn.Count; i < l; i++)
			{
				enable = !enable;
			}
			
			return enable;
		}
	}

}
