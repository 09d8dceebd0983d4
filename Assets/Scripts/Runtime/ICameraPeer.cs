using UnityEngine;

namespace Assets.Scripts.Runtime
{
    /// <summary>
    /// A game state that takes single touches from the camera, in world coordinates. OnTouchDown
    /// returns false to leave the touch to the camera.
    /// </summary>
    public interface ICameraPeer
    {
        bool OnTouchDown(Vector3 worldPos, int finger);

        void OnTouchMove(Vector3 worldPos);

        void OnTouchUp(Vector3 worldPos);
    }
}
