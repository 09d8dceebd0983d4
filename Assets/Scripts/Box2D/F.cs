/*
 * Wraps the native Box2D plugin's exported functions in static methods that pass bodies, fixtures
 * and joints as long handles. The static constructor runs before any member of F is first used. It
 * sets gravity and reads pairs of layer names from a text file, and each pair is registered as
 * colliding. Callers create a body first, then attach fixtures and joints by its handle. Enable
 * creates a Stepper object whose FixedUpdate advances the world, and SetTransform and
 * LoadTransform copy positions between bodies and Unity transforms. Angles cross to the plugin in
 * radians and come back from it in radians, while Unity transforms use degrees.
 */
using System;
using System.IO;
using System.Runtime.InteropServices;
using UnityEngine;

namespace Assets.Scripts.Box2D
{
    /// <summary>
    /// The physics world, run by the native Box2D plugin. Bodies, fixtures and joints are handles,
    /// 0 is none, and a handle whose object is already gone is ignored. World units are meters.
    /// </summary>
    public static class F
    {
        /// <summary>
        /// Library name shared by every DllImport below.
        /// </summary>
        private const string Plugin = "Box2DPlugin";
        /// <summary>
        /// Pulls along negative y only, applied once in the static constructor; no method here
        /// changes it afterwards.
        /// </summary>
        private const float Gravity = -9.8f;

        /// <summary>
        /// Null until Enable(true) first runs; it is tested with UnityEngine.Object's implicit
        /// bool, so a destroyed stepper counts as absent and a new one is created.
        /// </summary>
        private static Stepper stepper;

        /// <summary>
        /// Linear velocity x and y plus angular velocity a, all filled in together by GetVelocity.
        /// </summary>
        public struct Velocity
        {
            public float x;
            public float y;
            public float a;
        }

        static F()
        {
            f_set_gravity(0, Gravity);
            // ProjectSettings/Physics2D.txt names, one pair a line, the layers that collide.
            string path = Path.Combine(AppContext.BaseDirectory, "ProjectSettings", "Physics2D.txt");
            // Lines are handled in file order, and each accepted pair adds one collision rule;
            // nothing here ever removes a rule.
            foreach (string line in File.ReadAllLines(path))
            {
                // The line is split before the checks, so "Ground, Car" gives two names, while a
                // line with no comma or with three names is skipped.
                string[] names = line.Split(',');
                // A line starting with "#" is skipped even when it holds exactly one comma.
                if (line.StartsWith("#") || names.Length != 2)
                {
                    continue;
                }
                // Names are trimmed, so spaces around the comma are allowed; NameToLayer returns
                // -1 for a name that is not a defined layer.
                int a = LayerMask.NameToLayer(names[0].Trim());
                int b = LayerMask.NameToLayer(names[1].Trim());
                // An unknown name only logs an error and skips that pair, so the remaining lines
                // are still read.
                if (a < 0 || b < 0)
                {
                    Debug.LogError("Physics2D.txt: unknown layer in " + line);
                    continue;
                }
                f_set_collide(a, b);
            }
        }

        public static long CreateBody()
        {
            // Defaults to a dynamic body that rotates freely.
            return CreateBody(false, false);
        }

        public static long CreateBody(bool isStatic)
        {
            return CreateBody(isStatic, false);
        }

        // fixedRotation: the body keeps its angle (an anchor is a pin that the beams turn on).
        public static long CreateBody(bool isStatic, bool fixedRotation)
        {
            // No damping and a gravity scale of 1, so the body falls under full world gravity.
            return CreateBody(isStatic, fixedRotation, 0f, 0f, 1f);
        }

        public static long CreateBody(bool isStatic, bool fixedRotation, float linearDamping, float angularDamping,
            float gravityScale)
        {
            // gravityScale multiplies the world gravity for this body only, so 0 leaves it
            // unaffected by gravity.
            return f_create_body(isStatic, fixedRotation, linearDamping, angularDamping, gravityScale);
        }

        public static long CreateBoxFixture(long body, float x, float y, float width, float height, float friction,
            float restitution, float density)
        {
            // Creates a solid fixture rather than a sensor.
            return CreateBoxFixture(body, x, y, width, height, friction, restitution, density, false);
        }

