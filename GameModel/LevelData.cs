using System.Collections.Generic;
using ProtoBuf;

namespace GameModel
{
	/// <summary>
	/// The serializer stores A to G as 0 to 6, Target as 1000 and Exit as 1100, and each member's
	/// value is its wire number. The game names the same values by what they stand for:
	/// None is A, BridgeButton is B, PresserButton is C, DropBlockButton is D, UndoButton is E and
	/// RemoveButton is F. G is unused.
	/// </summary>
	public enum BlockType
	{
		A = 0,
		None = A,
		B = 1,
		BridgeButton = B,
		C = 2,
		PresserButton = C,
		D = 3,
		DropBlockButton = D,
		E = 4,
		UndoButton = E,
		F = 5,
		RemoveButton = F,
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
