/*
 * Serializable settings linking a block type to an anchor prefab and an Order value.
 */
using System;
using Assets.Scripts.Runtime;
using GameModel;
using UnityEngine;

namespace Assets.Scripts.Model
{
  [Serializable]
  public class AnchorInterfaceModel
  {
    public BlockType Type;
    public GameObject Prefab;
    public int Order;
  }
}