        // isSensor: the fixture reports its contacts but does not push back.
        public static long CreateBoxFixture(long body, float x, float y, float width, float height, float friction,
            float restitution, float density, bool isSensor)
        {
            // The box is passed at angle 0 on the body; Box.CreateFixtures calls f_create_box
            // directly so it can pass its own rotation.
            return f_create_box(body, x, y, width, height, 0f, friction, restitution, density, isSensor);
        }

        public static long CreateCircleFixture(long body, float x, float y, float radius, float friction,
            float restitution, float density)
        {
            return f_create_circle(body, x, y, radius, friction, restitution, density);
        }

        public static void SetFixtureLayer(long fixture, int layer)
        {
            f_set_layer(fixture, layer);
        }

        public static void SetTransform(long body, Transform transform)
        {
            Vector3 position = transform.position;
            // Unity's eulerAngles.z is in degrees, so it is converted to radians; the transform's
            // z position is dropped.
            f_set_transform(body, position.x, position.y, transform.eulerAngles.z * Mathf.Deg2Rad);
        }

        // angle in radians
        public static void SetTransform(long body, float x, float y, float angle)
        {
            f_set_transform(body, x, y, angle);
        }

        public static void LoadTransform(long body, Transform transform)
        {
            float x, y, angle;
            // When the plugin returns false, the transform is left exactly as it was.
            if (!f_get_transform(body, out x, out y, out angle))
            {
                return;
            }
            // The transform keeps its own z, so its draw depth is unchanged, and its rotation is
            // rebuilt about z alone, which drops any x or y rotation.
            transform.position = new Vector3(x, y, transform.position.z);
            transform.rotation = Quaternion.Euler(0f, 0f, angle * Mathf.Rad2Deg);
        }

        public static void SetCenterOfMass(long body, Vector3 center)
        {
            // Only x and y are passed; z is ignored.
            f_set_center(body, center.x, center.y);
        }

        public static void ApplyImpulse(long body, Vector2 impulse)
        {
            f_apply_impulse(body, impulse.x, impulse.y);
        }

        public static Velocity GetVelocity(long body)
        {
            Velocity velocity;
            // Writing straight into the struct's fields satisfies definite assignment, because all
            // three are out arguments.
            f_get_velocity(body, out velocity.x, out velocity.y, out velocity.a);
            return velocity;
        }

        public static void EnableBody(long body, bool enabled)
        {
            f_enable_body(body, enabled);
        }

        public static void DestroyBody(long body)
        {
            f_destroy_body(body);
        }

        public static void DestroyJoint(long joint)
        {
            f_destroy_joint(joint);
        }

        public static long CreateRevoluteJoint(long a, long b, float x, float y)
        {
            // Creates a pin that turns freely, with no friction torque.
            return CreateRevoluteJoint(a, b, x, y, false, 0f);
        }

        // friction: the joint resists turning with up to maxTorque (a motor held at speed 0).
        public static long CreateRevoluteJoint(long a, long b, float x, float y, bool friction, float maxTorque)
        {
            // The friction flag is passed as the plugin's motor argument.
            return f_create_revolute(a, b, x, y, friction, maxTorque);
        }

        public static long CreatePrismaticJoint(long a, long b, float x, float y)
        {
            return f_create_prismatic(a, b, x, y);
        }

        public static long CreateWheelJoint(long wheel, long chassis, float x, float y, float damping,
            float frequency, bool motor, float speed, float maxTorque)
        {
            return f_create_wheel(wheel, chassis, x, y, damping, frequency, motor, speed, maxTorque);
        }

        public static long CreateDistanceJoint(long a, long b, Vector3 anchorA, Vector3 anchorB, float length,
            float damping, float frequency)
        {
            // The rest length is length, with a lower limit of 0 and no upper limit, so the spring
            // set by damping and frequency is the only pull toward that length.
            return f_create_distance(a, b, anchorA.x, anchorA.y, anchorB.x, anchorB.y, length, 0f, float.MaxValue,
                damping, frequency);
        }

