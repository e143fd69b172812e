using System.Collections.Generic;
using UnityEngine;
using Causality.Game.Elements;
using Causality.Model.Data;

namespace Causality.Game.Display
{
	/// <summary>
	/// Draws a level held in a tile manager: the floor mesh, the element displays at a time slot
	/// and the connections.
	/// </summary>
	public static class LevelRenderer
	{
		/// <summary>
		/// Half the drawn width of a tile; cells are 2 units apart, so neighbours keep a small gap.
		/// </summary>
		const float kTileHalf = 0.9f;
		const float kStrutHalf = 0.2f;
		const float kStrutDepth = 4f;

		/// <summary>
		/// One quad per floor tile in the colour of the element standing on it (the tile's own
		/// colour when empty), plus a post below each tile that has a strut.
		/// </summary>
		public static void UpdateFloor(LevelMeshRenderer renderer, LevelTileManager manager, ThemeVO theme)
		{
			var vertices = new List<Vector3>();
			var colors = new List<Color32>();
			var triangles = new List<int>();

			for (int i = 0, n = manager.floor.Count; i < n; i++)
			{
				FloorTile tile = manager.floor[i];
				ElementTile et = manager.GetElementAt(tile.startX, tile.startZ);
				Color32 color = (et != null && et.element != null) ? et.element.GetTileColor(theme) : tile.GetTileColor(theme);
				Vector3 p = GameDefs.GetWorldPosition(tile.startX, tile.startZ);

				AddQuad(vertices, colors, triangles, p + new Vector3(-kTileHalf, 0, -kTileHalf), new Vector3(kTileHalf * 2, 0, 0), new Vector3(0, 0, kTileHalf * 2), color);

				if (manager.struts.Contains(new Vector2(tile.startX, tile.startZ)))
				{
					AddQuad(vertices, colors, triangles, p + new Vector3(-kStrutHalf, -kStrutDepth, 0), new Vector3(kStrutHalf * 2, 0, 0), new Vector3(0, kStrutDepth, 0), color);
				}
			}

			Mesh mesh = renderer.mesh;
			mesh.Clear(false);
			mesh.vertices = vertices.ToArray();
			mesh.colors32 = colors.ToArray();
			mesh.triangles = triangles.ToArray();
		}

		/// <summary>
		/// Sets each element's display up from the element's state at the slot and the floor tile
		/// under it.
		/// </summary>
		public static void UpdateElementDisplays(LevelTileManager manager, int slot)
		{
			for (int i = 0, n = manager.elements.Count; i < n; i++)
			{
				ElementTile et = manager.elements[i];
				if (et.display != null)
				{
					et.display.Setup(et.GetStateAt(slot), manager.GetTileAt(et.c, et.r), et);
				}
			}
		}

		/// <summary>
		/// Adds displays for the connections the renderer does not hold yet.
		/// </summary>
		public static void UpdateConnections(ConnectionMeshRenderer renderer, LevelTileManager manager)
		{
			renderer.CreateConnections(manager.connections);
		}

		static void AddQuad(List<Vector3> vertices, List<Color32> colors, List<int> triangles, Vector3 corner, Vector3 u, Vector3 v, Color32 color)
		{
			int i = vertices.Count;
			vertices.Add(corner);
			vertices.Add(corner + v);
			vertices.Add(corner + u + v);
			vertices.Add(corner + u);
			for (int k = 0; k < 4; k++) colors.Add(color);
			triangles.Add(i); triangles.Add(i + 1); triangles.Add(i + 2);
			triangles.Add(i); triangles.Add(i + 2); triangles.Add(i + 3);
		}
	}
}
