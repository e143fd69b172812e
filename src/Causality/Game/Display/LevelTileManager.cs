/*
 * Keeps the level's grid contents in four lists: floor tiles, placed element tiles, connections
 * and strut points. Load fills them from level data and spawns a prefab for each element, while
 * the add, remove and toggle methods edit one cell at a time. Floor and element lookups each reuse
 * one probe object: its position is reset and then matched through List.IndexOf and the tiles'
 * Equals, so each lookup is a linear scan. Clear destroys the element scene objects and empties
 * every list.
 */
using UnityEngine;
using System.Collections.Generic;
using Causality.Model.Data;
using Causality.Game.Elements;

namespace Causality.Game.Display
{
	public sealed class LevelTileManager
	{
		/// <summary>
		/// Probe objects reused by GetTileAt and GetElementAt so that a lookup does not allocate;
		/// they are never added to the lists.
		/// </summary>
		private FloorTile _testTile;
		private ElementTile _testElement;

		public LevelTileManager()
		{
			_testTile = new FloorTile();
			_testElement = new ElementTile();

			floor = new List<FloorTile>();
			elements = new List<ElementTile>();
			connections = new List<ConnectionVO>();
			struts = new List<Vector2>();
		}

		public List<FloorTile> floor { get; private set; }
		public List<ElementTile> elements { get; private set; }
		public List<ConnectionVO> connections { get; private set; }
		public List<Vector2> struts { get; private set; }

		// FLOOR

		public void Clear()
		{
			// Only element tiles have their scene objects destroyed here; floor, connection and
			// strut entries are simply dropped from their lists.
			int i = 0;
			int n = elements.Count;
			for(; i < n; ++i)
			{
				ElementTile tile = elements[i];
				if(tile != null)
				{
					if(tile.transform != null)
					{
						UnityEngine.Object.Destroy(tile.transform.gameObject);
					}
				}
			}

			struts.Clear();
			floor.Clear();
			elements.Clear();
			connections.Clear();
		}

		public void Load(LevelDataVO data, Transform container)
		{
			// Entries are appended to whatever the lists already hold; nothing is cleared first.
			int i = 0;
			int n = data.floor.Count;

			for(; i < n; ++i)
			{
				FloorTile tile = data.floor[i];
				floor.Add(tile);
			}

			n = data.elements.Count;
			i = 0;
			for(; i < n; ++i)
			{
				AbstractElement element = data.elements[i];
				// Each element is placed at column startX and row startZ, and its prefab is
				// spawned under container.
				AddElementAt(element, container, element.startX, element.startZ);
			}

			n = data.connections.Count;
			i = 0;
			for(; i < n; ++i)
			{
				ConnectionVO connection = data.connections[i];
				connections.Add(connection);
			}

			n = data.struts.Count;
			i = 0;
			for(; i < n; ++i)
			{
				struts.Add(data.struts[i]);
			}
		}

		public bool HasTileAt(int c, int r)
		{
			return   GetTileAt(c, r) != null;
		}

		public Direction GetDirection(int c1, int r1, int c2, int r2)
		{
			int c = c2 - c1;
			int r = r2 - r1;

			// Only straight moves along one axis have a direction; diagonals give NotSet. Equal
			// points fall through and give Down.
			if(c != 0 && r != 0)
			{
				return Direction.NotSet;
			}

			if(c != 0)
			{
				return c > 0 ? Direction.Forward : Direction.Back;
			}

			return r > 0 ? Direction.Up : Direction.Down;
		}

		public FloorTile GetTileAt(int c, int r)
		{
			// The probe is moved to (c, r), and IndexOf returns the first floor entry that
			// FloorTile's Equals treats as equal to it.
			_testTile.SetPosition( c, r );
			int index = floor.IndexOf( _testTile );
			return index < 0 ? null : floor[index];
		}

		public FloorTile AddTileAt(int c, int r)
		{
			var tile = GetTileAt(c, r);
			if(tile == null)
			{
				tile = new FloorTile(c , r, 0, 0, 0, 0);
				floor.Add(tile);
				return tile;
			}
			return tile;
		}

