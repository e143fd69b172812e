/*
 * Builds one combined mesh for a switch connection out of per-tile pieces, and drives the
 * fillAmount and fillBrightness values that describe its fill. The constructor walks vo.points,
 * classifies each point by its neighbours with GetConnectionHash, and asks the renderer for the
 * matching piece. AppendMesh adds each piece to the shared lists, which are copied into the mesh
 * at the end. Each piece's uv2.x is squeezed into its own slice of 0..1, so uv2.x runs from the
 * start of the connection to its end.
 */
using UnityEngine;

using System.Linq;
using System.Collections.Generic;

using Causality.Model.Data;
using Causality.Game.States;

namespace Causality.Game.Display.Connections
{
	public sealed class SwitchConnectionDisplay : AbstractConnectionDisplay
	{
		public float fillAmount {
			get;
			set;
		}

		public float fillBrightness {
			get;
			set;
		}

		private List<Vector3> _vertices;
		private List<Vector2> _uv1;
		private List<Vector2> _uv2;
		private List<int> _triangles;

		public SwitchConnectionDisplay(ConnectionVO vo, ConnectionMeshRenderer renderer) : base(vo, renderer)
		{
			this.fillAmount = 0;
			this.fillBrightness = 0;
			this.mesh = new Mesh();

			this._vertices = new List<Vector3>();
			this._uv1 = new List<Vector2>();
			this._uv2 = new List<Vector2>();
			this._triangles = new List<int>();

			int count = vo.points.Length;
			float offset = 0f;
			// Each point owns an equal slice of the uv2 u range. With 4 points, point 2 gets [0.5,
			// 0.75].
			float scale = 1f / count;

			for (int i = 0; i < count; ++i)
			{
				Vector2 current = vo.points[i];
				// End points use themselves as the missing neighbour, which codes that side as 4
				// in the hash.
				Vector2 prev = (i - 1 < 0) ? current : vo.points[i-1];
				Vector2 next = (i + 1 >= count) ? current : vo.points[i+1];

				int hash = this.GetConnectionHash(current, next, prev);
				Vector3 position = new Vector3(
					current.x * GameDefs.kTileSize,
					GameDefs.kConnectionOffset,
					current.y * GameDefs.kTileSize
				);

				ConnectionMeshData meshData = renderer.GetMeshData(hash);
				if (meshData != null) {
					Quaternion rotation = Quaternion.Euler(0, meshData.rotation, 0);
					Vector3 scaling = new Vector3(1f, 1f, meshData.flipZ ? -1 : 1);
					Matrix4x4 matrix = Matrix4x4.TRS(position, rotation, scaling);
					this.AppendMesh(meshData.mesh, offset, scale, matrix, meshData.flipU);
				} else {
					// Invalid mesh
				}

				// This is advanced even when no piece was found, so later points keep their own
				// slices.
				offset += scale;
			}

			// The lists are copied only once every piece is in. Vertices are set before triangles
			// so the indices refer to vertices that exist.
			this.mesh.vertices = this._vertices.ToArray();
			this.mesh.triangles = this._triangles.ToArray();
			this.mesh.uv = this._uv1.ToArray();
			this.mesh.uv2 = this._uv2.ToArray();
		}

		/// <summary>
		/// Fill is 1 when enabled, and brightness is 1 when enabled and 2 when not. Going from
		/// enabled to disabled, brightness changes over the first half of delta and fill drains
		/// over the second. Every other pair of states fills first and brightens second, and equal
		/// states give constant values.
		/// </summary>
		public override void UpdateState(EnabledState stateCurrent, EnabledState stateNext, float delta, float totalDelta)
		{
			float fillCurrent = stateCurrent.enabled ? 1 : 0;
			float fillNext = stateNext.enabled ? 1 : 0;
			float brightnessCurrent = stateCurrent.enabled ? 1 : 2;
			float brightnessNext = stateNext.enabled ? 1 : 2;

			bool handleSwitch = stateCurrent.enabled && !stateNext.enabled;

			if (handleSwitch)
			{
				this.fillAmount = Mathf.Lerp(fillCurrent, fillNext, Mathf.Clamp01((delta - 0.5f) / 0.5f));
				this.fillBrightness = Mathf.Lerp(brightnessCurrent, brightnessNext, Mathf.Clamp01(delta / 0.5f));
			}
			else
			{
				this.fillAmount = Mathf.Lerp(fillCurrent, fillNext, Mathf.Clamp01(delta / 0.5f));
				this.fillBrightness = Mathf.Lerp(brightnessCurrent, brightnessNext, Mathf.Clamp01((delta - 0.5f) / 0.5f));
			}
		}

