using UnityEngine;

using Causality.Game;
using Causality.Game.Elements;
using Causality.Game.States;

namespace Causality.Game.Display.FX
{
	/// <summary>
	/// Builds one mesh of quads showing each character's recent path, fading toward the tail.
	/// </summary>
	[RequireComponent(typeof(MeshRenderer))]
	[RequireComponent(typeof(MeshFilter))]
	public class CharacterTrailFX : MonoBehaviour
	{
		// Dims
		private const float kLineWidth = 0.2f;
		public AnimationCurve alphaCurve;

		// Mesh
		private Vector3[]		_points;

		private Vector3[]		_vertices;
		private Color32[] 		_colors;
		private Vector2[]		_uv;
		private Vector2[]		_uv2;
		private Mesh			_mesh;

		//
		// 	Cache
		//
		private int				_characters;
		private int				_slots;

		//
		//	Setup with a max slots and characters count
		//
		public void Setup(int slots, int characters)
		{
			alphaCurve.postWrapMode = WrapMode.Clamp;
			alphaCurve.preWrapMode = WrapMode.Clamp;

			_slots = slots;
			_characters = characters;

			int vi = 0;
			int ti = 0;

			int c = 0;

			// One quad per segment, two segments allowed per slot because a half-turn step adds an
			// extra line; every character gets the same fixed block of vertices.
			int dataCount = (_characters * (_slots * 2));

			// Arrange data for maximum amount of characters
			_points = new Vector3[(_slots * 2) * 2];

			_vertices = new Vector3[dataCount * 4];
			_colors = new Color32[dataCount * 4];
			_uv = new Vector2[dataCount * 4];
			_uv2 = new Vector2[dataCount * 4];

			//
			// Setup mesh render
			//
			int[] triangles = new int[dataCount * 6];
			while (c < dataCount)
			{
				// VERTS
				_vertices[vi] = GameDefs.vectorZero;
				_vertices[vi + 1] = GameDefs.vectorZero;
				_vertices[vi + 2] = GameDefs.vectorZero;
				_vertices[vi + 3] = GameDefs.vectorZero;

				// UVS
				_uv[vi] = new Vector2(0f, 0f);
				_uv[vi + 1] = new Vector2(1f, 0f);
				_uv[vi + 2] = new Vector2(0f, 1f);
				_uv[vi + 3] = new Vector2(1f, 1f);

				// TRIS
				triangles[ti] =  vi;
				triangles[ti + 1] =  vi + 1;
				triangles[ti + 2] =  vi + 2;

				triangles[ti + 3] = vi + 1;
				triangles[ti + 4] =  vi + 3;
				triangles[ti + 5] = vi + 2;

				vi += 4;
				ti += 6;

				c += 1;
			}

			//
			// Mesh
			//
			_mesh = new Mesh();
			_mesh.vertices = _vertices;
			_mesh.colors32 = _colors;
			_mesh.uv = _uv;
			_mesh.uv2 = _uv2;
			_mesh.triangles = triangles;

			GetComponent<MeshFilter>().mesh = _mesh;
		}

		#region Render

		/// <summary>
		/// Characters beyond charactersCount have their block zeroed so old trails vanish.
		/// </summary>
		public void Render(Timeline timeline, Timeslot slot, float delta)
		{
			// Get cached data
			CharacterElement[] characters = timeline.characters;
			
			int s = slot.slot;
			int i = 0;
			int vi = 0;
			int cc = timeline.charactersCount;

			// Draw all our characters
			while (i < _characters)
			{
				if (i < cc)
				{
					CharacterElement char1 = characters[i];
					// Quads left from a longer trail in an earlier frame are cleared first
					System.Array.Clear(_vertices, vi, _slots * 8);
					DrawCharacterTrail(char1, timeline, s, vi, delta);
				}
				else
				{
					// Clear out our mesh between each iteration
					System.Array.Clear(_vertices, vi, _slots * 8);
				}


				// Each character owns slots*8 vertices, room for two quads a slot when a trail
				// is full of half-turns.
				vi += (_slots * 8);
				i += 1;
			}

			// Render Mesh
			_mesh.vertices = _vertices;
			_mesh.colors32 = _colors;
			_mesh.uv2 = _uv2;
		}

		// Returns the point of a character based on its direction and actual x/z
		private Vector3 GetPoint(CharacterState state)
		{
			Vector3 pos = GameDefs.GetWorldPosition(state.x, state.z, 0.5f);

			if (state.halfTurnDirection != Direction.NotSet)
			{
				return Vector3.Lerp(pos, GameDefs.GetHalfTurnPosition(state.halfTurnDirection, state, pos), 0.5f);
			}
			else
			{
				return pos;
			}
		}

		private void AddPoint(Vector3 pointCurrent, Vector3 pointPrev, ref int pointIndex, ref float distance)
		{
			_points[pointIndex] = pointCurrent;
			_points[pointIndex + 1] = pointPrev;
			pointIndex += 2;
			distance += Vector3.Distance(pointPrev, pointCurrent);
		}

