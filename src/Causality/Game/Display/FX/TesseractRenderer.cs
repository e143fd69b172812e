/*
 * Drives a sibling Tesseract component and draws its projected corners as one mesh. Each frame,
 * Update asks Tesseract to fill the vertices array from kTesseractPoints and pushes that array
 * into the mesh. In play mode, Update first sets three rotation angles from the clock. Start must
 * run first, since it creates the vertices array and the mesh. Start also builds two fixed index
 * sets from kTesseractPlanes: filled triangles in submesh 0 and edge lines in submesh 1. Other
 * components read the public vertices array.
 */
using UnityEngine;

namespace Causality.Game.Display.FX {
    /// <summary>
    /// Requiring Tesseract means GetComponent in Start normally finds it; the AddComponent branch
    /// covers the case where it is absent.
    /// </summary>
    [RequireComponent(typeof(MeshFilter), typeof(MeshRenderer), typeof(Tesseract))]
    [ExecuteInEditMode()]
    public class TesseractRenderer : MonoBehaviour {
        private Tesseract _tesseract;

        /// <summary>
        /// One projected 3D position per entry of kTesseractPoints; null until Start, then
        /// overwritten in place every Update.
        /// </summary>
        public Vector3[] vertices { get; private set; }

        private Mesh _mesh;
        private MeshFilter _filter;
        public bool rotating = true;
        /// <summary>
        /// Copied into the mesh only in Start, so colour changes made later do not reach the mesh.
        /// </summary>
        public Color32[] vertexColors;

        public TesseractRenderer () {
            // Sixteen entries, each defaulting to all-zero Color32 until assigned.
            vertexColors = new Color32[16];
        }

        protected void Start () {
            _tesseract = GetComponent<Tesseract>();
            if (_tesseract == null) {
                _tesseract = gameObject.AddComponent<Tesseract>();
            }

            vertices = new Vector3[UtilsGeom4D.kTesseractPoints.Length];

            _mesh = new Mesh();
            // Two submeshes let the MeshRenderer draw the filled planes and their outlines with
            // separate materials.
            _mesh.subMeshCount = 2;
            _mesh.vertices = vertices;
            _mesh.colors32 = vertexColors;
            _mesh.MarkDynamic();

            // Vertices are assigned before SetIndices, since index values are checked against the
            // current vertex count.
            GeneratePlaneMesh(_mesh);
            GenerateLineMesh(_mesh, 1);

            _filter = GetComponent<MeshFilter>();
            _filter.mesh = _mesh;
        }

        protected void OnDestroy () {
            if (_mesh != null) {
                // Destroy is only valid in play mode; in edit mode, which ExecuteInEditMode
                // enables, DestroyImmediate is required.
                if (Application.isPlaying) {
                    Destroy(_mesh);
                } else {
                    DestroyImmediate(_mesh);
                }
            }

            _mesh = null;
        }

        protected void Update () {
            if (Application.isPlaying && rotating) {
                // Angles grow with time at rates of 15, 10 and 17 per second; at t = 2 s they are
                // 30, 20 and 34.
                _tesseract.rotationXW = Time.time * 15f;
                _tesseract.rotationXY = Time.time * 10f;
                _tesseract.rotationYZ = Time.time * 17f;
            }
            // Runs in edit mode as well, so rotation values set outside play mode still reshape
            // the mesh.
            _tesseract.GenerateVertices(vertices, UtilsGeom4D.kTesseractPoints);

            _mesh.vertices = vertices;
        }

        public void GenerateLineMesh (Mesh targetMesh, int submesh = 0) {
            int ti = 0;

            int count = UtilsGeom4D.kTesseractPlanes.GetLength(0);
            // Each plane row lists four corners; every edge takes two indices, so row (a,b,c,d)
            // yields a-b, b-c, c-d, d-a.
            int[] planeTriangles = new int[8 * count]; // 4 lines per plane

            for (int i = 0; i < count; i++) {
                planeTriangles[ti] = UtilsGeom4D.kTesseractPlanes[i, 0];
                planeTriangles[ti + 1] = UtilsGeom4D.kTesseractPlanes[i, 1];
                planeTriangles[ti + 2] = UtilsGeom4D.kTesseractPlanes[i, 1];
                planeTriangles[ti + 3] = UtilsGeom4D.kTesseractPlanes[i, 2];
                planeTriangles[ti + 4] = UtilsGeom4D.kTesseractPlanes[i, 2];
                planeTriangles[ti + 5] = UtilsGeom4D.kTesseractPlanes[i, 3];
                planeTriangles[ti + 6] = UtilsGeom4D.kTesseractPlanes[i, 3];
                planeTriangles[ti + 7] = UtilsGeom4D.kTesseractPlanes[i, 0];

                ti += 8;
            }

            // Lines topology reads the index array in pairs, one segment per pair.
            targetMesh.SetIndices(planeTriangles, MeshTopology.Lines, submesh);
        }

        public void GeneratePlaneMesh (Mesh targetMesh, int submesh = 0) {
            int ti = 0;

            int count = UtilsGeom4D.kTesseractPlanes.GetLength(0);
            // Row (a,b,c,d) becomes triangles a,b,d and b,c,d, which assumes the corners are
            // listed in order around the face.
            int[] planeTriangles = new int[6 * count]; // 2 triangles per plane
            
            for (int i = 0; i < count; i++) {
                planeTriangles[ti] = UtilsGeom4D.kTesseractPlanes[i, 0];
                planeTriangles[ti + 1] = UtilsGeom4D.kTesseractPlanes[i, 1];
                planeTriangles[ti + 2] = UtilsGeom4D.kTesseractPlanes[i, 3];

                planeTriangles[ti + 3] = UtilsGeom4D.kTesseractPlanes[i, 1];
                planeTriangles[ti + 4] = UtilsGeom4D.kTesseractPlanes[i, 2];
                planeTriangles[ti + 5] = UtilsGeom4D.kTesseractPlanes[i, 3];

                ti += 6;
            }

            targetMesh.SetIndices(planeTriangles, MeshTopology.Triangles, submesh);
        }
    }
}
