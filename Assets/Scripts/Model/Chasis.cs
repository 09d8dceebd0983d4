/*
 * The actor's main physics box. Initialize runs once, from Start or from an earlier caller, and
 * obtains a body and box fixture from F using Density and Friction. It optionally sets the center
 * of mass from the CenterOfMass child's local position, places the body at Transform and passes
 * Impulse to F.ApplyImpulse. FixedUpdate calls F.LoadTransform and stores the velocity. Update
 * then extrapolates between steps: for example, velocity (2,0) moves the chassis 0.02 units 0.01 s
 * after a step, and the Z rotation advances with velocity.a converted to degrees.
 */
using System;
using UnityEngine;
using Assets.Scripts.Box2D;
using Assets.Scripts.Runtime;

namespace Assets.Scripts.Model
{
  public class Chasis : Box
  {
    public Transform CenterOfMass;
    public float Speed;
    public float MaxTorque;
    public Vector2 Impulse;
    public Vector2 StartVelocity;

    [NonSerialized, HideInInspector]
    public bool IsInitialized;
    [NonSerialized]
    private Vector3 linearVelocity;
    [NonSerialized]
    private float angularVelocity;
    [NonSerialized]
    private float fixedUpdateTime;
    [NonSerialized]
    private Vector3 interpPos;
    [NonSerialized]
    private Vector3 interpEuler;
    
    public Chasis()
      : base()
    {
    }

    private void Start()
    {
      Initialize();
    }

    public void Initialize()
    {
      if (IsInitialized)
      {
        return;
      }
      Body = F.CreateBody(false);
      long fixture = F.CreateBoxFixture(Body, Center.x, Center.y, Size.x, Size.y, Friction, 0, Density);
      F.SetFixtureLayer(fixture, gameObject.layer);
      if (CenterOfMass)
      {
        F.SetCenterOfMass(Body, CenterOfMass.localPosition);
      }
      F.SetTransform(Body, Transform);
      F.ApplyImpulse(Body, Impulse);
      // Before the first FixedUpdate the stored velocities are zero, so Update holds the start
      // pose.
      fixedUpdateTime = Time.time;
      interpPos = Transform.position;
      interpEuler = Transform.eulerAngles;
      IsInitialized = true;
    }

    private void OnDestroy()
    {
      if (IsInitialized)
      {
        F.DestroyBody(Body);
      }
    }

    private void Update()
    {
      if (!IsInitialized)
      {
        return;
      }
      float deltaTime = Time.time - fixedUpdateTime;
      Transform.position = interpPos + linearVelocity*deltaTime;
      Transform.eulerAngles = new Vector3(
        interpEuler.x, interpEuler.y, interpEuler.z + deltaTime*angularVelocity);
    }

    private void FixedUpdate()
    {
      if (!IsInitialized)
      {
        return;
      }
      fixedUpdateTime = Time.time;
      F.LoadTransform(Body, Transform);
      var velocity = F.GetVelocity(Body);
      linearVelocity = new Vector3(velocity.x, velocity.y);
      angularVelocity = velocity.a*Mathf.Rad2Deg;
      interpPos = Transform.position;
      interpEuler = Transform.eulerAngles;
    }
  }
}
