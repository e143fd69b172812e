/*
 * Builds one mesh of camera-facing particle quads above each teleport element of the current
 * timeline and animates it from a time value. Setup must run first. It creates twenty quads per
 * teleport element, one TimeParticle per quad holding its path and the index of its first vertex,
 * and the vertex and color arrays that Render later rewrites in place. Render moves each active
 * quad along its path and fades it through fadeCurve. It collapses inactive quads to a point, then
 * pushes both arrays back to the mesh.
 */
using System;
using System.Collections.Generic;
using Causality.Game.Elements;
using UnityEngine;
using Causality.Game.Display.Elements;

namespace Causality.Game.Display.FX
{
	[RequireComponent( typeof( MeshFilter ) )]
	public class SpawnFX : MonoBehaviour
	{
		/// <summary>
		/// Half the edge length of each quad in world units, so every quad is 0.16 units wide.
		/// </summary>
		private const float kSize = 0.08f;


		public AnimationCurve fadeCurve;

		/// <summary>
		/// Length of one particle cycle: Render divides currentTime by it, so with fallTime 1 a
		/// time of 2.5 is cycle 2.5.
		/// </summary>
		public float fallTime = 1f;

		private List<TimeParticle> _particles;
		private Mesh _mesh;
		/// <summary>
		/// These arrays are kept after Setup so Render can overwrite positions and colors without
		/// rebuilding the mesh; TimeParticle.vertexIndex indexes into them.
		/// </summary>
		private Vector3[] _vertices;
		private Color32[] _colors;

		public void Setup( GameEngine engine, GameDisplay display )
		{
			_particles = new List<TimeParticle>();
			var vertices = new List<Vector3>();
			var uvs = new List<Vector2>();
			var triangles = new List<Int32>();
			var colors = new List<Color32>();

			AbstractElement[] elements = engine.currentTimeline.elements;
			int count = engine.currentTimeline.elementsCount;

			var vertexIndex = 0;
			const int kVerts = 4;

			for( int i = 0; i < count; ++i )
			{
				AbstractElement element = elements[ i ];
				// Only teleport elements get particles; other elements add nothing to the mesh.
				var isTele = element is TeleportInElement || element is TeleportOutElement;
				if( isTele )
				{
					var maxParticles = 20;

					for( int x = 0, l = maxParticles; x < l; ++x )
					{
						AbstractElementDisplay elementDisplay = display.GetDisplayForElement( element );

						// Paths start 0.1 above the element, spread randomly up to 0.6 units on x
						// and z, and end 2.5 units higher; for a TeleportInElement start and end
						// are swapped so its particles move down.
						var start = elementDisplay.transform.position +
						            new Vector3( UnityEngine.Random.Range( -0.6f, 0.6f ), 0.1f, UnityEngine.Random.Range( -0.6f, 0.6f ) );

						var end = start + new Vector3( 0, 2.5f, 0 );

						if( element is TeleportInElement )
						{
							var swap = start;
							start = end;
							end = swap;
						}

						// Random start offset in cycles between -0.3 and 0.9; the particle keeps this quad's
						// first vertex index.
						var p = new TimeParticle( UnityEngine.Random.Range( -0.3f, 0.9f ), 0.3f, start, end, vertexIndex );
						_particles.Add( p );

						// Quads start collapsed at one point, so nothing shows until Render places
						// them.
						vertices.Add( GameDefs.vectorZero );
						vertices.Add( GameDefs.vectorZero );
						vertices.Add( GameDefs.vectorZero );
						vertices.Add( GameDefs.vectorZero );

						uvs.Add( new Vector2( 0, 0 ) );
						uvs.Add( new Vector2( 1, 0 ) );
						uvs.Add( new Vector2( 1, 1 ) );
						uvs.Add( new Vector2( 0, 1 ) );

						var c = new Color32( 255, 255, 255, 255 );

						colors.Add( c );
						colors.Add( c );
						colors.Add( c );
						colors.Add( c );

						// Two triangles, corners 0-1-3 and 1-2-3, split the quad along its 1-3
						// diagonal.
						triangles.Add( vertexIndex );
						triangles.Add( vertexIndex + 1 );
						triangles.Add( vertexIndex + 3 );
						triangles.Add( vertexIndex + 1 );
						triangles.Add( vertexIndex + 2 );
						triangles.Add( vertexIndex + 3 );

						// Each quad takes four vertices, so two teleport elements give 40 quads
						// and 160 vertices.
						vertexIndex += kVerts;
					}
				}
			}

			_vertices = vertices.ToArray();
			_colors = colors.ToArray();

			// A mesh from an earlier Setup is replaced, so it is destroyed.
			if( _mesh != null ) Destroy( _mesh );
			_mesh = new Mesh();
			_mesh.vertices = _vertices;

			_mesh.colors32 = _colors;
			_mesh.triangles = triangles.ToArray();
			_mesh.uv = uvs.ToArray();

			var filter = GetComponent<MeshFilter>();
			filter.mesh = _mesh;
		}

