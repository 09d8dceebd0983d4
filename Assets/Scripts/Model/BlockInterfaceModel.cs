/*
 * Serializable editor settings for one block type: its prefab, build sprite and offset, tiling
 * options and MaxLogicalDistance.
 */
using System;
using Assets.Scripts.Runtime;
using GameModel;
using UnityEngine;

namespace Assets.Scripts.Model
{
  [Serializable]
  public class BlockInterfaceModel
  {
    public BlockType Type;
    public GameObject Prefab;
    public String SpriteBuild;
    public Vector2 SpriteOffset;
    public Boolean IsTiled;
    public Vector2 TileDimensions;
    public Int32 MaxLogicalDistance;
  }
}
