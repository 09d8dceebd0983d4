using UnityEngine;

namespace Assets.Scripts.Box2D
{
    /// <summary>
    /// A circle of Radius centred at Position in local space.
    /// </summary>
    public class Circle : Shape
    {
        public float Radius;
        public Vector2 Position;

        public override void CreateFixtures(long body)
        {
            Vector3 center = WorldPoint(Position);
            long fixture = F.f_create_circle(body, center.x, center.y, Radius, Friction, 0f, Density);
            F.f_set_layer(fixture, gameObject.layer);
        }
    }
}