		public FloorTile RemoveTileAt(int c, int r)
		{
			var tile = GetTileAt(c, r);
			if(tile != null)
			{
				// Removing a floor tile also removes any element and strut on that cell, so
				// neither is left on a cell with no floor.
				RemoveElementAt(c, r);
				floor.Remove( tile );

				var pt = new Vector2(c,r);
				int n = struts.IndexOf(pt);
				if(n > -1)
				{
					struts.RemoveAt(n);
				}
				return tile;
			}
			return null;
		}

		// ENTITIES

		public bool HasElementAt(int c, int r)
		{
			return GetElementAt(c, r) != null;
		}

		public ElementTile GetElementAt(int c, int r)
		{
			// Matches on column and row only, because ElementTile.Equals compares nothing else.
			_testElement.SetPosition(c, r);
			int index = elements.IndexOf( _testElement );
			return index < 0 ? null : elements[index];
		}

		// STRUTS

		public void AddStrutAt(int c, int r)
		{
			// Toggles the strut at (c, r): it is added when absent and removed when present.
			var pt = new Vector2(c,r);
			int n = struts.IndexOf(pt);
			if(n == -1)
			{
				struts.Add(pt);
			}
			else
			{
				struts.RemoveAt(n);
			}
		}

		// ADD

		public void AddElementAt(AbstractElement element, Transform container, int c, int r)
		{
			var vo = element.vo;
			// The new prefab is spawned before the lookup. If the cell already has a tile,
			// SetElement destroys that tile's old object and takes the new one, so the cell keeps
			// a single tile.
			var trans = SetupElement(vo, container, c, r);
			var tile = GetElementAt(c, r);

			if(tile == null)
			{
				tile = new ElementTile(element, trans, c, r );
				elements.Add( tile );
			}
			else
			{
				tile.SetElement(element, trans);
			}
		}

		public void AddElementAt(ElementVO vo, Transform container, int c, int r)
		{
			// Same flow as the overload above, but the element is created from vo and gets a new
			// editor id.
			var trans = SetupElement(vo, container, c, r);
			var tile = GetElementAt(c, r);

			if(tile == null)
			{
				tile = new ElementTile(vo, trans, c, r );
				elements.Add( tile );
			}
			else
			{
				tile.SetElement(vo, trans);
			}
		}

		private Transform SetupElement(ElementVO vo, Transform container, int c, int r)
		{
			string path = ResourceDefs.kPrefabsGameComponents + vo.prefab;
			Transform trans = UtilsGeneric.InstantiateFromResource( path,container , true);

			// A display component positions itself; otherwise the transform is placed directly, so
			// cell (2, 3) goes to (2 * kTileSize, 0, 3 * kTileSize).
			if(trans.GetComponent<AbstractElementDisplay>() != null)
			{
				trans.GetComponent<AbstractElementDisplay>().SetPosition(c, r);
			}
			else
			{
				trans.position = new Vector3( c * GameDefs.kTileSize, 0, r * GameDefs.kTileSize );
			}

			return trans;
		}

		// REMOVE

		public void RemoveElementAt(int c, int r)
		{
			var tile = GetElementAt(c, r);
			if(tile != null)
			{
				// Clear destroys the scene object before the tile leaves the list.
				tile.Clear();
				elements.Remove( tile );
			}
		}
				
		/*************************************************************************************
		 *                                      IDENTIFIERS                                  *
		 *************************************************************************************/

		public ElementTile GetElementForID(int id)
		{
			int i = 0;
			int n = elements.Count;
			for(; i < n; ++i)
			{
				// Linear scan that returns the first tile with this id, or null when none has it.
				if(elements[i].id == id)
				{
					return elements[i];
				}
			}

			return null;
		}

		/*************************************************************************************
		 *                                      CONNECTIONS                                  *
		 *************************************************************************************/

		public ConnectionVO GetConnectionAt(int c, int r)
		{
			int i = 0;
			int n = connections.Count;
			for(; i < n; ++i)
			{
				ConnectionVO conn = connections[i];
				// Returns the first connection in list order that reports the cell, so where
				// connections overlap only the earliest one is returned; returns null when none
				// does.
				if(conn.IntersectsPoint(c, r))
				{
					return conn;
				}
			}

			return null;
		}
	}
}