		public override void UpdateState(bool enabled, float jumpDelta, float enabledDelta, float totalDelta, float slotDelta)
		{
			if (enabled)
			{
				float overlap = slotDelta * .5f;

				// The fill window is stretched by half of slotDelta, so the brightness ramp overlaps the
				// end of the fill.
				float scalar = UtilsMath.GetScalarBetween(totalDelta, jumpDelta, enabledDelta + overlap);
				// Fill falls as scalar rises. Brightness climbs from 1 to 2 while scalar is still
				// between 0 and overlap.
				this.fillAmount = Mathf.Lerp(0f, 1f, Mathf.Clamp01(1f - scalar));
				this.fillBrightness = Mathf.Lerp(1f, 2f, Mathf.Clamp01(UtilsMath.GetScalarBetween(scalar, 0f, overlap)));
			}
			else
			{
				this.fillAmount = 0f;
				this.fillBrightness = 1f;
			}
		}

		/// <summary>
		/// Each neighbour offset of -1, 0 or 1 per axis becomes 0, 1 or 2, a side is coded as x +
		/// 3y (0..8), and the result is prev * 10 + next. Example: prev one tile at -x and next one
		/// tile at +y give 3 * 10 + 7 = 37.
		/// </summary>
		private int GetConnectionHash(Vector2 current, Vector2 next, Vector2 prev)
		{
			int a0 = 1 + Mathf.FloorToInt(prev.x - current.x);
			int a1 = 1 + Mathf.FloorToInt(prev.y - current.y);
			int b0 = 1 + Mathf.FloorToInt(next.x - current.x);
			int b1 = 1 + Mathf.FloorToInt(next.y - current.y);

			int aHash = a0 + a1 * 3;
			int bHash = b0 + b1 * 3;

			return aHash * 10 + bHash;
		}

		private void AppendMesh(Mesh mesh, float uOffset, float uScale, Matrix4x4 matrix, bool flipU)
		{
			// This count is taken before appending, so the piece's local triangle indices are
			// shifted past the vertices already added.
			int vertexCount = this._vertices.Count;

			// Mesh getters return new arrays, so FlipUV below changes only this copy and not the
			// renderer's piece.
			Vector3[] vertices = mesh.vertices;
			Vector2[] uv1 = mesh.uv;
			Vector2[] uv2 = mesh.uv2;


			if (flipU) {
				FlipUV(uv2);
			}

			int i = 0;
			int count = vertices.Length;
			for (; i < count; ++i)
			{
				this._vertices.Add(matrix.MultiplyPoint3x4(vertices[i]));
				this._uv1.Add(uv1[i]);
				Vector2 uv = uv2[i];
				// Example: offset 0.5, scale 0.25 and piece u 0.4 give 0.6.
				uv.x = uOffset + uv.x * uScale;
				this._uv2.Add(uv);
			}

			int[] indices = mesh.triangles;
			count = indices.Length;
			for (i = 0; i < count; ++i)
			{
				this._triangles.Add(vertexCount + indices[i]);
			}
		}

		/// <summary>
		/// Mirrors each u inside the array's own [min, max] and leaves v alone. Example: min 0.2,
		/// max 0.8 and u 0.3 give 0.7. An empty array is left unchanged.
		/// </summary>
		private void FlipUV(Vector2[] uvs)
		{
			float min = float.MaxValue;
			float max = float.MinValue;
			int i = 0;
			int count = uvs.Length;
			for (; i < count; ++i) {
				Vector2 uv = uvs[i];
				if (uv.x < min) {
					min = uv.x;
				}
				if (uv.x > max) {
					max = uv.x;
				}
			}

			i = 0;
			for (; i < count; ++i) {
				Vector2 uv = uvs[i];
				float delta = 1f - UtilsMath.GetScalarBetween(uv.x, min, max);
				uv.x = min + delta * (max - min);
				uvs[i] = uv;
			}
		}
	}
}
