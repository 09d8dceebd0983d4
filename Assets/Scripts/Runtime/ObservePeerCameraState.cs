/*
 * Lets a peer object claim a single touch, converted to world coordinates, before it becomes a
 * camera drag.
 */
using UnityEngine;

namespace Assets.Scripts.Runtime
{
    public class ObservePeerCameraState : ObserveCameraState
    {
        private readonly ICameraPeer peer;
        public ObservePeerCameraState(MainModel model, ICameraPeer peer)
            : base(model)
        {
            this.peer = peer;
        }

        public override void OnTouchDown(int touchCount, Vector3 pos, int finger)
        {
            var p = model.MainCamera.camera.ScreenToWorldPoint(pos);
            // Touches the peer declines, and all multi-touch, fall back to the base handling.
            if (touchCount != 1 || !peer.OnTouchDown(p, finger))
                base.OnTouchDown(touchCount, pos, finger);
        }
    }

    /// <summary>
    /// Forwards move and lift of the claiming finger to the peer in world coordinates. It changes
    /// no camera state itself.
    /// </summary>
    public class ProcessPeerCameraState : CameraState
    {
        private readonly int initialFinger;
        private readonly ICameraPeer peer;
        private readonly Camera mainCamera;
        public ProcessPeerCameraState(MainModel model, ICameraPeer peer, int initialFinger)
            : base(model)
        {
            this.peer = peer;
            this.initialFinger = initialFinger;
            mainCamera = model.MainCamera.camera;
        }

        public override void OnTouchMove(int touchCount, Vector3 pos, int finger)
        {
            if (finger == initialFinger)
                peer.OnTouchMove(mainCamera.ScreenToWorldPoint(pos));
        }

        public override void OnTouchUp(int touchCount, Vector3 pos, int finger)
        {
            if (finger == initialFinger)
                peer.OnTouchUp(mainCamera.ScreenToWorldPoint(pos));
        }
    }
}
