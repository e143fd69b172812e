using System.Xml;
using UnityEngine;

namespace Causality.Model.Data
{
	/// <summary>
	/// A link between two elements by id, with the grid cells of its path. Read from the
	/// connection node LevelSerialiser.Encode writes.
	/// </summary>
	public class ConnectionVO
	{
		public int from;
		public int to;
		public Vector2[] points;
		public bool isTeleport;

		public ConnectionVO(int from, int to, Vector2[] points, bool isTeleport)
		{
			this.from = from;
			this.to = to;
			this.points = points;
			this.isTeleport = isTeleport;
		}

		public ConnectionVO(XmlNode node)
		{
			from = int.Parse(node.Attributes["from"].InnerText);
			to = int.Parse(node.Attributes["to"].InnerText);
			isTeleport = bool.Parse(node.Attributes["isTeleport"].InnerText);

			string[] values = node.InnerText.Split(',');
			points = new Vector2[values.Length / 2];
			for (int i = 0; i < points.Length; i++)
			{
				points[i] = new Vector2(float.Parse(values[i * 2]), float.Parse(values[i * 2 + 1]));
			}
		}

		public bool IntersectsPoint(int c, int r)
		{
			for (int i = 0; i < points.Length; i++)
			{
				if ((int)points[i].x == c && (int)points[i].y == r) return true;
			}
			return false;
		}
	}
}
