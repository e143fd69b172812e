/*
 * Drives the two game cameras around a ground plane at y 0. It keeps one remembered position for
 * the 45-degree angled view and one for the straight-down flat view. Focus points come from a ray
 * cast through the screen centre onto the ground. Rotations and mode switches move the stored
 * position about that point, and `UpdateCamera` tweens the main camera there over 0.3 s. `Setup`
 * must run first, since it finds the child cameras and records the screen centre. `ResetCamera`
 * and `SetCameraRotation` change both cameras at once, while `MoveCamera` and the tweens move only
 * `cameraGame`.
 */
using UnityEngine;
using DG.Tweening;
using Causality.IO;

namespace Causality.Game
{
    public sealed class SceneComponents : MonoBehaviour
    {
        public bool flatCameraMode{get; private set;}
        public Camera cameraGame{get; private set;}
        public Camera cameraGameTop{get; private set;}
        public Plane ground{get; private set;}

        /// <summary>
        /// Quarter-turn count used as a multiple of 90 degrees of yaw. C#'s % keeps the sign, so it
        /// ranges from -3 to 3; for example, 0 plus -1 gives -1, a yaw of 45 - 90 = -45.
        /// </summary>
        private int _cameraRotation = 0;
        /// <summary>
        /// Captured once in Setup from the camera's pixel size.
        /// </summary>
        private Vector3 _screenCenter;
        private Vector3 _posFlat;
        private Vector3 _posAngled;
        /// <summary>
        /// Free yaw last applied by SetCameraRotation, kept apart from the quarter turns.
        /// </summary>
        private float _rotationAmount;

        public void Setup()
        {
            _rotationAmount = 0;
            flatCameraMode = false;
            ground = new Plane(Vector3.up, GameDefs.vectorZero);

            cameraGame = transform.FindChild("CameraGame").GetComponent<Camera>();
            cameraGameTop = transform.FindChild("CameraGameTop").GetComponent<Camera>();

            _posAngled = cameraGame.transform.position;
            _screenCenter = new Vector3(cameraGame.pixelWidth/2, cameraGame.pixelHeight/2, 0);
            _cameraRotation = 0;            
        }


        public void ResetCamera(Vector3 cameraStart)
        {
            // assume camera is always looking down on an angle
            Vector3 offset = Quaternion.Euler(-45, 45, 0) * new Vector3(0, 10, 0);
            Vector3 position = new Vector3(cameraStart.x, 0, cameraStart.z) + offset;

            cameraGame.transform.position = position;
            cameraGameTop.transform.position = position;

            // Only the angled slot is updated; the flat position is unchanged.
            _posAngled = cameraGame.transform.position;
        }

        public void MoveCamera(Vector3 amount)
        {
            // Subtracts, so a positive amount moves the camera the opposite way.
            cameraGame.transform.position -= amount;

            // Stores the result in the active mode's slot, so switching modes keeps the panned
            // position.
            if (flatCameraMode)
            {
                _posFlat = cameraGame.transform.position;
            }
            else
            {
                _posAngled = cameraGame.transform.position;
            }
        }

        public void RotateCamera(int dir)
        {
            // Limits each call to one quarter turn; a dir of 0 leaves the rotation unchanged but
            // still restarts the tweens.
            dir = Mathf.Clamp(dir, -1, 1);
            _cameraRotation = (_cameraRotation + dir) % 4;

            Vector3 focusPoint = GetCameraFocusPosition(_screenCenter);

            // rotate camera position according to its current position
            Vector3 dist = _posAngled - focusPoint;
            // Swings the stored angled position 90*dir degrees about the ground point at the
            // screen centre.
            _posAngled = focusPoint + Quaternion.Euler(0, 90*dir, 0)*dist;

            UpdateCamera();
        }

        public void RotateCamera(float amount)
        {
            SetCameraRotation(_rotationAmount + amount);
        }

        /// <summary>
        /// Sets the rotation right away with no tween; position is rotated about the focus by the
        /// change from the last rotation set, but only stored, not applied.
        /// </summary>
        public void SetCameraRotation(float rotationY)
        {
            Vector3 focusPoint = GetCameraFocusPosition(_screenCenter);

            // rotate camera position according to its current position
            Vector3 dist = _posAngled - focusPoint;
            // Example: going from 30 to 45 swings the stored position 15 degrees about the focus.
            _posAngled = focusPoint + Quaternion.Euler(0, rotationY - _rotationAmount, 0)*dist;
            _rotationAmount = rotationY;


            Vector3 euler = new Vector3(45, 45 + rotationY, 0);
            cameraGame.transform.localEulerAngles = euler;
            cameraGameTop.transform.localEulerAngles = euler;
        }

        public void ToggleCameraMode(bool flat)
        {
            if (flatCameraMode == flat)
            {
                return;
            }

            Vector3 pos = cameraGame.transform.position;
            // Taken before the mode flag changes, so it uses the current view.
            Vector3 focusPoint = GetCameraFocusPosition(_screenCenter);


            flatCameraMode = flat;

            if (flatCameraMode)
            {
                float distance = Vector3.Distance(pos, focusPoint);
                _posFlat = focusPoint;
                // Places the flat camera straight above the focus at the same distance. For
                // example, a camera 10 units from focus (2,0,3) gives (2,10,3).
                _posFlat.y = distance;
            }
            else
            {
                Vector3 dist = pos - focusPoint;
                // With rotation 0 and a straight-down offset of (0,10,0), this gives about (-5,
                // 7.07, -5), matching ResetCamera's angled offset.
                _posAngled = focusPoint + Quaternion.Euler(45, -180 + (45 + 90 * _cameraRotation), 0) * dist;
            }

            UpdateCamera();
        }

        public Vector3 GetCameraFocusPosition(Vector3 mp)
        {
            Ray ray = cameraGame.ScreenPointToRay(mp);

            float distance = 0.0f;
            if (ground.Raycast(ray, out distance))
            {
                return ray.GetPoint(distance);
            }

            // A ray parallel to or pointing away from the ground does not hit it, so
            // GameDefs.vectorZero is returned.
            return GameDefs.vectorZero;
        }

        private void UpdateCamera()
        {
            Vector3 position = GameDefs.vectorZero;
            Vector3 rotation = GameDefs.vectorZero;

            if (flatCameraMode)
            {
                position = _posFlat;
                rotation = new Vector3(90, 90 * _cameraRotation, 0);
            }
            else
            {
                position = _posAngled;
                rotation = new Vector3(45, 45 + 90 * _cameraRotation, 0);
            }

            // Kills earlier tweens so that two rotations or moves do not run together.
            cameraGame.transform.DOKill();
            cameraGame.transform.DOLocalRotate(rotation, 0.3f).SetEase(Ease.InOutQuad);
            cameraGame.transform.DOMove(position, 0.3f).SetEase(Ease.InOutQuad);
        }
    }
}
