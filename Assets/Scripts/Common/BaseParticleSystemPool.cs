/*
 * Defines what every effect pool provides: an Initialize coroutine that sets IsReady when
 * finished, a size check, and SafeActivate overloads that place an effect at an anchor with an
 * optional rotation or tint.
 */
using UnityEngine;
using System.Collections;

namespace Assets.Scripts.Common
{
    public abstract class BaseParticleSystemPool : MonoBehaviour
    {
        public bool IsReady { get; protected set; }

        public abstract IEnumerator Initialize();

        public abstract void CheckPoolSize();

        public abstract void SafeActivate(GameObject anchor, Vector3 localPosition);

        public abstract void SafeActivate(GameObject anchor, Vector3 localPosition, float rotationZ);

        public abstract void SafeActivate(GameObject anchor, Vector3 localPosition, Color color);
    }
}
