/*
 * Ignores all touches until no finger is down and then switches to the finishing state. The touch
 * count is checked after setup, on every frame and on every lift, so the switch happens at the
 * first point when no finger is down.
 */
using UnityEngine;

namespace Assets.Scripts.Runtime
{
    public class WaitForFinishCameraState : CameraState
    {
        private readonly CameraState finishState;
        public WaitForFinishCameraState(MainModel model, CameraState finishState) : base(model)
        {
            this.finishState = finishState;
        }

        public override void PostInitialize()
        {
            if (model.InputTouchCount == 0)
            {
                model.SetCameraState(finishState);
            }
        }

        public override void Update(float deltaTime)
        {
            if (model.InputTouchCount == 0)
            {
                model.SetCameraState(finishState);
            }
        }

        public override void OnTouchUp(int touchCount, Vector3 pos, int finger)
        {
            if (touchCount == 0)
            {
                model.SetCameraState(finishState);
            }
        }
    }
}
