/*
 * An undoable editor command that places one block of a type between two grid points. Do returns
 * false with no change when model.HasBlocks is false for the type, or when that type already links
 * the pair. Otherwise it runs a RemoveBlockCommand on the pair and keeps it, increments BlockCount
 * for the type, and builds the block. The block is registered in MapAdjacentBlocks under both
 * endpoints. Undo acts only after a successful Do, which is tracked by blockAdded.
 */
#define ASSERTIONS

using System;
using System.Collections.Generic;
using UnityEngine;
using GameModel;
using Assets.Scripts.Runtime;

namespace Assets.Scripts.Model
{
  public class AddBlockCommand : ILevelCommand
  {
    private readonly BlockType blockType;
    private readonly Point startPoint;
    private readonly Point endPoint;
    private readonly bool updateAnchors;

    private RemoveBlockCommand removeCommand;
    private bool blockAdded;

    public AddBlockCommand(BlockType blockType, Point startPoint, Point endPoint, bool updateAnchors)
    {
      this.blockType = blockType;
      this.startPoint = startPoint;
      this.endPoint = endPoint;
      this.updateAnchors = updateAnchors;
    }

    public bool Do(LevelModel model)
    {
      if (!model.HasBlocks(blockType))
      {
        return false;
      }
      Dictionary<Point, Block> existingBlocks;
      Block existingBlock;
      // Looking up from startPoint alone is enough, because AddBlock registers every block in both
      // directions.
      if (model.MapAdjacentBlocks.TryGetValue(startPoint, out existingBlocks)
        && existingBlocks.TryGetValue(endPoint, out existingBlock) && existingBlock.Type == blockType)
      {
        return false;
      }
      blockAdded = true;
      removeCommand = new RemoveBlockCommand(startPoint, endPoint, false);
      removeCommand.Do(model);
      int existingCount;
      if (!model.BlockCount.TryGetValue(blockType, out existingCount))
      {
        model.BlockCount.Add(blockType, 1);
      }
      else
      {
        model.BlockCount[blockType] = existingCount + 1;
      }
      AddBlock(model);
      if (updateAnchors)
      {
        // When updateAnchors is false, refreshing anchors is left to the caller through
        // model.UpdateAnchors.
        model.UpdateAnchors();
      }
      return true;
    }

    private void AddBlock(LevelModel model)
    {
      // The point with the smaller X becomes the start. For example, startPoint (5,2) and endPoint
      // (3,4) give start (3,4) and end (5,2), and equal X keeps startPoint. UserEndPoint keeps the
      // end as given.
      Point start = endPoint.X < startPoint.X ? endPoint : startPoint;
      Point end = endPoint.X < startPoint.X ? startPoint : endPoint;
      GameObject instance = (GameObject) UnityEngine.Object.Instantiate(MainModel.Instance.MapBlocks[blockType].Prefab);
      instance.hideFlags = HideFlags.HideInHierarchy;
      Block block = instance.GetComponent<Block>();
      block.StartPoint = start;
      block.StartPosition = model.AnchorPosition(start);
      block.EndPoint = end;
      block.EndPosition = model.AnchorPosition(end);
      block.UserEndPoint = endPoint;
      block.UserEndPosition = model.AnchorPosition(endPoint);
      block.transform.position = model.AnchorPosition(start);
      // Because start has the smaller or equal X, diff.x is never negative and the angle stays
      // between -90 and 90 degrees. For example, diff (1,1) gives 45.
      Vector3 diff = model.AnchorPosition(end) - model.AnchorPosition(start);
      float angle = Mathf.Atan2(diff.y, diff.x)*Mathf.Rad2Deg;
      block.transform.rotation = Quaternion.AngleAxis(angle, Vector3.forward);
      Dictionary<Point, Block> adjacentBlocks;
      if (!model.MapAdjacentBlocks.TryGetValue(startPoint, out adjacentBlocks))
      {
        model.MapAdjacentBlocks.Add(startPoint, adjacentBlocks = new Dictionary<Point, Block>());
      }
      // Dictionary.Add throws if this pair is already mapped, so the pair must be empty at this
      // point.
      adjacentBlocks.Add(endPoint, block);
      if (!model.MapAdjacentBlocks.TryGetValue(endPoint, out adjacentBlocks))
      {
        model.MapAdjacentBlocks.Add(endPoint, adjacentBlocks = new Dictionary<Point, Block>());
      }
      adjacentBlocks.Add(startPoint, block);
      block.UpdateModel();
    }

    public void Undo(LevelModel model)
    {
      if (!blockAdded)
      {
        return;
      }
      // The new block is removed before removeCommand.Undo restores the earlier one, since both
      // use the same pair of points.
      new RemoveBlockCommand(startPoint, endPoint, false).Do(model);
      removeCommand.Undo(model);
      if (updateAnchors)
      {
        model.UpdateAnchors();
      }
    }
  }
}
