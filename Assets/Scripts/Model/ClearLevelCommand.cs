/*
 * An undoable command that removes every block in the level. Do returns false when
 * MapAdjacentBlocks holds no entries. Otherwise it runs one RemoveBlockCommand per block and
 * refreshes anchors once. Undo reverses the commands in reverse order.
 */
#define ASSERTIONS

using System.Collections.Generic;
using UnityEngine;
using GameModel;
using Assets.Scripts.Runtime;

namespace Assets.Scripts.Model
{
  public class ClearLevelCommand : ILevelCommand
  {
    private readonly List<RemoveBlockCommand> commands = new List<RemoveBlockCommand>();

    public bool Do(LevelModel model)
    {
      int count = 0;
      foreach (KeyValuePair<Point, Dictionary<Point, Block>> pair in model.MapAdjacentBlocks)
      {
        count += pair.Value.Count;
      }
      if (count == 0)
      {
        return false;
      }
      // The commands are collected first and run afterwards, because removals change the
      // dictionaries being enumerated.
      foreach (KeyValuePair<Point, Dictionary<Point, Block>> pair1 in model.MapAdjacentBlocks)
      {
        foreach (KeyValuePair<Point, Block> pair2 in pair1.Value)
        {
          // Each block is listed under both endpoints. Keeping only the entry under its StartPoint
          // gives one command per block, so a block from (1,1) to (3,2) is taken only from key
          // (1,1).
          if (pair2.Value.StartPoint != pair1.Key)
          {
            continue;
          }
          commands.Add(new RemoveBlockCommand(pair1.Key, pair2.Key, false));
        }
      }
      foreach (RemoveBlockCommand command in commands)
      {
        if (!command.Do(model))
        {
          Debug.LogWarning("Strange clear level behavior: remove command failed");
        }
      }
      model.UpdateAnchors();
      return true;
    }

    public void Undo(LevelModel model)
    {
      for (int i = commands.Count - 1; i >= 0; i--)
      {
        commands[i].Undo(model);
      }
      model.UpdateAnchors();
    }
  }
}
