/*
 * Holds a moving element's state for one timeslot: grid position, movement direction, facing, and
 * death details such as the killing element and slot. Only subclasses can set these values. The
 * three constructors pass a timeslot, an element with an XML node, or an element with a timeslot
 * straight to the base state.
 */
using Causality.Game.Elements;
using System.Xml;
using UnityEngine;

namespace Causality.Game
{
	public abstract class AbstractMovingElementState : AbstractElementState
	{
		//--------------------------------------
		//  GETTERS / SETTERS
		//--------------------------------------
		
		public int x { get; protected set; }
		
		public int z { get; protected set; }
		
		public bool IsDead { get; protected set; }
		
		/// <summary>
		/// Direction and facing are stored separately, so they can differ.
		/// </summary>
		public Direction direction { get; protected set; }
		
		public Direction facing { get; protected set; }
		
		public AbstractElement killedBy { get; protected set; }
		
		public float killedSlot { get; protected set; }
		
		//--------------------------------------
		//  CONSTRUCTOR
		//--------------------------------------
		
		public AbstractMovingElementState (Timeslot timeslot)
			: base (timeslot)
		{
		}
		
		public AbstractMovingElementState (AbstractElement element, XmlNode node)
			: base (element, node)
		{
		}
		
		public AbstractMovingElementState (AbstractElement element, Timeslot timeslot)
			: base (element, timeslot)
		{
		}
	}
}
