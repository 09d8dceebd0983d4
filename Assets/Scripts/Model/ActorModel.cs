/*
 * Runs one actor built from a Chasis and an array of Wheel parts. On each physics step it tests
 * the chassis body, once initialized, and then each initialized wheel body with F.CheckCollisions
 * against Constants.LayerDeadlyMask. The first true result calls Destroy, which reports a failure,
 * shows a pooled destroy animation if one is mapped, removes the game object and plays
 * SoundDestroy. The Override methods change prefab values only before anything is initialized,
 * because Chasis.Initialize reads Density and Impulse when it sets up its body.
 */
#define ASSERTIONS

using System;
using UnityEngine;
using GameSerializer;
using Assets.Scripts.Box2D;
using Assets.Scripts.Common;
using Assets.Scripts.Runtime;

namespace Assets.Scripts.Model
{
  public class ActorModel : MonoBehaviour
  {
    public Chasis Chasis;
    public Wheel[] Wheels;
    public Vector3 FrontTrailerPosition;
    public Vector3 BackTrailerPosition;
    public ActorDirection Direction;

    public String SoundApproach;
    public String SoundDestroy;
    public AudioSource AudioSource;

    public ParticleSystem ParticleSystem;
    public tk2dBaseSprite ParticleSystemSortingSprite;

    public String DestroyAnimation;

    [NonSerialized, HideInInspector]
    public Transform Transform;
    /// <summary>
    /// Must be assigned before any deadly contact, because Destroy calls ReportFailure on it
    /// directly.
    /// </summary>
    [NonSerialized, HideInInspector]
    public IFailListener FailListener;

    [NonSerialized, HideInInspector]
    public bool ApproachPositionReached;

    private void Awake()
    {
      Transform = transform;
      // Unity's Object truth test skips a missing AudioSource. The sound setting is read only once
      // here, so later changes do not reach this actor.
      if (AudioSource)
      {
        AudioSource.enabled = Persistence.Database.Player.SoundOn;
      }
    }

    private void FixedUpdate()
    {
      if (Chasis.IsInitialized && F.CheckCollisions(Chasis.Body, Constants.LayerDeadlyMask))
      {
        // Destroy removes this game object and frees the bodies, so nothing more is checked.
        Destroy();
        return;
      }
      for (int i = 0; i < Wheels.Length; i++)
      {
        Wheel wheel = Wheels[i];
        if (!wheel.IsInitialized)
        {
          continue;
        }
        if (F.CheckCollisions(wheel.Body, Constants.LayerDeadlyMask))
        {
          Destroy();
          return;
        }
      }
    }

    private void Destroy()
    {
      // This is reported before DestroyImmediate, while the chassis transform still exists.
      FailListener.ReportFailure(Chasis.Transform.position);
      AnimatedSpritePool pool;
      // When DestroyAnimation has no pool entry, the effect is skipped and destruction still goes
      // ahead.
      if (MainModel.Instance.MapAnimatedSprites.TryGetValue(DestroyAnimation, out pool))
      {
        pool.SafeActivate(Transform.position);
      }
      DestroyImmediate(gameObject);
      Sounds.PlaySound(SoundDestroy);
    }

    public void OverrideDensity(float density)
    {
      if (density <= 0)
      {
        return;
      }
      if (Chasis.IsInitialized)
      {
        Debug.LogError("Chasis is already initialized");
        return;
      }
      // The chassis takes the new density before the wheels are checked. If the loop then finds an
      // initialized wheel, the chassis and the earlier wheels have already been changed.
      Chasis.Density = density;
      for (int i = 0; i < Wheels.Length; i++)
      {
        if (Wheels[i].IsInitialized)
        {
          Debug.LogError("A wheel is already initialized");
          return;
        }
        Wheels[i].Density = density;
      }
    }

    public void OverrideSpeed(float speed)
    {
      if (Mathf.Approximately(speed, 0))
      {
        return;
      }
      if (Chasis.IsInitialized)
      {
        Debug.LogError("Chasis is already initialized");
        return;
      }
      // Unlike OverrideDensity, every wheel is checked before anything is written, so a refusal
      // leaves all values unchanged.
      for (int i = 0; i < Wheels.Length; i++)
      {
        if (!Wheels[i].IsInitialized)
        {
          continue;
        }
        Debug.LogError("A wheel is already initialized");
        return;
      }
      Chasis.Speed = speed;
    }

    public void OverrideImpulse(Vector2 impulse)
    {
      if (Mathf.Approximately(impulse.magnitude, 0))
      {
        return;
      }
      if (Chasis.IsInitialized)
      {
        Debug.LogError("Chasis is already initialized");
        return;
      }
      for (int i = 0; i < Wheels.Length; i++)
      {
        if (!Wheels[i].IsInitialized)
        {
          continue;
        }
        Debug.LogError("A wheel is already initialized");
        return;
      }
      Chasis.Impulse = impulse;
    }
  }
}
