/*
 * Draws a Rect's four edges as debug lines at depth z, corner to corner, in the given color. The
 * time is the duration in seconds, and 0 shows the lines for one frame.
 */
using UnityEngine;

public static class UtilsDebug
{
        public static void DrawRect(Rect b, Color color, float time = 0, float z = 0)
        {
            Debug.DrawLine(new Vector3(b.xMin, b.yMin, z), new Vector3(b.xMax, b.yMin, z), color, time);
            Debug.DrawLine(new Vector3(b.xMax, b.yMin, z), new Vector3(b.xMax, b.yMax, z), color, time);
            Debug.DrawLine(new Vector3(b.xMax, b.yMax, z), new Vector3(b.xMin, b.yMax, z), color, time);
            Debug.DrawLine(new Vector3(b.xMin, b.yMax, z), new Vector3(b.xMin, b.yMin, z), color, time);
        }
}
