using System;
using UnityEngine;

namespace Assets.Scripts.Box2D
{
    /// <summary>
    /// A physics shape on a GameObject; level terrain shapes put their fixtures on the level body.
    /// </summary>
    public abstract class Shape : MonoBehaviour
    {
        public float Friction;
        public float Density;
        public bool IsStatic;

        [NonSerialized, HideInInspector]
        public Transform Transform;
        [NonSerialized, HideInInspector]
        public long Body;
        [NonSerialized, HideInInspector]
        public long Fixture;

        protected virtual void Awake()
        {
            Transform = transform;
        }

        /// <summary>
        /// Adds this shape, placed by its transform's position and rotation and on its GameObject's
        /// layer, to a body lying at the origin unrotated.
        /// </summary>
        public abstract void CreateFixtures(long body);

        protected Vector3 WorldPoint(Vector2 local)
        {
            return Transform.position + Transform.rotation * new Vector3(local.x, local.y, 0f);
        }
    }
}
