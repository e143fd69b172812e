/*
 * Draws a line grid on the ground plane and keeps at most one coloured marker per cell. Awake
 * builds the grid mesh once. The highlight methods add, replace and destroy markers, which are
 * tracked by cell in one dictionary. Each marker's own mesh copy is destroyed together with its
 * object.
 */
using UnityEngine;
using System.Collections.Generic;
using Causality.Game;
using Causality.Game.Display;
using Causality.Game.Elements;
using Causality.Model.Data;

namespace Causality.View.Components
{
	[RequireComponent (typeof(MeshFilter))]
	[RequireComponent (typeof(MeshRenderer))]
	public sealed class ComponentFloorGrid : MonoBehaviour
	{
		[SerializeField] Transform _prefabHighlight;

		private Mesh _mesh;
		private Dictionary<Vector2, Transform> _highlights;

		void Awake ()
		{
			_highlights = new Dictionary<Vector2, Transform>();

			List<Vector3> v = new List<Vector3>();
			List<int> t = new List<int>();

			int r;
			int c = r = 0;

			float hSpacing = 1f;
			float size = -1;
			// With spacing 1 and size -1 the start is -51, so lines sit at odd coordinates -51,
			// -49 … 49, two units apart. Cell c is centred on 2c, between two lines.
			float x = size + (-50 * hSpacing);
			float z = size + (-50 * hSpacing);

			for (;c <= 50; c++)
			{
				Vector3 vmin = new Vector3 (x + (c * (hSpacing * 2)), 0, -z);
				Vector3 vmax = new Vector3 (x + (c * (hSpacing * 2)), 0, +z);
				int i = v.Count;
				v.Add(vmin);
				v.Add(vmax);
				t.Add(i);
				t.Add(i + 1);
			}

			for (;r <= (50); r++)
			{
				Vector3 vmin = new Vector3 (-x, 0, z + (r * (hSpacing * 2)));
				Vector3 vmax = new Vector3 (+x, 0, z + (r * (hSpacing * 2)));
				int i = v.Count;
				v.Add(vmin);
				v.Add(vmax);
				t.Add(i);
				t.Add(i + 1);
			}

			_mesh = new Mesh();
			_mesh.vertices = v.ToArray();
			// Lines topology joins each pair of indices into one segment, giving 51 lines each way
			// from 204 vertices.
			_mesh.SetIndices(t.ToArray(), UnityEngine.MeshTopology.Lines, 0);

			GetComponent<MeshFilter> ().mesh = _mesh;
		}

		public void AddHighlight (ElementTile tile, Color32 color)
		{
			AddHighlight (tile.c, tile.r, color);
		}

		public void AddHighlight (int c, int r, Color32 color)
		{
			Vector2 rc = new Vector2 (c, r);

			Transform marker = Instantiate (_prefabHighlight, transform);

			float hSpacing = 1f;
			marker.transform.position = new Vector3 (c * (hSpacing * 2), 0.05f, r * (hSpacing * 2));
			Mesh mesh = marker.GetComponent<MeshFilter> ().mesh;
			// The colour array must match the marker mesh's vertex count, so the prefab mesh is
			// expected to have four vertices.
			mesh.colors32 = new Color32[] { color, color, color, color };

			// A cell holds one marker, so a second call for the same cell replaces the old marker
			// rather than stacking.
			if (_highlights.ContainsKey(rc))
			{
				// Reading the mesh made the marker its own copy, which goes with it.
				Destroy (_highlights[rc].GetComponent<MeshFilter> ().mesh);
				Destroy (_highlights[rc].gameObject);
				_highlights[rc] = marker;
			}
			else
			{
				_highlights.Add(rc, marker);
			}
		}

		public void AddHighlights (List<Vector2> points, Color32 color)
		{
			for (int i = 0, n = points.Count; i < n; i++)
			{
				// Point components are truncated to ints, so points are expected to hold whole
				// cell numbers.
				AddHighlight ((int)points[i].x, (int)points[i].y, color);
			}
		}

		public void RemoveHighlight (int c, int r)
		{
			Vector2 rc = new Vector2 (c, r);

			if (_highlights.ContainsKey(rc))
			{
				Destroy (_highlights[rc].GetComponent<MeshFilter> ().mesh);
				Destroy (_highlights[rc].gameObject);
				_highlights.Remove(rc);
			}
		}

		public void ClearHighlights ()
		{
			foreach (Transform marker in _highlights.Values)
			{
				Destroy (marker.GetComponent<MeshFilter> ().mesh);
				Destroy (marker.gameObject);
			}

			_highlights.Clear();
		}
	}
}
