using UnityEngine;

namespace Assets.Scripts.Runtime
{
    /// <summary>
    /// Target that CameraFollowState follows while UpdateEnabled is true.
    /// </summary>
    public interface ICameraPosition
    {
        bool UpdateEnabled { get; }

        Vector3 GetPosition();
    }
}
