// Stands in for the game's native Box2D plugin (behind Assets.Scripts.Box2D.F): C functions over
// Debian's Box2D 2.4. Bodies, fixtures and joints are 64-bit handles (0 = none); a handle whose
// object is gone is ignored. A fixture's layer is kept in its filter's groupIndex and the contact
// filter asks the layer matrix instead of Box2D's group and category rule.
#include <box2d/box2d.h>
#include <cmath>
#include <cstdint>
#include <unordered_map>

#define EXPORT extern "C" __attribute__((visibility("default")))

namespace
{
    int64_t nextHandle = 1;
    std::unordered_map<int64_t, b2Body*> bodies;
    std::unordered_map<int64_t, b2Fixture*> fixtures;
    std::unordered_map<int64_t, b2Joint*> joints;
    uint32_t layerMatrix[32];
    float lastInvDt = 50.0f;

    // Box2D frees joints and fixtures with their body: forget their handles then.
    class Listener : public b2DestructionListener, public b2ContactFilter
    {
    public:
        void SayGoodbye(b2Joint* joint) override { joints.erase((int64_t) joint->GetUserData().pointer); }
        void SayGoodbye(b2Fixture* fixture) override { fixtures.erase((int64_t) fixture->GetUserData().pointer); }

        bool ShouldCollide(b2Fixture* a, b2Fixture* b) override
        {
            return (layerMatrix[a->GetFilterData().groupIndex] >> b->GetFilterData().groupIndex) & 1;
        }
    };

    Listener listener;

    b2World& World()
    {
        static b2World* world = nullptr;
        if (!world)
        {
            world = new b2World(b2Vec2_zero);
            world->SetDestructionListener(&listener);
            world->SetContactFilter(&listener);
        }
        return *world;
    }

    template <class T> T* Find(std::unordered_map<int64_t, T*>& map, int64_t handle)
    {
        auto it = map.find(handle);
        return it == map.end() ? nullptr : it->second;
    }

    int64_t AddFixture(b2Body* body, b2FixtureDef& def)
    {
        int64_t handle = nextHandle++;
        def.userData.pointer = (uintptr_t) handle;
        fixtures[handle] = body->CreateFixture(&def);
        return handle;
    }

    int64_t AddJoint(b2JointDef& def)
    {
        int64_t handle = nextHandle++;
        def.userData.pointer = (uintptr_t) handle;
        joints[handle] = World().CreateJoint(&def);
        return handle;
    }
}

EXPORT void f_set_gravity(float x, float y)
{
    World().SetGravity(b2Vec2(x, y));
}

EXPORT void f_set_collide(int a, int b)
{
    layerMatrix[a] |= 1u << b;
    layerMatrix[b] |= 1u << a;
}

EXPORT void f_step(float dt)
{
    lastInvDt = 1.0f / dt;
    World().Step(dt, 20, 10);
}

EXPORT int64_t f_create_body(int isStatic, int fixedRotation, float linearDamping, float angularDamping, float gravityScale)
{
    b2BodyDef def;
    def.type = isStatic ? b2_staticBody : b2_dynamicBody;
    def.fixedRotation = fixedRotation != 0;
    def.linearDamping = linearDamping;
    def.angularDamping = angularDamping;
    def.gravityScale = gravityScale;
    int64_t handle = nextHandle++;
    def.userData.pointer = (uintptr_t) handle;
    bodies[handle] = World().CreateBody(&def);
    return handle;
}

EXPORT void f_destroy_body(int64_t handle)
{
    b2Body* body = Find(bodies, handle);
    if (!body) return;
    bodies.erase(handle);
    World().DestroyBody(body);
}

EXPORT void f_enable_body(int64_t handle, int enabled)
{
    if (b2Body* body = Find(bodies, handle)) body->SetEnabled(enabled != 0);
}

EXPORT int64_t f_create_box(int64_t handle, float x, float y, float width, float height, float angle,
    float friction, float restitution, float density, int sensor)
{
    b2Body* body = Find(bodies, handle);
    if (!body) return 0;
    b2PolygonShape shape;
    shape.SetAsBox(width / 2, height / 2, b2Vec2(x, y), angle);
    b2FixtureDef def;
    def.shape = &shape;
    def.friction = friction;
    def.restitution = restitution;
    def.density = density;
    def.isSensor = sensor != 0;
    return AddFixture(body, def);
}

EXPORT int64_t f_create_circle(int64_t handle, float x, float y, float radius,
    float friction, float restitution, float density)
{
    b2Body* body = Find(bodies, handle);
    if (!body) return 0;
    b2CircleShape shape;
    shape.m_p.Set(x, y);
    shape.m_radius = radius;
    b2FixtureDef def;
    def.shape = &shape;
    def.friction = friction;
    def.restitution = restitution;
    def.density = density;
    return AddFixture(body, def);
}

EXPORT void f_set_layer(int64_t handle, int layer)
{
    b2Fixture* fixture = Find(fixtures, handle);
    if (!fixture) return;
    b2Filter filter = fixture->GetFilterData();
    filter.groupIndex = (int16) layer;
    fixture->SetFilterData(filter);
}

EXPORT void f_set_transform(int64_t handle, float x, float y, float angle)
{
    if (b2Body* body = Find(bodies, handle)) body->SetTransform(b2Vec2(x, y), angle);
}

EXPORT int f_get_transform(int64_t handle, float* x, float* y, float* angle)
{
    b2Body* body = Find(bodies, handle);
    if (!body) return 0;
    *x = body->GetPosition().x;
    *y = body->GetPosition().y;
    *angle = body->GetAngle();
    return 1;
}

