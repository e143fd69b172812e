using UnityEngine;

public static class UtilsCamera
{
    /// <summary>
    /// This function takes a bounds structure that is in world-space and
    /// outputs a viewport rectangle that represents that bounds. The
    /// output rect can then be used to render labels in the correct
    /// position using an overlaid camera in orthographic projection
    /// mode or with normalized device coords.
    /// </summary>
    public static Rect BoundsToScreenRect(Bounds bounds)
    {
        // Corners are projected at z 0 through Camera.main, not through any camera rendering the
        // bounds.
        Vector3 topLeft = Camera.main.WorldToScreenPoint(new Vector3(bounds.min.x, bounds.max.y, 0));
        Vector3 bottomRight = Camera.main.WorldToScreenPoint(new Vector3(bounds.max.x, bounds.min.y, 0));

        // Screen y grows upward, so it is flipped to a top-down origin, e.g. Screen.height 768 and
        // topLeft.y 700 give rect y 68.
        return new Rect(topLeft.x, Screen.height - topLeft.y, bottomRight.x - topLeft.x, topLeft.y - bottomRight.y);
    }

    public static Rect GetCameraWorldRect(Camera cam)
    {
        // Corners are taken at screen depth 0, which gives the view rect for an orthographic
        // camera, whose x and y do not vary with depth.
        Vector3 start = cam.ScreenToWorldPoint(new Vector3(0, 0, 0));
        Vector3 end = cam.ScreenToWorldPoint(new Vector3(cam.pixelWidth, cam.pixelHeight, 0));
        return new Rect(start.x, start.y, end.x - start.x, end.y - start.y);
    }

    /// <summary>
    /// Transforms local object space coordinates onto the screen, based on the
    /// given camera
    /// </summary>
    public static Matrix4x4 MVP(Camera cam, Matrix4x4 transformLocalToWorld)
    {
        // Matrices apply right to left: local to world, then world to camera, then projection.
        return cam.projectionMatrix * cam.worldToCameraMatrix * transformLocalToWorld;
    }

    /// <summary>
    /// Transforms screen space into object space, based on the given camera
    /// </summary>
    public static Matrix4x4 MVPi(Camera cam, Matrix4x4 transformWorldToLocal)
    {
        // The reverse chain of MVP, so the argument must be the world-to-local matrix.
        return transformWorldToLocal * cam.cameraToWorldMatrix * cam.projectionMatrix.inverse;
    }

    public static Matrix4x4 MVP(Matrix4x4 projection, Matrix4x4 worldToCamera, Matrix4x4 transformLocalToWorld)
    {
        return projection * worldToCamera * transformLocalToWorld;
    }

    public static Matrix4x4 MVPi(Matrix4x4 projection, Matrix4x4 cameraToWorld, Matrix4x4 transformWorldToLocal)
    {
        return transformWorldToLocal * cameraToWorld * projection.inverse;
    }

    /// <summary>
    /// Transforms a point from world space onto the viewport given
    /// the local to world transform and a camera.
    /// </summary>
    public static Vector3 WorldToScreen(Camera cam, Matrix4x4 localToWorld, Vector3 worldPoint)
    {
        Matrix4x4 mvp = MVP(cam, localToWorld);
        // MultiplyPoint divides by w, giving normalized device coordinates in -1..1.
        Vector3 v = mvp.MultiplyPoint(worldPoint);

        // Maps -1..1 to 0..pixel size, e.g. x 0 on a 1024-wide camera gives 512; z stays in device
        // depth.
        return new Vector3((v.x + 1) / 2 * cam.pixelWidth,
                            (v.y + 1) / 2 * cam.pixelHeight,
                            v.z);
    }

    /// <summary>
    /// Transforms a point from the viewport onto the world space given the
    /// local to world transform and a camera.
    /// </summary>
    public static Vector3 ScreenToWorld(Camera cam, Matrix4x4 worldToLocal, Vector3 screenPoint)
    {
        // Inverse of the mapping in WorldToScreen: pixel 512 of 1024 gives 0; z must already be
        // device depth.
        var p = new Vector3(
                        (screenPoint.x / cam.pixelWidth) * 2 - 1,
                        (screenPoint.y / cam.pixelHeight) * 2 - 1,
                        screenPoint.z);
        Matrix4x4 mvpi = MVPi(cam, worldToLocal);
        return mvpi.MultiplyPoint(p);
    }

    public static Vector3 SwapPointSpace(Camera from, Camera to, Vector3 point, Matrix4x4 localToWorld, Matrix4x4 worldToLocal)
    {
        // Projects through one camera and unprojects through the other, so the point keeps its
        // screen position.
        Matrix4x4 mvp = MVP(from, localToWorld);
        Matrix4x4 mvpi = MVPi(to, worldToLocal);
        point = mvp.MultiplyPoint(point);
        point = mvpi.MultiplyPoint(point);
        return point;
    }
}