		protected void OnDestroy()
		{
			// A mesh made with new Mesh is not freed with its GameObject, so it is destroyed here.
			if( _mesh != null ) Destroy( _mesh );
		}

		public void Render( float currentTime, Camera cameraGame )
		{
			// f is the time in cycles and fMin is the whole cycle it falls in.
			var f = currentTime / fallTime;
			var fMin = Mathf.Floor( f );

			var p = cameraGame.transform.position;
			// All quads share one rotation facing along the line from GameDefs.vectorOne to the
			// camera, so the four corner offsets are computed once per call.
			var dir = (p - GameDefs.vectorOne).normalized;
			var lookRot = Quaternion.LookRotation( dir, Vector3.up );

			var v1 = lookRot * new Vector3( -kSize, kSize, 0 );
			var v2 = lookRot * new Vector3( kSize, kSize, 0 );
			var v3 = lookRot * new Vector3( kSize, -kSize, 0 );
			var v4 = lookRot * new Vector3( -kSize, -kSize, 0 );

			for( int i = 0, l = _particles.Count; i < l; ++i )
			{
				var particle = _particles[ i ];
				var actualFallTime = particle.min + particle.startTime;

				// verts
				if( f >= actualFallTime &&
				    f <= particle.min + particle.endTime )
				{
					// actual movement
					var standardTime = ( ( f - actualFallTime ) % 1.0f ) / particle.lifeTime;

					var alpha = Mathf.Clamp01( ( standardTime ) );
					var newPos = Vector3.Lerp( particle.start, particle.end, alpha );

					_vertices[ particle.vertexIndex ] = newPos + v1;
					_vertices[ particle.vertexIndex + 1 ] = newPos + v2;
					_vertices[ particle.vertexIndex + 2 ] = newPos + v3;
					_vertices[ particle.vertexIndex + 3 ] = newPos + v4;

					// fade coloring
					var c = new Color32( 255, 255, 255, ( byte )Mathf.RoundToInt( 255 * fadeCurve.Evaluate( alpha ) ) );
					_colors[ particle.vertexIndex ] = c;
					_colors[ particle.vertexIndex + 1 ] = c;
					_colors[ particle.vertexIndex + 2 ] = c;
					_colors[ particle.vertexIndex + 3 ] = c;
				}
				// reset
				else
				{
					// Moving min to the current cycle lets the particle play again in this cycle,
					// and its quad is collapsed so it is invisible meanwhile.
					particle.min = fMin;

					_vertices[ particle.vertexIndex ] = GameDefs.vectorZero;
					_vertices[ particle.vertexIndex + 1 ] = GameDefs.vectorZero;
					_vertices[ particle.vertexIndex + 2 ] = GameDefs.vectorZero;
					_vertices[ particle.vertexIndex + 3 ] = GameDefs.vectorZero;
				}
			}

			// The arrays are assigned back because editing them in place does not change the mesh.
			_mesh.vertices = _vertices;
			_mesh.colors32 = _colors;
		}
	}
}
