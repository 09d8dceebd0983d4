/*
 * Serializable pairing of a block type with an integer Limit.
 */
using System;
using GameModel;

namespace Assets.Scripts.Model
{
  [Serializable]
  public class BlockGameModel
  {
    public BlockType Type;
    public int Limit;
  }
}
