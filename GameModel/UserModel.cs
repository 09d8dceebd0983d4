/*
 * Holds player data serialized with protobuf-net: score rows with a newest-version, highest-score
 * ordering, and a user model listing named save files plus the selected one. Callers should run
 * UpdateAfterDeserialization after loading, so an empty list gets a default entry.
 */
using System;
using System.Collections.Generic;
using ProtoBuf;

namespace GameModel
{
	[ProtoContract]
	public class ScoreRow
	{
		[ProtoMember(1)]
		public int GameVersionCode;
		[ProtoMember(100)]
		public int GameId;
		[ProtoMember(200)]
		public DateTime Date;
		[ProtoMember(300)]
		public long Score;

		/// <summary>
		/// Orders GameVersionCode descending, then Score descending; version 2 with score 10 sorts
		/// before version 1 with score 500.
		/// </summary>
		public static readonly IComparer<ScoreRow> RowComparer = new Comparer();

		private class Comparer : IComparer<ScoreRow>
		{
			public int Compare(ScoreRow x, ScoreRow y)
			{
				int result = y.GameVersionCode.CompareTo(x.GameVersionCode);

				if (result != 0) return result;

				return y.Score.CompareTo(x.Score);
			}
		}
	}

	[ProtoContract]
	public class UserModel
	{
		public const int GameVersionCode = 1;
		public const int SerialVersionCode = 1;

		[ProtoMember(100)]
		public int VersionCode;

		[ProtoMember(200)]
		public List<UserName> UserNames;

		[ProtoMember(300)]
		public UserName SelectedDatabase;

		[ProtoMember(2000)]
		public int Code1;

		[ProtoMember(2001)]
		public int Code2;

		[ProtoMember(2002)]
		public int Code3;

		[ProtoMember(2003)]
		public int InterstitialRotation;

		public UserModel()
		{
			// The list is created here so that a payload with no entries still leaves UserNames
			// non-null.
			this.UserNames = new List<UserName>();
		}

		public UserModel(bool initializeNew)
		{
			this.UserNames = new List<UserName>();
			// Passing false leaves VersionCode at 0.
			if (!initializeNew) return;

			this.VersionCode = SerialVersionCode;
		}

		public void UpdateAfterDeserialization()
		{
			if (this.UserNames.Count == 0)
			{
				// The same object is added and selected, so SelectedDatabase is UserNames[0].
				this.UserNames.Add(this.SelectedDatabase = new UserName("player.data", "Player"));
			}
		}
	}

	[ProtoContract]
	public class UserName
	{
		[ProtoMember(100)]
		public string FileName;

		[ProtoMember(200)]
		public string Name;

		public UserName()
		{
		}

		public UserName(string fileName, string name)
		{
			this.FileName = fileName;
			this.Name = name;
		}
	}
}
