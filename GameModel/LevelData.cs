/*
 * Serialized shape of a level's layout. A BlockData records one block's type and its two grid
 * points A and B, and a LevelData lists those blocks, starting with an empty list that reading
 * fills.
 */
using System.Collections.Generic;
using ProtoBuf;

namespace GameModel
{
	/// <summary>
	/// Each member's value is its wire number in the serializer. G is unused.
	/// </summary>
	public enum BlockType
	{
		None = 0,
		BridgeButton = 1,
		PresserButton = 2,
		DropBlockButton = 3,
		UndoButton = 4,
		RemoveButton = 5,
		G = 6,
		Target = 1000,
		Exit = 1100
	}

	[ProtoContract]
	public class BlockData
	{
		[ProtoMember(100)]
		public BlockType BlockType;

		[ProtoMember(200)]
		public Point A;

		[ProtoMember(300)]
		public Point B;

		public BlockData()
		{
		}

		public BlockData(BlockType blockType, Point a, Point b)
		{
			this.BlockType = blockType;
			this.A = a;
			this.B = b;
		}
	}

	[ProtoContract]
	public class LevelData
	{
		[ProtoMember(100)]
		public List<BlockData> Blocks;

		public LevelData()
		{
			this.Blocks = new List<BlockData>();
		}
	}
}
