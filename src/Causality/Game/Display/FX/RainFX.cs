/*
 * Draws 100 rain drops as one dynamic mesh whose vertices are recomputed from the playhead on
 * every OnDisplayUpdate. SetDisplay does all the allocation: it picks random spawn points inside
 * spawnBounds, builds two quads per drop (a streak and a flat splash) and caches the game camera,
 * so it must run before the first update. Each drop keeps its own vertex offset, and Render
 * rewrites only that drop's eight vertices.
 */
using UnityEngine;

using Causality.Model.Data;
using Causality.Game.Display.Elements;

namespace Causality.Game.Display.FX
{
	[RequireComponent(typeof(MeshFilter))]
	public class RainFX : AbstractGameDisplaySynced
	{
		// Dims
		private const float kDropLength = 0.08f;
		public float fallTime = 1f;
		/// <summary>
		/// dir also sets each drop's path: it starts offset backwards along dir by the height of
		/// spawnBounds.
		/// </summary>
		public Vector3 dir = new Vector3(-0.15f, -1f, 0.15f);
		public Bounds spawnBounds;

		//	Setup
		private TimeParticle[]		_particles;
		private Vector3[] 			_vertices;
		private Color32[] 			_color;
		private	Mesh				_mesh;

		private GameDisplay			_display;
		private Camera				_cameraGame;


		public override void SetDisplay(GameDisplay display, ThemeVO theme)
		{
			//
			// Cache stuff we need
			//
			_display = display;
			_cameraGame = display.sceneComponents.cameraGame;

			float height = spawnBounds.size.y;
			float spawnMinY = spawnBounds.min.y;
			Vector3 heightVec = dir * height;

			int pi = 0;
			int vi = 0;
			int ti = 0;
			int dc = 100;

			_particles = new TimeParticle[dc];

			// 100 drops times two quads of four vertices gives 800 vertices and 1200 triangle
			// indices.
			_vertices = new Vector3[dc * 4 * 2];
			_color = new Color32[dc * 4 * 2];

			Vector2[] uvs = new Vector2[dc * 4 * 2];
			int[] triangles = new int[dc * 6 * 2];

			while (pi < dc)
			{
				Vector3 pos = new Vector3(
					Random.Range(spawnBounds.min.x, spawnBounds.max.x),
					spawnMinY,
					Random.Range(spawnBounds.min.z, spawnBounds.max.z)
				);

				// With the default dir and a bounds height of 10, the start point is pos + (1.5,
				// 10, -1.5) and the path ends at pos, on the bottom face of the bounds.
				Vector3 pos2 = pos - heightVec;

				TimeParticle tp = new TimeParticle(Random.Range(-0.3f, 0.9f), 0.3f, pos2, pos, vi);
				tp.lifeTime *= 0.3f;
				_particles[pi] = tp;

				// Setup vertices and triangles
				uvs[vi] = new Vector2(0.0f, 1.0f);
				// The streak quad samples the narrow left strip of the texture (u from 0 to
				// 0.0625); the splash quad samples the rest.
				uvs[vi + 1] = new Vector2(0.0625f, 1f);
				uvs[vi + 2] = new Vector2(0.0f, 0.0f);
				uvs[vi + 3] = new Vector2(0.0625f, 0.0f);

				// Streaks are drawn at alpha 150. The splash colour set here is overwritten per
				// frame in Render.
				SetupMesh(_vertices, triangles, _color, vi, ti, new Color32(255,255,255,150));

				vi += 4;
				ti += 6;
				
				uvs[vi] = new Vector2(0.0625f, 0f);
				uvs[vi + 1] = new Vector2(1.0f, 0f);
				uvs[vi + 2] = new Vector2(0.0625f, 1.0f);
				uvs[vi + 3] = new Vector2(1.0f, 1.0f);

				SetupMesh(_vertices, triangles, _color, vi, ti, new Color32(255,255,255,255));

				vi += 4;
				ti += 6;

				pi += 1;
			}

			_mesh = new Mesh();
			// Marked dynamic because the vertices and colours are reassigned every frame.
			_mesh.MarkDynamic();
			_mesh.vertices = _vertices;
			_mesh.triangles = triangles;
			_mesh.uv = uvs;
			_mesh.colors32 = _color;

			GetComponent<MeshFilter>().mesh = _mesh;
		}

		protected void OnDestroy()
		{
			if (_display != null)
			{
				_display = null;
			}

			if (_mesh != null)
			{
				// The mesh was created in SetDisplay, so it is destroyed along with the component.
				Destroy(_mesh);
				_mesh = null;
			}

			_particles = null;
		}

		#region Editor
		protected void OnDrawGizmos()
		{
			if (Application.isEditor && !Application.isPlaying)
			{
				Gizmos.color = Color.blue;
				Gizmos.DrawWireCube(transform.position + spawnBounds.center, spawnBounds.size);
			}
		}
		#endregion

