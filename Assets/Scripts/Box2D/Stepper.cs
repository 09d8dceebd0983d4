using UnityEngine;

namespace Assets.Scripts.Box2D
{
    /// <summary>
    /// Steps the physics world once per fixed update while it is enabled (F.Enable).
    /// </summary>
    internal class Stepper : MonoBehaviour
    {
        private void FixedUpdate()
        {
            F.f_step(Time.fixedDeltaTime);
        }
    }
}
