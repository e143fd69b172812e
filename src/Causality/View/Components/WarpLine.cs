/*
 * Builds a ribbon mesh along a path that rises from the origin, rounds two corners and drops back
 * to the baseline, and sets colour and shader parameters on a material owned by this instance.
 * Setup must be called first: it allocates the fixed-size point, vertex and UV arrays, builds the
 * triangle strip and creates the material that the property setters write to. SetDimensions then
 * fills the path for a given width and height and rewrites vertex positions and UVs in the same
 * arrays, keeping the triangle indices from Setup.
 */
using UnityEngine;

namespace Causality.View.Components
{
	public sealed class WarpLine : MonoBehaviour
	{
		private const float kCurveSize = 7;
		private const int kCurvePrecision = 10;

		private Mesh _mesh;
		private Material _material;
		private Vector3[] _vertices;
		private Vector2[] _uv;
		private Vector3[] _points;
		
		private float _lineWidth;
		private Color _color;
		private float _fill;
		private float _reveal;
		private float _fade;
		
		
		// Properties ------------------------------------------------------------+
		
		public Color color
		{
			get { return _color; }
			set
			{
				_color = value;
				_material.SetColor("_Color", _color);
			}
		}
		
		public float fill
		{
			get { return _fill; }
			set
			{
				_fill = value;
				_material.SetFloat("_Fill", _fill);
			}
		}
		
		public float reveal
		{
			get { return _reveal; }
			set
			{
				_reveal = value;
				_material.SetFloat("_Reveal", _reveal);
			}
		}
		
		public float fade
		{
			get { return _fade; }
			set
			{
				_fade = value;
				_material.SetFloat("_Fade", _fade);
			}
		}
		
		
		// Public Methods --------------------------------------------------------+
		
		public void Setup(float lineWidth)
		{
			_mesh = new Mesh();
			_lineWidth = lineWidth;
			
			// Two corner arcs plus a start and an end point: 10 * 2 + 2 = 22 points.
			const int pointsLength = kCurvePrecision * 2 + 2;
			int triangleSize = 0;
			int ti = 0;
			
			_points = new Vector3[pointsLength];
			// Each path point gives two vertices, one on each side of the line, so 22 points give
			// 44 vertices.
			_vertices = new Vector3[pointsLength * 2];
			_uv = new Vector2[pointsLength * 2];
			int[] triangles = new int[pointsLength * 6];
			for(int i = 0; i < pointsLength; i++)
			{
				triangleSize += 2;
   				// Each point after the first joins its vertex pair to the previous pair with two
   				// triangles. For i = 1, triangleSize is 4, which gives (0, 2, 1) and (2, 3, 1).
   				if(i > 0)
				{
					triangles[ti] = triangleSize - 4;
					triangles[ti + 1] = triangleSize - 2;
					triangles[ti + 2] = triangleSize - 3;

					triangles[ti+3] = triangleSize - 2;
					triangles[ti+4] = triangleSize - 1;
					triangles[ti+5] = triangleSize - 3;
					
					ti += 6;
				}
			}
			
			_mesh.vertices = _vertices;
			_mesh.triangles = triangles;
			_mesh.uv = _uv;
			
			GetComponent<MeshFilter>().mesh = _mesh;
			
			// Instantiating gives this line its own material copy, so the shader values set below
			// affect only this instance.
			_material = UnityEngine.Object.Instantiate(Resources.Load<Material>(ResourceDefs.kMaterials + "MaterialWarpLine"));
			
			Texture2D texture = Resources.Load<Texture2D>(ResourceDefs.kTextures + (ApplicationController.IsHighDPIAssets ? "line@2x" : "line"));
			_material.mainTexture = texture;
			
			MeshRenderer meshRenderer = GetComponent<MeshRenderer>();
			meshRenderer.material = _material;
			meshRenderer.sortingOrder = 0;
			
			// Goes through the property setters so the material also receives the starting values.
			color = new Color(1f, 1f, 1f, 1f);
			fill = 0f;
			reveal = 0f;
			fade = 0.3f;
		}

		
		public void SetDimensions(float width, float height)
		{
			int i = 0;
			int pointsLength = _points.Length;
			int vertexIndex = 0;
			float totalDistance = 0f;
			_points[i] = GameDefs.vectorZero;
			i++;
			// First corner: an arc around a centre kCurveSize in from the left and top, swept from
			// 180 to 90 degrees, so the path turns from going up to going right.
			CurveTo(new Vector3(kCurveSize, height - kCurveSize, 0f), 180f, 90f, kCurveSize, _points, i);
			i += kCurvePrecision;
			// Second corner: an arc from 90 to 0 degrees near the right edge, turning the path
			// downward toward the end point (width, 0).
			CurveTo(new Vector3(width - kCurveSize, height - kCurveSize, 0f), 90f, 0f, kCurveSize, _points, i);
			i += kCurvePrecision;
			_points[i] = new Vector3(width, 0f, 0f);
			for(i = 0; i < pointsLength; i++)
			{
				Vector3 current = _points[i];
				Vector3 previous = i - 1 < 0 ? current : _points[i - 1];
				totalDistance += Vector2.Distance(current, previous);
				// The offset is perpendicular to the segment from the previous point, at the
				// segment angle plus 90 degrees. The first point has no previous point, so -PI
				// gives it an offset along negative x.
				float angle = (i - 1) < 0 ? -Mathf.PI : Mathf.Atan2(current.y - previous.y, current.x - previous.x) + (Mathf.PI * 0.5f);
				Vector3 offset = new Vector3(Mathf.Cos(angle) * _lineWidth, Mathf.Sin(angle) * _lineWidth, 0f);
				// left and right each lie lineWidth from the point, so the ribbon is twice
				// lineWidth wide.
				Vector3 left = current + offset;
				Vector3 right = current - offset;
				_vertices[vertexIndex] = left;
				_vertices[vertexIndex + 1] = right;
				vertexIndex += 2;
			}
			vertexIndex = 0;
			float distance = 0f;
			for(i = 0; i < pointsLength; i++)
			{
				Vector3 current = _points[i];
				Vector3 next = (i + 1) >= pointsLength ? current : _points[i + 1];
				// V runs from 0 at the start to 1 at the end, by distance along the path; U is 0
				// on one edge and 1 on the other. Distance is added after writing, so each point
				// gets the length up to itself.
				_uv[vertexIndex] = new Vector2(0f, distance / totalDistance);
				_uv[vertexIndex + 1] = new Vector2(1f, distance / totalDistance);
				vertexIndex += 2;
				distance += Vector2.Distance(current, next);
			}
			_mesh.vertices = _vertices;
			_mesh.uv = _uv;
		}
		
		
		private void CurveTo(Vector3 center, float angleFrom, float angleTo, float radius, Vector3[] points, int pi)
		{
			// Steps the interpolation factor in tenths from 0 towards 1, writing one point per
			// step from index pi onward.
			float delta = 1f / kCurvePrecision;
			for(float f = 0f; f <= 1f; f += delta)
			{
				// LerpAngle takes the shorter way round, so 180 to 90 and 90 to 0 each sweep a
				// quarter circle.
				float angle = Mathf.LerpAngle(angleFrom, angleTo, f);
				float x = Mathf.Cos(angle * Mathf.Deg2Rad) * radius;
				float y = Mathf.Sin(angle * Mathf.Deg2Rad) * radius;
				points[pi] = center + new Vector3(x, y, 0f);
				pi++;
			}
		}
	}
}
