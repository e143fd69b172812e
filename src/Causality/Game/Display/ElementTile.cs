/*
 * Holds one grid cell's placed element: the element model, its value object, the spawned scene
 * transform with its display component, an id, and the column and row. Equality and hashing use
 * only column and row, so LevelTileManager can find a tile by passing a reusable probe instance to
 * List.IndexOf. Setting a new element destroys the previous transform's game object, so a tile
 * owns the scene object it holds. The state methods edit and read the element's staticStates
 * array, keyed by time slot.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using Causality.Model.Data;

namespace Causality.Game.Display
{
    public sealed class ElementTile
    {
		/// <summary>
		/// Blank tile used as a position-only probe for lookups; every property stays null or zero
		/// until it is set.
		/// </summary>
		public ElementTile()
		{

		}

		public ElementTile(AbstractElement element, Transform transform, int c, int r)
		{
			SetElement(element, transform);
			SetPosition(c, r);
		}

		/// <summary>
		/// Builds a fresh element from the value object through SetElement, which also assigns a
		/// new editor id.
		/// </summary>
		public ElementTile(ElementVO vo, Transform transform, int c, int r)
		{
			SetElement(vo, transform);
			SetPosition(c, r);
		}

		/*************************************************************************************
		 *                                      LOCATION                                     *
		 *************************************************************************************/

		public Transform transform { get; private set; }

		public AbstractElementDisplay display { get; private set; }

		public AbstractElement element {get; private set; }

		public ElementVO vo { get; private set; }

		public int c { get; private set; }
		public int r { get; private set; }
		public int id { get; private set; }

		/*************************************************************************************
		 *                                      ACTIVE SETTERS                               *
		 *************************************************************************************/

		public void SetElement(AbstractElement element, Transform transform)
		{
			// The old scene object is destroyed before the reference is replaced, so refilling an
			// occupied tile leaves no orphaned object behind.
			if(this.transform != null)
			{
				UnityEngine.Object.Destroy(this.transform.gameObject);
			}

			this.id = element.id;
			this.transform = transform;
			// display is null when the prefab has no AbstractElementDisplay component.
			this.display = transform.GetComponent<AbstractElementDisplay>();
			this.vo = element.vo;
			this.element = element;
		} 

		public void SetElement(ElementVO vo, Transform transform)
		{
			if(this.transform != null )
			{
				UnityEngine.Object.Destroy(this.transform.gameObject);
			}

			// A placed element takes the next free editor id, so connections and saves can tell
			// it apart.
			this.id = ++Model.LevelEditorController.lastElementID;
			this.transform = transform;
			this.display = transform.GetComponent<AbstractElementDisplay>();
			this.vo = vo;
			// The element type needs a public constructor taking an ElementVO, or
			// Activator.CreateInstance throws.
			this.element = (AbstractElement) System.Activator.CreateInstance(vo.type, new object[] {vo});
		}

		public void Clear()
		{
			if(transform != null)
			{
				UnityEngine.Object.Destroy(transform.gameObject);
			}

			// element and id are kept; only the scene references and the value object are cleared.
			transform = null;
			display = null;
			vo = null;
		}

		/*************************************************************************************
		 *                                      POSITIONS                                    *
		 *************************************************************************************/

		public void SetPosition(int c, int r)
		{
			this.c = c;
			this.r = r;
		}

		/*************************************************************************************
		 *                                      STATES                                       *
		 *************************************************************************************/

		public void SetState(AbstractElementState state)
		{
			// Do a hard-scan
			AbstractElementState testState = null;
			int i = 0;
			int n = element.staticStates.Length;
			// On a match the break leaves i at the found index, and the replacement below reuses
			// it.
			for(; i < n; ++i)
			{
				AbstractElementState candidate = element.staticStates[i];
				if(state.timeSlot == candidate.timeSlot)
				{
					testState = candidate;
					break;
				}
			}

			if(testState != null)
			{
				// Replace it
				element.staticStates[i] = state;
			}
			else
			{
				// Resize array
				List<AbstractElementState> list = new List<AbstractElementState>(element.staticStates);
				// With no matching slot, the array grows by one and is re-sorted with
				// CompareStateSlots.
				list.Add(state);
				list.Sort(AbstractElementState.CompareStateSlots);
				element.staticStates = list.ToArray();
			}
		}

		public AbstractElementState GetStateAt(int slot)
		{
			AbstractElementState approxState = null;

			int i = 0;
			int n = element.staticStates.Length;
			// An exact slot match returns at once; otherwise the state with the highest timeSlot
			// below the requested slot wins, whatever the array order. Example: with slots 0, 2
			// and 5, slot 4 gives the slot-2 state, slot 0 gives slot 0, and slot -1 gives null.
			for(; i < n; ++i)
			{
				AbstractElementState state = element.staticStates[i];
				if(state.timeSlot == slot)
				{
					return state;
				}

				if(state.timeSlot < slot)
				{
					if(approxState == null)
					{
						approxState = state;
					}
					else if(state.timeSlot > approxState.timeSlot)
					{
						approxState = state;
					}
				}
			}

			return approxState;
		}

		/*************************************************************************************
		 *                                      EQUALITY                                     *
		 *************************************************************************************/

		public override int GetHashCode()
		{
			// Tiles at (1, 2) and (2, 1) share a hash, but Equals still tells them apart.
			return c.GetHashCode() + r.GetHashCode();
		}

		public override bool Equals(object obj)
		{
			if(obj is ElementTile)
			{
				ElementTile that = obj as ElementTile;
				return that.c == c && that.r == r;
			}

			// Objects that are not tiles fall back to reference equality.
			return base.Equals(obj);
		}
    }
}
