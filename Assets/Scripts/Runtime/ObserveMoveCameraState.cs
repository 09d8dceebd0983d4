/*
 * Pans the camera while the first finger drags and returns to the state that started the drag when
 * that finger lifts. A second touch hands off to pinch zooming, using the first finger's latest
 * screen position.
 */
using UnityEngine;

namespace Assets.Scripts.Runtime
{
    public class ObserveMoveCameraState : CameraState
    {
        private readonly int firstFinger;
        private readonly Vector3 firstFingerPosition;
        /// <summary>
        /// Kept in screen coordinates so that the handoff to pinch starts from where the finger is
        /// now.
        /// </summary>
        private Vector3 currentFingerPosition;
        private readonly Vector3 cameraStartPosition;
        private readonly Camera mainCamera;
        private readonly tk2dCamera tk2DCamera;
        private readonly Assets.Scripts.Model.LevelModel level;
        private readonly CameraState finishState;

        public ObserveMoveCameraState(MainModel model, Vector3 pos, int firstFinger, CameraState finishState)
            : base(model)
        {
            this.firstFinger = firstFinger;
            this.finishState = finishState;
            tk2DCamera = model.MainCamera;
            mainCamera = model.MainCamera.camera;
            firstFingerPosition = pos;
            currentFingerPosition = pos;
            cameraStartPosition = mainCamera.transform.position;
            level = model.CurrentLevel;
        }

        /// <summary>
        /// A lift by any other finger is ignored.
        /// </summary>
        public override void OnTouchUp(int touchCount, Vector3 pos, int finger)
        {
            if (finger == firstFinger)
            {
                model.SetCameraState(finishState);
            }
        }

        public override void OnTouchMove(int touchCount, Vector3 pos, int finger)
        {
            if (finger != firstFinger)
                return;
            currentFingerPosition = pos;
            // Both points are converted with the same camera at the same moment, so the camera's
            // own translation cancels out. Only the finger's screen offset, in world units,
            // remains.
            pos = mainCamera.ScreenToWorldPoint(pos);
            var old = mainCamera.ScreenToWorldPoint(firstFingerPosition);
            // The offset is applied against the camera's start position, in the opposite direction
            // to the finger. A finger moved 2 world units right puts the camera 2 left of where it
            // started, so the content follows the finger.
            mainCamera.transform.position = CameraLimits.LimitPosition(tk2DCamera, mainCamera, level,
                                                                        cameraStartPosition + new Vector3(
                                                                            old.x - pos.x, old.y - pos.y));
        }

        public override void OnTouchDown(int touchCount, Vector3 pos, int finger)
        {
            // A second finger turns the drag into a pinch from where the first finger is now, keeping
            // the finishing state.
            if (touchCount == 2)
            {
                model.SetCameraState(new ObserveScaleCameraState(model, currentFingerPosition, firstFinger, pos, finger,
                                                                 finishState));
            }
        }
    }
}
