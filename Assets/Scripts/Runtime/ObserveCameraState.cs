/*
 * The idle observing state: a single-finger touch starts a drag, and the drag returns to this same
 * state when it finishes.
 */
using UnityEngine;

namespace Assets.Scripts.Runtime
{
    public class ObserveCameraState : CameraState
    {
        public ObserveCameraState(MainModel model) : base(model) { }

        public override void OnTouchDown(int touchCount, Vector3 pos, int finger)
        {
            if (touchCount == 1)
            {
                model.SetCameraState(new ObserveMoveCameraState(model, pos, finger, this));
            }
        }
    }
}
