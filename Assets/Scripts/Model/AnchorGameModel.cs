/*
 * Pairs a block type with a spawned anchor game object and caches its Anchor component once, at
 * construction.
 */
using System;
using UnityEngine;
using Assets.Scripts.Runtime;
using GameModel;

namespace Assets.Scripts.Model
{
  public class AnchorGameModel
  {
    public readonly BlockType Type;
    public readonly GameObject GameObject;
    public readonly Anchor Anchor;
    
    public AnchorGameModel(BlockType type, GameObject gameObject)
    {
      Type = type;
      GameObject = gameObject;
      Anchor = gameObject.GetComponent<Anchor>();
    }
  }
}
