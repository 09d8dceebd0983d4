/*
 * Pinch zoom for two tracked fingers. The change in their screen distance sets a zoom between 0.5
 * and 1, and the camera is then kept inside the level. Any new touch or lift ends the pinch,
 * either returning to the finishing state or waiting until all fingers are lifted.
 */
using UnityEngine;

namespace Assets.Scripts.Runtime
{
    public class ObserveScaleCameraState : CameraState
    {
        private Vector3 firstFingerPosition;
        private readonly int firstFinger;
        private Vector3 secondFingerPosition;
        private readonly int secondFinger;
        private readonly Camera mainCamera;
        private readonly Assets.Scripts.Model.LevelModel level;
        private readonly float initialDistance;
        private readonly tk2dCamera tk2DCamera;
        private readonly float initialZoom;
        private readonly CameraState finishState;
        public ObserveScaleCameraState(MainModel model, Vector3 firstFingerPosition, int firstFinger, Vector3 secondFingerPosition, int secondFinger, CameraState finishState)
            : base(model)
        {
            this.firstFingerPosition = firstFingerPosition;
            this.firstFinger = firstFinger;
            this.secondFingerPosition = secondFingerPosition;
            this.secondFinger = secondFinger;
            this.finishState = finishState;
            mainCamera = model.MainCamera.camera;
            level = model.CurrentLevel;
            initialDistance = Vector3.Distance(firstFingerPosition, secondFingerPosition);
            tk2DCamera = model.MainCamera;
            initialZoom = tk2DCamera.ZoomFactor;
        }

        public override void OnTouchMove(int touchCount, Vector3 pos, int finger)
        {
            if (finger == firstFinger)
            {
                firstFingerPosition = pos;
            } else if(finger == secondFinger)
            {
                secondFingerPosition = pos;
            }
            // A move by a third finger changes no position but still recomputes the same zoom.
            var distance = Vector3.Distance(firstFingerPosition, secondFingerPosition);
            // 150 screen units of distance change covers the full zoom range. Lerp clamps t at 1,
            // so a larger change gives the same result as 150.
            var normalizedDistance = Mathf.Abs(initialDistance - distance) / 150;
            // Spreading moves the zoom toward 1 and pinching moves it toward 0.5. For example,
            // with a zoom of 0.75 at the start, spreading the fingers by 75 gives t 0.5 and a zoom
            // of 0.875.
            var zoom = distance > initialDistance
                           ? Mathf.Lerp(initialZoom, 1f, normalizedDistance)
                           : Mathf.Lerp(initialZoom, 0.5f, normalizedDistance);
            tk2DCamera.ZoomFactor = Mathf.Clamp(zoom, 0.5f, 1f);
            tk2DCamera.UpdateCameraMatrix();
            // LimitPosition can raise the zoom again when the view would be larger than the grid.
            mainCamera.transform.position = CameraLimits.LimitPosition(tk2DCamera, mainCamera, level,
                                                                        mainCamera.transform.position);
        }

        public override void OnTouchDown(int touchCount, Vector3 pos, int finger)
        {
            // Any extra touch abandons the pinch instead of tracking a third finger.
            model.SetCameraState(new WaitForFinishCameraState(model, finishState));
        }

        public override void OnTouchUp(int touchCount, Vector3 pos, int finger)
        {
            if (touchCount == 0)
            {
                model.SetCameraState(finishState);
            }
            else
            {
                // When fingers remain, the state waits for all of them to lift, so a leftover
                // finger cannot start a drag.
                model.SetCameraState(new WaitForFinishCameraState(model, finishState));
            }
        }
    }
}
