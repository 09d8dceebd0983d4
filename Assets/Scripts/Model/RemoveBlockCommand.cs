/*
 * Undoable command that removes the block linking two grid points. A block is stored twice in
 * MapAdjacentBlocks, once under each end point keyed by the other, so Do looks up both entries and
 * checks they hold the same block. It then removes both and lowers the count for the block's type;
 * Undo adds a block of the recorded type back between the same points.
 */
using System;
using System.Collections.Generic;
using Assets.Scripts.Common;
using GameModel;
using UnityEngine;
using Point = GameModel.Point;

namespace Assets.Scripts.Model {

	public class RemoveBlockCommand : ILevelCommand {

		private readonly Point startPoint;
		private readonly Point endPoint;
		private readonly bool updateAnchors;

		private BlockType blockType;

		public RemoveBlockCommand(Point startPoint, Point endPoint, bool updateAnchors) {
			this.startPoint = startPoint;
			this.endPoint = endPoint;
			this.updateAnchors = updateAnchors;
		}

		public bool Do(LevelModel model) {
			Dictionary<Point, Block> set;
			if (!model.MapAdjacentBlocks.TryGetValue(startPoint, out set))
				return false;

			Block block;
			if (!set.TryGetValue(endPoint, out block))
				return false;

			Dictionary<Point, Block> otherSet;
			if (!model.MapAdjacentBlocks.TryGetValue(endPoint, out otherSet)) {
				Debug.LogError("Opposing adjacent set not found");
				return false;
			}

			Block otherBlock;
			if (!otherSet.TryGetValue(startPoint, out otherBlock)) {
				Debug.LogError("Opposing adjacent block not found");
				return false;
			}

			// Missing or mismatched entries stop the removal before anything changes, with an
			// error logged where the two sides disagree.
			if (!ReferenceEquals(block, otherBlock)) {
				Debug.LogError("Adjacent blocks do not match");
				return false;
			}

			blockType = block.Type;
			set.Remove(endPoint);
			otherSet.Remove(startPoint);
			GameObject.Destroy(block.gameObject);
			GameObject.Destroy(otherBlock.gameObject);
			int blockCount;
			// A missing count is only logged; the block is still removed.
			if (!model.BlockCount.TryGetValue(blockType, out blockCount))
				Debug.LogError("Missing block count on remove");
			else
				model.BlockCount[blockType] = blockCount - 1;
			if (updateAnchors)
				model.UpdateAnchors();
			return true;
		}

		public void Undo(LevelModel model) {
			if (blockType == BlockType.None)
				return;

			// The add runs with its own anchor update off, so anchors are updated once, here.
			var addBlock = new AddBlockCommand(blockType, startPoint, endPoint, false);
			addBlock.Do(model);
			if (updateAnchors)
				model.UpdateAnchors();
		}

	}

}
