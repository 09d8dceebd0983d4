/*
 * Abstract base for a beam between two grid points. Subclasses build physics in WarmSimulation,
 * join anchors and tear down in StopSimulation. Awake derives the stress thresholds from
 * BreakStress. StartSimulation sets the state and the fail listener and resets the sound flags.
 * Equality is by reference, and the hash is cached from the game object so it stays fixed for the
 * block's life.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using Assets.Scripts.Box2D;
using Assets.Scripts.Common;
using Assets.Scripts.Runtime;
using GameModel;

namespace Assets.Scripts.Model
{
  public abstract class Block : Box
  {
    public BlockType Type;
    public float BreakStress;

    public String SpriteNoStress;
    public String SpriteLightStress;
    public String SpriteHardStress;

    public Color ColorNormal;
    public Color ColorLightStress;
    public Color ColorHardStress;

    public String SoundStress;
    public String SoundBreak;

    [NonSerialized, HideInInspector]
    public Point StartPoint;
    [NonSerialized, HideInInspector]
    public Point EndPoint;
    [NonSerialized, HideInInspector]
    public Vector3 StartPosition;
    [NonSerialized, HideInInspector]
    public Vector3 EndPosition;
    [NonSerialized, HideInInspector]
    public Point UserEndPoint;
    [NonSerialized, HideInInspector]
    public Vector3 UserEndPosition;
    [NonSerialized, HideInInspector]
    public float MaxStress;
    [NonSerialized, HideInInspector]
    public float LightStress;
    [NonSerialized, HideInInspector]
    public float HardStress;
    [NonSerialized]
    protected List<long> joints;
    [NonSerialized]
    protected List<Anchor> anchors;
    [NonSerialized]
    private int cachedHashCode;

    [NonSerialized]
    protected BlockState blockState;
    [NonSerialized]
    protected float breakTime;
    [NonSerialized]
    protected float stress;
    [NonSerialized]
    protected float prevStress;

    [NonSerialized]
    private bool lightStressSound;
    [NonSerialized]
    private bool hardStressSound;

    [NonSerialized]
    protected IFailListener failListener;

    public abstract void WarmSimulation();
    public abstract void StopSimulation();
    public abstract void JoinAnchor(Anchor anchor);
    public abstract void UpdateModel();
    public abstract IEnumerable<MeshFilter> GetMeshFilters();

    protected Block()
      : base()
    {
    }

    protected override void Awake()
    {
      base.Awake();
      cachedHashCode = gameObject.GetHashCode();
      joints = new List<long>();
      anchors = new List<Anchor>();
      // For example, a BreakStress of 100 gives LightStress 65 and HardStress 85.
      LightStress = BreakStress * 0.65f;
      HardStress = BreakStress * 0.85f;
      blockState = BlockState.None;
    }

    public override bool Equals(object obj)
    {
      return ReferenceEquals(obj, this);
    }

    public override int GetHashCode()
    {
      return cachedHashCode;
    }

    /// <summary>
    /// Each joint handle is passed to F.DestroyJoint, and each linked anchor loses one from
    /// ConnectedBlocks. A non-static anchor left at zero retires on its next FixedUpdate. The lists
    /// are then cleared, so a second call does nothing.
    /// </summary>
    protected void UnlinkPhysics()
    {
      for (int i = 0; i < joints.Count; i++)
      {
        F.DestroyJoint(joints[i]);
      }
      joints.Clear();
      for (int i = 0; i < anchors.Count; i++)
      {
        anchors[i].ConnectedBlocks--;
      }
      anchors.Clear();
    }

    public void StartSimulation(IFailListener failListener)
    {
      blockState = BlockState.Alive;
      prevStress = 0;
      lightStressSound = false;
      hardStressSound = false;
      this.failListener = failListener;
    }

    protected void ReportFailure()
    {
      // The failure is placed at the midpoint of the two anchor positions.
      failListener.ReportFailure(Vector3.Lerp(StartPosition, EndPosition, 0.5f));
    }
    
    public bool HardStressRegistered
    {
      get
      {
        return MaxStress >= HardStress;
      }
    }

    public bool LightStressRegistered
    {
      get
      {
        return MaxStress >= LightStress;
      }
    }

    /// <summary>
    /// A sound plays only on an upward crossing measured against the previous call. With
    /// LightStress 65 and HardStress 85, going from 50 to 70 plays the light sound and from 70 to
    /// 90 plays the hard one. Going from 0 straight to 90 plays only the hard sound. Once the hard
    /// sound has played, no light sound follows. Each flag resets only in StartSimulation.
    /// </summary>
    protected void UpdateStressSound()
    {
      if (stress >= HardStress && !hardStressSound)
      {
        if (prevStress < HardStress)
        {
          Sounds.PlaySound(SoundStress);
          hardStressSound = true;
        }
      }
      else if (stress >= LightStress && !hardStressSound && !lightStressSound && prevStress < LightStress)
      {
        Sounds.PlaySound(SoundStress);
        lightStressSound = true;
      }
      prevStress = stress;
    }
  }
}
