using UnityEngine;

namespace Causality.Game.Display.FX {
    /// <summary>
    /// A 4D shape turned in its six planes (angles in degrees) and seen in perspective along the
    /// w axis; viewingAngle is that 4D field of view, so a wider angle shrinks the far cube more.
    /// </summary>
    public class Tesseract : MonoBehaviour {
        public float viewingAngle = 10f;

        public float rotationXY;
        public float rotationYZ;
        public float rotationZX;
        public float rotationXW;
        public float rotationYW;
        public float rotationZW;

        public void GenerateVertices (Vector3[] target, Vector4[] points) {
            float eye = 1f / Mathf.Tan(viewingAngle * 0.5f * Mathf.Deg2Rad);

            for (int i = 0; i < points.Length; i++) {
                Vector4 p = points[i];
                Rotate(ref p.x, ref p.y, rotationXY);
                Rotate(ref p.y, ref p.z, rotationYZ);
                Rotate(ref p.z, ref p.x, rotationZX);
                Rotate(ref p.x, ref p.w, rotationXW);
                Rotate(ref p.y, ref p.w, rotationYW);
                Rotate(ref p.z, ref p.w, rotationZW);

                // Points nearer the eye (larger w) come out larger.
                float scale = eye / (eye + 2f - p.w);
                target[i] = new Vector3(p.x * scale, p.y * scale, p.z * scale);
            }
        }

        private static void Rotate (ref float a, ref float b, float degrees) {
            float r = degrees * Mathf.Deg2Rad;
            float c = Mathf.Cos(r);
            float s = Mathf.Sin(r);
            float na = a * c - b * s;
            b = a * s + b * c;
            a = na;
        }
    }
}