		/// <summary>
		/// Walks back from the current slot through slots of history, collecting segments, then
		/// sizes each quad by distance along the trail.
		/// </summary>
		private void DrawCharacterTrail(CharacterElement e, Timeline timeline, int slot, int vi, float delta)
		{
			Timeslot currentSlot = timeline.GetSlotAt(slot);
		
			// Get character data nad setup our trail
			Color32 c = GameDefs.GetColorForGroup(e.group);

			float length = 0f;
			int k = 0;
			int sc = _slots;
			int poi = 0;

			// Compile all our, loop through all the slots to compile our trail
			while (k < sc)
			{
				// Get our slot and character data
				Timeslot prev = currentSlot.prev;
				// At the timeline start the slot is paired with itself, giving a zero-length
				// segment.
				if (prev == null)
				{
					prev = currentSlot;
				}

				CharacterState cs1 = currentSlot.GetStateForElement(e) as CharacterState;
				CharacterState cs2 = prev.GetStateForElement(e) as CharacterState;

				// Get our current and next points
				// insert all the points we have for this character
				Vector3 pos1 = GetPoint(cs2);

				// edge case where we hit a half-turn, so we have to lerp it first
				if (k == 0 && cs1.halfTurnDirection != Direction.NotSet)
				{
					Vector3 posA = GameDefs.GetWorldPosition(cs1.x, cs1.z, 0.5f);
					Vector3 posB = Vector3.Lerp(posA, GameDefs.GetHalfTurnPosition(cs1.halfTurnDirection, cs1, posA), 0.5f);

					// Depending on the delta, we need to add 
					// some extra points to kill the whip effect

					// First part of our move - we are movin towards half turn
					if (delta < 0.5f)
					{
						posB = Vector3.Lerp(pos1, posB, (delta / 0.5f));
					}
					// Half way through our move - we start moving to our destination
					else
					{
						posA = Vector3.Lerp(posB, pos1, ((delta - 0.5f) / 0.5f));
						AddPoint(posA, posB, ref poi, ref length);
					}


					AddPoint(posB, pos1, ref poi, ref length);
				}
				else
				{
					// Current position
					Vector3 pos2 = GetPoint(cs1);

					// Lerp indicator against previous slot
					if (cs2.halfTurnDirection != Direction.NotSet)
					{
						// Our actual position
						Vector3 pos3 = GameDefs.GetWorldPosition(cs2.x, cs2.z, 0.5f);
						// Position of end half-turn
						Vector3 pos4 = pos3;

						// Lerp the current position (towards half turn)
						if (k == 0)
						{
							pos2 =  Vector3.Lerp(pos4, pos2, delta);
						}
						// Lerp previous position (towards half turn)
						else if (k == sc - 1)
						{
							pos4 = Vector3.Lerp(pos4, pos2, delta);
						}

						// Add 2 points for our line
						AddPoint(pos2, pos4, ref poi, ref length);
						AddPoint(pos3, pos1, ref poi, ref length);
					}
					else
					{
						// Lerp the current position (towards half turn)
						if (k == 0)
						{
							pos2 =  Vector3.Lerp(pos1, pos2, delta);
						}
						// Lerp previous position (towards half turn)
						else if (k == sc - 1)
						{
							pos1 = Vector3.Lerp(pos1, pos2, delta);
						}

						// Just append 1 normal line
						AddPoint(pos2, pos1, ref poi, ref length);
					}
				}


				// cycle our slot
				currentSlot = prev;
	
				// Cycle our index
				k += 1;
			}
			
			// GENERATE THE MESH

			sc = poi / 2;
			poi = 0;

			float distance = 0f;

			// Size our lines so we get nice transitions
			k = 0;
			while (k < sc)
			{
				// Grab our points
				Vector3 p1 = _points[poi];
				Vector3 p2 = _points[poi + 1];
				// Update pi to prevent recalc
				poi += 2;

				/* 	
					The UV2s will be the way we can calc special info on the line, 
					and use a math op to get the correct width output.
					So we can store a 0-1 position along its length in x, and a 0-1 value representing the max length... 
					Then we can use something like a variable/fixed width output.
				*/

				float delta1 = 1.0f - Mathf.Clamp01(distance / length);
				distance += Vector3.Distance(p1,p2);
				float delta2 = 1.0f - Mathf.Clamp01(distance / length);

				float testDelta1 = alphaCurve.Evaluate(float.IsNaN(delta1) ? 0f : delta1);
				float testDelta2 = alphaCurve.Evaluate(float.IsNaN(delta2) ? 0f : delta2);

				// Width depends on the head or tail of the line
				Vector3 point1Adjust = new Vector3(0f, Mathf.Lerp(kLineWidth, 0.4f, testDelta2), 0f);
				Vector3 point2Adjust = new Vector3(0f, Mathf.Lerp(kLineWidth, 0.4f, testDelta1), 0f);

				// Update our mesh vertices for the 1 slot we are generating
				_vertices[vi] = p2 + point1Adjust;
				_vertices[vi + 1] = p1 + point2Adjust;
				_vertices[vi + 2] = p2 - point1Adjust;
				_vertices[vi + 3] = p1 - point2Adjust;

				_uv2[vi] = new Vector2(testDelta2, delta2);
				_uv2[vi + 1] = new Vector2(testDelta1, delta1);
				_uv2[vi + 2] = new Vector2(testDelta2, delta2);
				_uv2[vi + 3] = new Vector2(testDelta1, delta1);

				_colors[vi] = c;
				_colors[vi + 1] = c;
				_colors[vi + 2] = c;
				_colors[vi + 3] = c;

				// Update our vertice index
				vi += 4;

				// Cycle our main index
				k += 1;
			}

		}

		#endregion
	}
}
