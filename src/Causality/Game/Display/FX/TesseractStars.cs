/*
 * Scatters count random points through a tesseract and draws each one as a quad with a random
 * size. The class is itself a Tesseract, so it uses its own rotation fields and GenerateVertices.
 * Start picks 4D points on segments between random corner pairs, then builds the quads and a fresh
 * mesh. Each Update fills _flatPoints from the 4D points and writes each 3D position into the
 * normals of that point's quad. When count differs from the built size, Update calls Start again,
 * which rebuilds everything with new random points.
 */
using UnityEngine;

namespace Causality.Game.Display.FX {
    /// <summary>
    /// Renders random points inside a tesseract as sprites, oriented by
    /// their projected positions in 3D space.
    /// </summary>
    [RequireComponent(typeof(MeshFilter), typeof(MeshRenderer))]
    [ExecuteInEditMode()]
    public class TesseractStars : Tesseract {
        /// <summary>
        /// 4D positions fixed in Start; afterwards only the rotation changes where they project.
        /// </summary>
        private Vector4[] _points;
        /// <summary>
        /// Its length records the count the arrays and mesh were built for.
        /// </summary>
        private Vector3[] _flatPoints;
        private Vector3[] _vertices;
        private Vector3[] _normals;
        private Mesh _mesh;

        private MeshFilter _filter;

        [Header("Config")]
        public float sizeMin = 0.02f;
        public float sizeMax = 0.06f;

        /// <summary>
        /// Any change triggers a full rebuild on the next Update; zero gives an empty mesh, and a
        /// negative value makes the array allocation throw.
        /// </summary>
        public int count = 16;

        public bool rotating = true;

        protected void Start () {
            _points = new Vector4[count];
            _flatPoints = new Vector3[count];

            int pointsCount = UtilsGeom4D.kTesseractPoints.Length;
            for (int i = 0; i < count; i++) {
                // Integer Random.Range excludes its upper bound, so both indices stay inside the
                // table; a and b may be the same corner.
                Vector4 a = UtilsGeom4D.kTesseractPoints[Random.Range(0, pointsCount)];
                Vector4 b = UtilsGeom4D.kTesseractPoints[Random.Range(0, pointsCount)];
                // With t in [0,1] the point lies on segment a–b; t = 0.25 puts it a quarter of the
                // way from a to b.
                _points[i] = Vector4.Lerp(a, b, Random.Range(0f, 1f));
            }

            _vertices = new Vector3[count * 4]; // 4 vertices per point

            _normals = new Vector3[count * 4];

            int[] triangles = new int[count * 6];
            Vector2[] uvs = new Vector2[count * 4];

            int vi = 0;
            int ui = 0;
            for (int i = 0; i < count; i++) {
                // We generate a quad from two triangles
                // and reference the 4 vertices per-point
                triangles[ui] = vi;
                triangles[ui+1] = vi+1;
                triangles[ui+2] = vi+3;
                triangles[ui+3] = vi+1;
                triangles[ui+4] = vi+2;
                triangles[ui+5] = vi+3;

                // One size per point, so all four corners of its quad share it.
                float size = Random.Range(sizeMin, sizeMax);
                _vertices[vi] = new Vector3(-size, -size);
                _vertices[vi+1] = new Vector3(size, -size);
                _vertices[vi+2] = new Vector3(size, size);
                _vertices[vi+3] = new Vector3(-size, size);

                uvs[vi] = new Vector2(0f, 0f);
                uvs[vi+1] = new Vector2(1f, 0f);
                uvs[vi+2] = new Vector2(1f, 1f);
                uvs[vi+3] = new Vector2(0f, 1f);

                ui += 6;
                vi += 4;
            }

            // Start runs again when count changes, so the earlier mesh is destroyed.
            if (_mesh != null) DestroyImmediate(_mesh);
            _mesh = new Mesh();
            _mesh.vertices = _vertices;
            _mesh.normals = _normals;
            _mesh.triangles = triangles;
            _mesh.uv = uvs;
            _mesh.MarkDynamic();

            _filter = GetComponent<MeshFilter>();
            _filter.mesh = _mesh;
        }

        protected void Update () {
            if (Application.isPlaying && rotating) {
                // XY turns 1 and YZ 1.4 per second of Time.time; any other rotation fields keep
                // their current values.
                rotationXY = Time.time;
                rotationYZ = Time.time * 1.4f;
            }
            // Catches a changed count before the loops below index the arrays sized for the old
            // count.
            if (_flatPoints.Length != count) {
                Start();
            }

            // Fills _flatPoints with one 3D position per 4D point, using the rotation fields set
            // above.
            GenerateVertices(_flatPoints, _points);

            int ni = 0;
            for (int i = 0; i < count; i++) {
                Vector3 x = _flatPoints[i];
                
                _normals[ni] = x;
                _normals[ni+1] = x;
                _normals[ni+2] = x;
                _normals[ni+3] = x;

                ni += 4;
            }

            _mesh.vertices = _vertices;
            _mesh.normals = _normals;
        }

        protected void OnDestroy () {
            // Frees the mesh created in the most recent Start.
            if (_mesh != null) DestroyImmediate(_mesh);
        }
    }
}
