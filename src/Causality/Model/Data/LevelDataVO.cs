/*
 * Holds one level's lastID, time slot count, camera framing (focus point, orthographic size and
 * vertical offset), floor tiles, elements, connections and strut positions. The constructor only
 * stores its arguments, so the floor and the lists stay the caller's own objects, and a change
 * made through either side shows in both.
 */
using System.Collections.Generic;
using Causality.Game;
using UnityEngine;

namespace Causality.Model.Data
{
	/// <summary>
	/// A decoded level, as LevelSerialiser.Decode builds it.
	/// </summary>
	public class LevelDataVO
	{
		public int lastID;
		public int timeslots;
		public Vector2 cameraFocusPoint;
		public float cameraOrthoSize;
		public float cameraYOffset;
		public FloorTileList floor;
		public List<AbstractElement> elements;
		public List<ConnectionVO> connections;
		public List<Vector2> struts;

		public LevelDataVO(int lastID, int timeslots, Vector2 cameraFocusPoint, float cameraOrthoSize, float cameraYOffset,
			FloorTileList floor, List<AbstractElement> elements, List<ConnectionVO> connections, List<Vector2> struts)
		{
			this.lastID = lastID;
			this.timeslots = timeslots;
			this.cameraFocusPoint = cameraFocusPoint;
			this.cameraOrthoSize = cameraOrthoSize;
			this.cameraYOffset = cameraYOffset;
			this.floor = floor;
			this.elements = elements;
			this.connections = connections;
			this.struts = struts;
		}
	}
}
