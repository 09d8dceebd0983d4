/*
 * A circular physics point that blocks join, with a life tied to the simulation cycle.
 * WarmSimulation saves the editor transform and layer, resets ConnectedBlocks and obtains a body
 * and a circle fixture from F. StartSimulation marks it Alive, after which FixedUpdate calls
 * F.LoadTransform each step. StopSimulation destroys the body and restores the saved state.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using Assets.Scripts.Box2D;
using Assets.Scripts.Runtime;
using GameModel;

namespace Assets.Scripts.Model
{
  public class Anchor : Circle
  {
    [NonSerialized, HideInInspector]
    public Point Location;
    [NonSerialized, HideInInspector]
    public int ConnectedBlocks;
		
    [NonSerialized]
    private Vector3 defPosition;
    [NonSerialized]
    private Quaternion defRotation;
    [NonSerialized]
    private int defLayer;
    [NonSerialized]
    private BlockState state;
		
    protected override void Awake()
    {
      base.Awake();
      state = BlockState.None;
    }
		
    public void FixedUpdate()
    {
      if (state != BlockState.Alive)
      {
        return;
      }
      // Static anchors stay in place even with no blocks attached.
      if (!IsStatic && ConnectedBlocks == 0)
      {
        gameObject.SetActive(false);
        // The body is only disabled here, so StopSimulation can still destroy it through the same
        // handle.
        F.EnableBody(Body, false);
        state = BlockState.Destroyed;
        return;
      }
      F.LoadTransform(Body, Transform);
    }
		
    public void WarmSimulation()
    {
      defPosition = Transform.position;
      defRotation = Transform.rotation;
      defLayer = gameObject.layer;
      ConnectedBlocks = 0;
      Body = F.CreateBody(IsStatic, true);
      F.SetTransform(Body, Transform);
      Fixture = F.CreateCircleFixture(Body, 0, 0, Radius, Friction, 0, Density);
      F.SetFixtureLayer(Fixture, defLayer);
    }
		
    public void StartSimulation()
    {
      state = BlockState.Alive;
    }
		
    public void StopSimulation()
    {
      F.DestroyBody(Body);
      // Zero marks that there is no body, which OnDestroy checks.
      Body = 0;
      gameObject.SetActive(true);
      Transform.position = defPosition;
      Transform.rotation = defRotation;
      gameObject.layer = defLayer;
      ConnectedBlocks = 0;
      state = BlockState.None;
    }
		
    private void OnDestroy()
    {
      if (Body == 0 || MainModel.Instance.IsQuit)
      {
        return;
      }
			
      Debug.LogWarning("Anchor has an active body");
      F.DestroyBody(Body);
      Body = 0;
    }
		
    public IEnumerable<MeshFilter> GetMeshFilters()
    {
      yield return GetComponent<MeshFilter>();
    }
  }
}
