/*
 * Base class for an element's state at one time slot. It always keeps the slot number as an int
 * and, depending on the constructor, the Timeslot and the owning element. States read from XML or
 * made as defaults count as static, while those built for an element at a live Timeslot do not.
 * Properties are read and written by name through reflection, and CompareStateSlots orders states
 * by ascending slot.
 */
using System.Xml;
using System.Reflection;
using Causality.Model.Data;

namespace Causality.Game
{
	public abstract class AbstractElementState
	{
		public bool isStatic { get; private set; }
		public int timeSlot { get; private set; }
		public Timeslot slot { get; private set; }
		public AbstractElement element { get; private set; }

		public AbstractElementState(Timeslot timeslot)
		{
			slot = timeslot;
			timeSlot = slot.slot;
			isStatic = true;
		}

		public AbstractElementState(AbstractElement element, XmlNode node)
		{
			isStatic = true;

			this.element = element;
			// Only the slot attribute is read in this path, so the Timeslot reference is not set.
			timeSlot = int.Parse(node.Attributes["slot"].InnerText);
		}

		public AbstractElementState(AbstractElement element, Timeslot timeslot)
		{
			isStatic = false;

			this.element = element;
			slot = timeslot;
			timeSlot = slot.slot;
		}

		public abstract AbstractElementState Clone(Timeslot timeslot);

		public object GetProperty(PropertyVO prop)
		{
			return GetType().GetProperty(prop.name).GetValue(this, null);
		}

		public void SetProperty(PropertyVO prop, object value)
		{
			GetType().GetProperty(prop.name).SetValue(this, value, null);
		}

		public static int CompareStateSlots(AbstractElementState s1, AbstractElementState s2)
		{
			if (s1.timeSlot < s2.timeSlot) return -1;
			if (s1.timeSlot > s2.timeSlot) return 1;
			return 0;
		}
	}
}