		#region Utils

		private void SetupMesh(Vector3[] vertices, int[] triangles, Color32[] colors, int vi, int ti, Color32 color)
		{
			vertices[vi] = GameDefs.vectorZero;
			vertices[vi + 1] = GameDefs.vectorZero;
			vertices[vi + 2] = GameDefs.vectorZero;
			vertices[vi + 3] = GameDefs.vectorZero;

			colors[vi] = color;
			colors[vi+1] = color;
			colors[vi+2] = color;
			colors[vi+3] = color;

			triangles[ti] =  vi;
			triangles[ti + 1] =  vi + 1;
			triangles[ti + 2] =  vi + 2;

			triangles[ti + 3] = vi + 1;
			triangles[ti + 4] =  vi + 3;
			triangles[ti + 5] = vi + 2;
		}
		#endregion

		//
		//	Update
		//
		public override void OnDisplayUpdate(float playhead)
		{
			Render(playhead);
		}

		#region Render

		private void Render(float currentTime)
		{
			// Update the offset
			float timer = currentTime / fallTime;
			// Index of the fall cycle the playhead is in. Drops outside their window take this as
			// their new cycle.
			float min = Mathf.Floor(timer);

			// Pre-calc width
			Vector3 camPos = _cameraGame.transform.position;
			// Streaks get a half-width of 0.1 along the horizontal axis of a rotation that faces
			// from (1,1,1) toward the camera, so each streak quad turns toward the view.
			Vector3 camDir = (camPos - GameDefs.vectorOne).normalized;
			Quaternion cor = Quaternion.LookRotation(camDir, Vector3.up);
			Vector3 wdth = (cor * new Vector3((0.2f / 2f), 0f, 0f));

			int i = 0;
			int l = _particles.Length;

			while (i < l)
			{
				TimeParticle p = _particles[i];
				int vi = p.vertexIndex;

				// A drop is drawn only while timer lies between its start and end offsets within
				// its current cycle.
				if (timer >= p.min + p.startTime && timer <= p.min + p.endTime)
				{
					// The phase within the cycle is divided by lifeTime, so the 0.3 factor applied
					// in SetDisplay makes delta rise faster.
					float delta = ((timer - (p.min + p.startTime)) % 1f) / p.lifeTime;

					// The streak spans 0.08 either side of delta, clamped at both ends of the
					// path.
					float d1 = Mathf.Clamp01(delta - kDropLength);
					float d2 = delta + kDropLength;

					Vector3 pos1 = Vector3.Lerp(p.start, p.end, d1);
					Vector3 pos2 = Vector3.Lerp(p.start, p.end, Mathf.Clamp01(d2));


					// main particle
					_vertices[vi]		= pos1 + wdth;
					_vertices[vi + 1]	= pos1 - wdth;
					_vertices[vi + 2]	= pos2 + wdth;
					_vertices[vi + 3]	= pos2 - wdth;

					// wave stays 0 until d2 passes 1, so the splash spreads only after the streak
					// head has reached the end. Example: d2 of 1.35 gives wave 0.5, a spread of
					// 0.75 and alpha 128.
					if (d2 >= 0.8f)
					{
						float wave = Mathf.Clamp01((d2 - 1f) / 0.7f);

						float waveMagnitude = (1.5f * wave);
						// lil drop particles



						_vertices[vi + 4] = pos2 + new Vector3(1f, 0f, -1f) * waveMagnitude;
						_vertices[vi + 5] = pos2 + new Vector3(-1f, 0f, -1f) * waveMagnitude;
						_vertices[vi + 6] = pos2 + new Vector3(1f, 0f, 1f) * waveMagnitude;
						_vertices[vi + 7] = pos2 + new Vector3(-1f, 0f, 1f) * waveMagnitude;

						Color32 c = new Color32(255, 255, 255, (byte)Mathf.RoundToInt(255.0f * (1f - wave)));

						_color[vi+4] = c;
						_color[vi+5] = c;
						_color[vi+6] = c;
						_color[vi+7] = c;

					}



					// Cleared so that when the drop next leaves its window, its vertices are
					// cleared again.
					p.cleared = false;
				}
				else
				{
					//
					//	Setup for next loop: the cycle the drop falls in next
					p.min = min;

					// Clears only once per cycle.
					if (p.cleared == false)
					{
						// Once each cycle we need to clear out our mesh
						System.Array.Clear(_vertices, vi, 8);

						// Clearing all eight vertices collapses both quads. The flag stops the
						// clear from repeating every frame while the drop waits for its next
						// window.
						p.cleared = true;
					}
				}

				i += 1;

			}

			// Done, lets update our mesh
			_mesh.vertices = _vertices;
			_mesh.colors32 = _color;
		}

		#endregion
	}
}