EXPORT void f_get_velocity(int64_t handle, float* x, float* y, float* angular)
{
    b2Body* body = Find(bodies, handle);
    *x = body ? body->GetLinearVelocity().x : 0;
    *y = body ? body->GetLinearVelocity().y : 0;
    *angular = body ? body->GetAngularVelocity() : 0;
}

// Moves the centre of mass to a local point; the inertia about the body origin follows it.
EXPORT void f_set_center(int64_t handle, float x, float y)
{
    b2Body* body = Find(bodies, handle);
    if (!body) return;
    b2MassData mass;
    body->GetMassData(&mass);
    b2Vec2 center(x, y);
    mass.I += mass.mass * (b2Dot(center, center) - b2Dot(mass.center, mass.center));
    mass.center = center;
    body->SetMassData(&mass);
}

EXPORT void f_apply_impulse(int64_t handle, float x, float y)
{
    if (b2Body* body = Find(bodies, handle)) body->ApplyLinearImpulseToCenter(b2Vec2(x, y), true);
}

EXPORT void f_destroy_joint(int64_t handle)
{
    b2Joint* joint = Find(joints, handle);
    if (!joint) return;
    joints.erase(handle);
    World().DestroyJoint(joint);
}

EXPORT int64_t f_create_revolute(int64_t a, int64_t b, float x, float y, int motor, float maxTorque)
{
    b2Body* bodyA = Find(bodies, a);
    b2Body* bodyB = Find(bodies, b);
    if (!bodyA || !bodyB) return 0;
    b2RevoluteJointDef def;
    def.Initialize(bodyA, bodyB, b2Vec2(x, y));
    def.enableMotor = motor != 0;
    def.motorSpeed = 0;
    def.maxMotorTorque = maxTorque;
    return AddJoint(def);
}

// The slide axis is body a's local up, the way the wheels' springs move.
EXPORT int64_t f_create_prismatic(int64_t a, int64_t b, float x, float y)
{
    b2Body* bodyA = Find(bodies, a);
    b2Body* bodyB = Find(bodies, b);
    if (!bodyA || !bodyB) return 0;
    b2PrismaticJointDef def;
    def.Initialize(bodyA, bodyB, b2Vec2(x, y), bodyA->GetWorldVector(b2Vec2(0, 1)));
    return AddJoint(def);
}

// A wheel on a spring along the chassis' local up, driven when motor is set.
EXPORT int64_t f_create_wheel(int64_t wheel, int64_t chassis, float x, float y, float damping,
    float frequency, int motor, float speed, float maxTorque)
{
    b2Body* bodyA = Find(bodies, chassis);
    b2Body* bodyB = Find(bodies, wheel);
    if (!bodyA || !bodyB) return 0;
    b2WheelJointDef def;
    def.Initialize(bodyA, bodyB, b2Vec2(x, y), bodyA->GetWorldVector(b2Vec2(0, 1)));
    b2LinearStiffness(def.stiffness, def.damping, frequency, damping, bodyA, bodyB);
    def.enableMotor = motor != 0;
    def.motorSpeed = speed;
    def.maxMotorTorque = maxTorque;
    return AddJoint(def);
}

// A spring of the given rest length when frequency > 0; a rope when only maxLength holds it.
EXPORT int64_t f_create_distance(int64_t a, int64_t b, float ax, float ay, float bx, float by,
    float length, float minLength, float maxLength, float damping, float frequency)
{
    b2Body* bodyA = Find(bodies, a);
    b2Body* bodyB = Find(bodies, b);
    if (!bodyA || !bodyB) return 0;
    b2DistanceJointDef def;
    def.bodyA = bodyA;
    def.bodyB = bodyB;
    def.localAnchorA = bodyA->GetLocalPoint(b2Vec2(ax, ay));
    def.localAnchorB = bodyB->GetLocalPoint(b2Vec2(bx, by));
    def.length = length;
    def.minLength = minLength;
    def.maxLength = maxLength;
    if (frequency > 0) b2LinearStiffness(def.stiffness, def.damping, frequency, damping, bodyA, bodyB);
    return AddJoint(def);
}

EXPORT float f_reaction_force(int64_t handle, float invDt)
{
    b2Joint* joint = Find(joints, handle);
    return joint ? joint->GetReactionForce(invDt).Length() : 0;
}

// The load on a body: the largest reaction force among the joints that hold it.
EXPORT float f_body_force(int64_t handle)
{
    b2Body* body = Find(bodies, handle);
    float force = 0;
    for (b2JointEdge* edge = body ? body->GetJointList() : nullptr; edge; edge = edge->next)
        force = std::fmax(force, edge->joint->GetReactionForce(lastInvDt).Length());
    return force;
}

EXPORT int f_touching(int64_t handle, int mask)
{
    b2Body* body = Find(bodies, handle);
    for (b2ContactEdge* edge = body ? body->GetContactList() : nullptr; edge; edge = edge->next)
    {
        b2Contact* contact = edge->contact;
        b2Fixture* other = contact->GetFixtureA()->GetBody() == body ? contact->GetFixtureB() : contact->GetFixtureA();
        if (contact->IsTouching() && ((uint32_t) mask >> other->GetFilterData().groupIndex & 1)) return 1;
    }
    return 0;
}

EXPORT int f_body_count()
{
    return World().GetBodyCount();
}

EXPORT int f_joint_count()
{
    return World().GetJointCount();
}
