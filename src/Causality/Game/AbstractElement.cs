/*
 * Base class for board elements. An element reads its id, grid start position and a list of
 * slot-tagged static states from an XML node. It builds those states through reflection, using the
 * state type named by its ElementVO, and answers which static state applies at a given slot. When
 * the XML lists no states, or the element is built straight from an ElementVO, one default state
 * at slot 0 is made and its properties are filled from the VO's string defaults. Subclasses supply
 * GetStateAt and may override UpdateStateAt, Setup, Decode and GetDefaultState, and
 * AbstractElementSort orders elements by ascending sortOrder.
 */
using System;
using System.Collections.Generic;
using System.Xml;
using Causality.Model.Data;
using UnityEngine;

namespace Causality.Game
{
	public abstract class AbstractElement
	{
		public int id { get; protected set; }
		public bool IsStatic { get; private set; }
		public int sortOrder { get; private set; }

		public int startX { get; protected set; }
		public int startZ { get; protected set; }

		public GameEngine engine { get; protected set; }

		public ElementVO vo { get; protected set; }

		public AbstractElementState[] staticStates { get; set; }

		/// <summary>
		/// Builds an element from its VO alone, giving it exactly one static state, the default at
		/// slot 0.
		/// </summary>
		public AbstractElement(ElementVO vo)
		{
			this.vo = vo;

			// create a null state for the settings
			staticStates = new AbstractElementState[]{ GetDefaultState(new Timeslot(0), vo) };
		}

		public AbstractElement(bool isStatic, int sortOrder)
		{
			IsStatic = isStatic;
			this.sortOrder = sortOrder;
		}

		public abstract AbstractElementState GetStateAt(Timeline timeline, Timeslot timeSlot);

		public virtual void UpdateStateAt(AbstractElementState state, Timeline timeline, Timeslot timeSlot)
		{
		}

		public virtual void Setup(GameEngine engine)
		{
			this.engine = engine;
		}

		public virtual void Decode(ElementVO vo, XmlNode node)
		{
			this.vo = vo;

			// The position attribute is comma-separated and only its first and third parts are
			// read, so "3,0,7" gives startX 3 and startZ 7.
			id = int.Parse(node.Attributes["id"].InnerText);
			string[] position = node.Attributes["position"].InnerText.Split(new char[]{','});
			startX = int.Parse(position[0]);
			startZ = int.Parse(position[2]);
			
			List<AbstractElementState> states = new List<AbstractElementState>();
			foreach (XmlNode item in node.ChildNodes)
			{
				// Each child node becomes one state through the state type's (AbstractElement,
				// XmlNode) constructor, so every vo.stateType used here needs that constructor.
				AbstractElementState state = (AbstractElementState)Activator.CreateInstance(vo.stateType, new object[]{ this, item });
				states.Add(state);
			}
			if (states.Count > 0)
			{
				// States end up ordered by ascending timeSlot whatever order the XML lists them
				// in.
				states.Sort(AbstractElementState.CompareStateSlots);
				staticStates = states.ToArray();
			}
			else 
			{
				// create a null state for the settings
				staticStates = new AbstractElementState[]{ GetDefaultState(new Timeslot(0), vo) };
			}
		}

		public virtual AbstractElementState GetDefaultState(Timeslot slot, ElementVO element)
		{
			// The state type needs a constructor taking a single Timeslot; each bool, int, float
			// or string property default is then parsed from its string and set by name, and
			// properties of any other type keep the state's own value.
			AbstractElementState state = (AbstractElementState)Activator.CreateInstance(vo.stateType, new object[]{ slot });
			
			if (vo != null && vo.properties != null)
			{
				for (int i = 0, l = vo.properties.Length; i < l; i++)
				{
					PropertyVO prop = vo.properties[i];
					if (prop.type == typeof(bool))
					{
						state.GetType().GetProperty(prop.name).SetValue(state, bool.Parse(prop.defaultValue), null);
					}
					else if (prop.type == typeof(int))
					{
						state.GetType().GetProperty(prop.name).SetValue(state, int.Parse(prop.defaultValue), null);
					}
					else if (prop.type == typeof(float))
					{
						state.GetType().GetProperty(prop.name).SetValue(state, float.Parse(prop.defaultValue), null);
					}
					else if (prop.type == typeof(string))
					{
						state.GetType().GetProperty(prop.name).SetValue(state, prop.defaultValue, null);
					}
				}
			}

			return state;
		}

		/// <summary>
		/// Returns the state whose timeSlot equals slot, else the one with the latest timeSlot
		/// before it, else null; with states at 0, 4 and 9, slot 6 gives the slot-4 state and slot
		/// 9 the slot-9 state.
		/// </summary>
		public AbstractElementState GetStaticStateAt(int slot)
		{
			AbstractElementState state = null;
			for (int i = 0, l = staticStates.Length; i < l; i++)
			{
				AbstractElementState s = staticStates[i];
				if (s.timeSlot == slot) return s;
				else if (s.timeSlot < slot && (state == null || s.timeSlot > state.timeSlot))
				{
					state = s;
				}
			}
			return state;
		}

		/// <summary>
		/// Here slot is used as an index into staticStates, not matched against timeSlot values.
		/// </summary>
		public void SetStaticStateAt(int slot, AbstractElementState state)
		{
			staticStates[slot] = state;
		}

		public virtual Color32 GetTileColor(ThemeVO theme)
		{
			// Without a VO the tile is opaque white; otherwise UseThemeColor chooses between the
			// theme's element color and the VO's own tile color.
			return (vo != null) ? ((vo.UseThemeColor) ? theme.colorElements : vo.tileColor) : new Color32(255, 255, 255, 255);
		}
	}

	public class AbstractElementSort : IComparer<AbstractElement>
	{
		public int Compare(AbstractElement c1, AbstractElement c2)
		{
			if (c1.sortOrder < c2.sortOrder) return -1;
			if (c1.sortOrder > c2.sortOrder) return 1;
			return 0;
		}
	}
}
