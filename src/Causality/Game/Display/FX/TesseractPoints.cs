/*
 * Builds one quad per tesseract point and refreshes it each frame, driven by a TesseractRenderer.
 * Awake creates the mesh, with quad corners as small offsets around the origin. Update then copies
 * each point's projected position from target.vertices into all four normals of that point's quad.
 * The corner offsets never move, so a point's location reaches the renderer only through the
 * normal channel. SetColor writes the material colour and does nothing until Awake has run.
 */
using UnityEngine;

namespace Causality.Game.Display.FX {
    /// <summary>
    /// Renders tesseract points as sprites, oriented by the renderers
    /// vertices in 3D space.
    /// </summary>
    [RequireComponent(typeof(MeshFilter), typeof(MeshRenderer))]
    [ExecuteInEditMode()]
    public class TesseractPoints : MonoBehaviour {
        public TesseractRenderer target;

        /// <summary>
        /// Corner offsets, four per point in kTesseractPoints order; filled once in Awake and
        /// reused unchanged every frame.
        /// </summary>
        private Vector3[] _vertices;
        /// <summary>
        /// All four corners of a point share one normal, the point's current 3D position, rewritten
        /// in each Update.
        /// </summary>
        private Vector3[] _normals;
        private Mesh _mesh;

        private MeshFilter _filter;
        private MeshRenderer _renderer;

        /// <summary>
        /// Read only in Awake, so changing it after the mesh is built leaves the quads at their old
        /// size.
        /// </summary>
        public float size = 0.02f;

        protected void Awake () {
            int pointsCount = UtilsGeom4D.kTesseractPoints.Length;

            _vertices = new Vector3[pointsCount * 4]; // 4 vertices per point

            _normals = new Vector3[pointsCount * 4];

            int[] triangles = new int[pointsCount * 6];
            Vector2[] uvs = new Vector2[pointsCount * 4];

            int vi = 0;
            int ui = 0;
            for (int i = 0; i < pointsCount; i++) {
                // We generate a quad from two triangles
                // and reference the 4 vertices per-point
                triangles[ui] = vi;
                triangles[ui + 1] = vi + 1;
                triangles[ui + 2] = vi + 3;
                triangles[ui + 3] = vi + 1;
                triangles[ui + 4] = vi + 2;
                triangles[ui + 5] = vi + 3;

                _vertices[vi] = new Vector3(-size, -size);
                _vertices[vi + 1] = new Vector3(size, -size);
                _vertices[vi + 2] = new Vector3(size, size);
                _vertices[vi + 3] = new Vector3(-size, size);

                uvs[vi] = new Vector2(0f, 0f);
                uvs[vi + 1] = new Vector2(1f, 0f);
                uvs[vi + 2] = new Vector2(1f, 1f);
                uvs[vi + 3] = new Vector2(0f, 1f);

                ui += 6;
                vi += 4;
            }

            _mesh = new Mesh();
            _mesh.vertices = _vertices;
            _mesh.normals = _normals;
            _mesh.triangles = triangles;
            _mesh.uv = uvs;
            _mesh.MarkDynamic();

            _filter = GetComponent<MeshFilter>();
            _filter.mesh = _mesh;

            _renderer = GetComponent<MeshRenderer>();
        }

        public void SetColor (Color c) {
            if (_renderer == null) return;
            _renderer.material.SetColor("_Color", c);
        }

        protected void Update () {
            if (target == null) return;

            int count = UtilsGeom4D.kTesseractPoints.Length;

            int ni = 0;
            for (int i = 0; i < count; i++) {
                // Point i matches index i of target.vertices, so the target must hold at least
                // kTesseractPoints.Length entries.
                Vector3 x = target.vertices[i];

                _normals[ni] = x;
                _normals[ni + 1] = x;
                _normals[ni + 2] = x;
                _normals[ni + 3] = x;

                ni += 4;
            }

            // Mesh copies arrays on assignment, so edits to _normals stay invisible until the
            // array is assigned again.
            _mesh.vertices = _vertices;
            _mesh.normals = _normals;
        }
    }
}