        public static long CreateRopeJoint(long a, long b, Vector3 anchorA, Vector3 anchorB, float maxLength)
        {
            // maxLength is passed as both the length and the upper limit, with a lower limit of 0
            // and no spring values.
            return f_create_distance(a, b, anchorA.x, anchorA.y, anchorB.x, anchorB.y, maxLength, 0f, maxLength,
                0f, 0f);
        }

        public static float GetReactionForce(long joint, float dt)
        {
            // The plugin takes the inverse time step, so a dt of 0.02 is passed as 50; a dt of 0
            // becomes infinity.
            return f_reaction_force(joint, 1f / dt);
        }

        public static float GetForce(long body)
        {
            return f_body_force(body);
        }

        public static bool CheckCollisions(long body, int layerMask)
        {
            return f_touching(body, layerMask);
        }

        /// <summary>
        /// While enabled, the world is stepped once per fixed update.
        /// </summary>
        public static void Enable(bool enabled)
        {
            // A stepper is only ever created on enabling, so calling Enable(false) first creates
            // nothing.
            if (enabled && !stepper)
            {
                stepper = new GameObject("Box2D").AddComponent<Stepper>();
            }
            // Disabling keeps the stepper alive and only stops its FixedUpdate, so a later
            // Enable(true) reuses it.
            if (stepper)
            {
                stepper.enabled = enabled;
            }
        }

        public static void Report()
        {
            // Logs the plugin's live body and joint counts, which can be compared before and after
            // a level is destroyed.
            Debug.Log("Box2D: " + f_body_count() + " bodies, " + f_joint_count() + " joints alive");
        }

        /// <summary>
        /// Only f_step, f_create_box, f_create_circle and f_set_layer are internal, so Stepper, Box
        /// and Circle can call them directly; every other function is reached through the wrappers
        /// above.
        /// </summary>
        [DllImport(Plugin)] private static extern void f_set_gravity(float x, float y);
        [DllImport(Plugin)] private static extern void f_set_collide(int a, int b);
        [DllImport(Plugin)] internal static extern void f_step(float dt);
        [DllImport(Plugin)] private static extern long f_create_body(bool isStatic, bool fixedRotation,
            float linearDamping, float angularDamping, float gravityScale);
        [DllImport(Plugin)] private static extern void f_destroy_body(long body);
        [DllImport(Plugin)] private static extern void f_enable_body(long body, bool enabled);
        [DllImport(Plugin)] internal static extern long f_create_box(long body, float x, float y, float width,
            float height, float angle, float friction, float restitution, float density, bool isSensor);
        [DllImport(Plugin)] internal static extern long f_create_circle(long body, float x, float y, float radius,
            float friction, float restitution, float density);
        [DllImport(Plugin)] internal static extern void f_set_layer(long fixture, int layer);
        [DllImport(Plugin)] private static extern void f_set_transform(long body, float x, float y, float angle);
        [DllImport(Plugin)] private static extern bool f_get_transform(long body, out float x, out float y,
            out float angle);
        [DllImport(Plugin)] private static extern void f_get_velocity(long body, out float x, out float y,
            out float angular);
        [DllImport(Plugin)] private static extern void f_set_center(long body, float x, float y);
        [DllImport(Plugin)] private static extern void f_apply_impulse(long body, float x, float y);
        [DllImport(Plugin)] private static extern void f_destroy_joint(long joint);
        [DllImport(Plugin)] private static extern long f_create_revolute(long a, long b, float x, float y,
            bool motor, float maxTorque);
        [DllImport(Plugin)] private static extern long f_create_prismatic(long a, long b, float x, float y);
        [DllImport(Plugin)] private static extern long f_create_wheel(long wheel, long chassis, float x, float y,
            float damping, float frequency, bool motor, float speed, float maxTorque);
        [DllImport(Plugin)] private static extern long f_create_distance(long a, long b, float ax, float ay,
            float bx, float by, float length, float minLength, float maxLength, float damping, float frequency);
        [DllImport(Plugin)] private static extern float f_reaction_force(long joint, float invDt);
        [DllImport(Plugin)] private static extern float f_body_force(long body);
        [DllImport(Plugin)] private static extern bool f_touching(long body, int layerMask);
        [DllImport(Plugin)] private static extern int f_body_count();
        [DllImport(Plugin)] private static extern int f_joint_count();
    }
}
