using UnityEngine;

namespace Assets.Scripts.Box2D
{
    /// <summary>
    /// A box of Size centred at Center in local space.
    /// </summary>
    public class Box : Shape
    {
        public Vector2 Size;
        public Vector2 Center;

        public override void CreateFixtures(long body)
        {
            Vector3 center = WorldPoint(Center);
            long fixture = F.f_create_box(body, center.x, center.y, Size.x, Size.y,
                Transform.eulerAngles.z * Mathf.Deg2Rad, Friction, 0f, Density, false);
            F.f_set_layer(fixture, gameObject.layer);
        }
    }
}
