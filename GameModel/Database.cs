using System.Collections.Generic;
using ProtoBuf;

namespace GameModel
{
	/// <summary>
	/// Each member's value is its wire number in the serializer.
	/// </summary>
	public enum TutorialType
	{
		TargetShouldBeReached = 0,
		DraggingAndStacking = 100,
		DraggingAndStacking100Points = 200,
		DraggingAndStacking50Points = 300,
		StepSoundEffect = 400,
		TileDeletionTutorial = 500
	}

	[ProtoContract]
	public class PlayerData
	{
		[ProtoMember(100)]
		public double PlayTimeSeconds;

		[ProtoMember(200)]
		public Dictionary<TutorialType, bool> CompletedTutorials;

		[ProtoMember(300)]
		public bool MusicOn;

		[ProtoMember(400)]
		public bool SoundOn;

		[ProtoMember(500)]
		public int LevelIdUnlocked;

		[ProtoMember(600)]
		public int Skips;

		[ProtoMember(700)]
		public int Solutions;

		[ProtoMember(800)]
		public bool ShowInterstitial;

		[ProtoMember(900)]
		public int InterstitialLevelId;

		[ProtoMember(10000)]
		public bool DisabledVote;

		[ProtoMember(10100)]
		public bool CastedVote;

		public PlayerData()
		{
			this.CompletedTutorials = new Dictionary<TutorialType, bool>();
		}
	}

	[ProtoContract]
	public class WorldData
	{
		[ProtoMember(100)]
		public Dictionary<int, LevelData> Levels;

		[ProtoMember(200)]
		public Dictionary<int, int> MapStars;

		[ProtoMember(300)]
		public Dictionary<int, bool> MapInterstitials;

		public WorldData()
		{
			this.Levels = new Dictionary<int, LevelData>();
			this.MapStars = new Dictionary<int, int>();
			this.MapInterstitials = new Dictionary<int, bool>();
		}
	}

	[ProtoContract]
	public class Database
	{
		public const int SerialVersionCode = 1;

		/// <summary>
		/// Nothing in the game grants skips or solutions, so a new game starts with these.
		/// </summary>
		public const int InitialSkips = 3;
		public const int InitialSolutions = 3;

		[ProtoMember(100)]
		public int VersionCode;

		[ProtoMember(200)]
		public string FileName;

		[ProtoMember(300)]
		public string UserName;

		[ProtoMember(400)]
		public int GameIdCycle;

		[ProtoMember(500)]
		public PlayerData Player;

		[ProtoMember(600)]
		public WorldData World;

		public Database()
		{
		}

		/// <summary>
		/// A new game. The serializer writes no false or 0, so its settings are set here and not in
		/// the parameterless constructors, which reading fills.
		/// </summary>
		public Database(string fileName, string userName)
		{
			this.VersionCode = SerialVersionCode;
			this.FileName = fileName;
			this.UserName = userName;
			this.Player = new PlayerData();
			this.Player.SoundOn = true;
			this.Player.Skips = InitialSkips;
			this.Player.Solutions = InitialSolutions;
			this.World = new WorldData();
		}

		public void UpdateAfterDeserialization()
		{
			// A save written without a player or world reads back without them.
			if (this.Player == null)
			{
				this.Player = new PlayerData();
			}
			if (this.World == null)
			{
				this.World = new WorldData();
			}
		}
	}
}
