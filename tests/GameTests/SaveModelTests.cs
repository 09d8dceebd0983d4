/*
 * Checks the save model's binary serializer and the persistence layer in process. RoundTrip writes
 * a value into memory and reads it back, MakeDatabase fills a database with distinct values, and
 * AssertEqual compares two databases field by field and block by block. The tests cover round
 * trips and deep clones, saving after the selected database changed, score row order, and reads
 * that must fail on bad input.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Assets.Scripts.Common;
using GameModel;
using GameSerializer;
using UnityEngine;
using Xunit;

namespace GameTests
{
    public class SaveModelTests
    {
        private static readonly GameModelSerializer Serializer = new GameModelSerializer();

        private static T RoundTrip<T>(T value)
        {
            using (var stream = new MemoryStream())
            {
                Serializer.Serialize(stream, value);
                // Without rewinding, Deserialize would start at the end of the stream, where the
                // write left it.
                stream.Position = 0;
                return (T)Serializer.Deserialize(stream, null, typeof(T));
            }
        }

        private static Database MakeDatabase()
        {
            var db = new Database("player.data", "Player");
            db.GameIdCycle = 7;
            // Several values, including one tutorial entry, are false, so the comparison catches a
            // false that does not survive the trip or an entry that gets dropped.
            db.Player.SoundOn = false;
            db.Player.MusicOn = true;
            db.Player.LevelIdUnlocked = 3;
            db.Player.Skips = 1;
            db.Player.Solutions = 2;
            db.Player.ShowInterstitial = true;
            db.Player.InterstitialLevelId = 4;
            db.Player.CastedVote = true;
            db.Player.PlayTimeSeconds = 12.5;
            db.Player.CompletedTutorials[TutorialType.TargetShouldBeReached] = true;
            db.Player.CompletedTutorials[TutorialType.TileDeletionTutorial] = false;
            var level = new LevelData();
            level.Blocks.Add(new BlockData(BlockType.BridgeButton, new Point(0, 0), new Point(2, 1)));
            // The negative coordinate checks that signed points round-trip.
            level.Blocks.Add(new BlockData(BlockType.DropBlockButton, new Point(-1, 5), new Point(3, 0)));
            db.World.Levels.Add(1, level);
            db.World.MapStars.Add(1, 3);
            db.World.MapInterstitials.Add(4, true);
            return db;
        }

        private static void AssertEqual(Database expected, Database actual)
        {
            Assert.Equal(expected.VersionCode, actual.VersionCode);
            Assert.Equal(expected.FileName, actual.FileName);
            Assert.Equal(expected.UserName, actual.UserName);
            Assert.Equal(expected.GameIdCycle, actual.GameIdCycle);
            var p = expected.Player;
            var q = actual.Player;
            // Ten player fields are packed into tuples so one assertion covers them all, including
            // DisabledVote, which MakeDatabase leaves unset.
            Assert.Equal(
                (p.SoundOn, p.MusicOn, p.LevelIdUnlocked, p.Skips, p.Solutions, p.ShowInterstitial, p.InterstitialLevelId, p.DisabledVote, p.CastedVote, p.PlayTimeSeconds),
                (q.SoundOn, q.MusicOn, q.LevelIdUnlocked, q.Skips, q.Solutions, q.ShowInterstitial, q.InterstitialLevelId, q.DisabledVote, q.CastedVote, q.PlayTimeSeconds));
            Assert.Equal(p.CompletedTutorials, q.CompletedTutorials);
            Assert.Equal(expected.World.MapStars, actual.World.MapStars);
            Assert.Equal(expected.World.MapInterstitials, actual.World.MapInterstitials);
            // Key sets are compared first, so the indexer below always finds each expected level
            // in the read copy.
            Assert.Equal(expected.World.Levels.Keys, actual.World.Levels.Keys);
            foreach (var pair in expected.World.Levels)
            {
                var blocks = actual.World.Levels[pair.Key].Blocks;
                Assert.Equal(pair.Value.Blocks.Count, blocks.Count);
                for (var i = 0; i < blocks.Count; i++)
                {
                    Assert.Equal(pair.Value.Blocks[i].BlockType, blocks[i].BlockType);
                    Assert.Equal(pair.Value.Blocks[i].A, blocks[i].A);
                    Assert.Equal(pair.Value.Blocks[i].B, blocks[i].B);
                }
            }
        }

        [Fact]
        public void DatabaseAndUserRoundTripAndClone()
        {
            var db = MakeDatabase();
            var read = RoundTrip(db);
            AssertEqual(db, read);
            Assert.False(read.Player.SoundOn);
            // DeepClone must pass the same comparison as a write and read.
            AssertEqual(db, (Database)Serializer.DeepClone(db));

            var user = new UserModel(true);
            user.UpdateAfterDeserialization();
            user.UserNames.Add(new UserName("second.data", "Second"));
            user.SelectedDatabase = user.UserNames[1];
            user.Code2 = 5;
            var readUser = RoundTrip(user);
            // Names keep their order. The selection comes back as the second entry, matched here
            // by its file name.
            Assert.Equal(new[] { "player.data", "second.data" }, readUser.UserNames.ConvertAll(n => n.FileName));
            Assert.Equal(new[] { "Player", "Second" }, readUser.UserNames.ConvertAll(n => n.Name));
            Assert.Equal("second.data", readUser.SelectedDatabase.FileName);
            // VersionCode is never set in this test, so the 1 comes from the constructor or
            // UpdateAfterDeserialization.
            Assert.Equal((1, 5), (readUser.VersionCode, readUser.Code2));
        }

        [Fact]
        public void SavingAfterTheSelectionChangedKeepsEachDatabaseInItsOwnFile()
        {
            var other = new UserName("other-" + Guid.NewGuid().ToString("N") + ".data", "Other");
            var saved = new Database(other.FileName, other.Name);
            saved.Player.Skips = 9;
            using (var s = File.Create(Path.Combine(Application.persistentDataPath, other.FileName)))
            {
                Serializer.Serialize(s, saved);
            }
            // Persistence is static and shared across tests, so the current selection is kept and
            // restored in finally, even when an assertion fails.
            UserName selected = Persistence.UserModel.SelectedDatabase;
            Persistence.Database.Player.Solutions = 7;
            Persistence.UserModel.SelectedDatabase = other;
            try
            {
                // After saving with the other name selected, the current database must be the
                // other file's (Skips 9). Once the old selection returns, it must again show the
                // Solutions 7 set before the switch.
                Persistence.SaveDatabase();
                Assert.Equal(9, Persistence.Database.Player.Skips);
            }
            finally
            {
                Persistence.UserModel.SelectedDatabase = selected;
            }
            Assert.Equal(7, Persistence.Database.Player.Solutions);
        }

        [Fact]
        public void ScoreRowsRoundTripAndSortNewestVersionThenHighestScore()
        {
            var date = new DateTime(2024, 5, 6, 7, 8, 9, DateTimeKind.Utc);
            // This score is above the 32-bit range, which checks that Score round-trips as a
            // 64-bit number.
            var row = RoundTrip(new ScoreRow { GameVersionCode = 2, GameId = 9, Date = date, Score = 1234567890123 });
            Assert.Equal((2, 9, date, 1234567890123L), (row.GameVersionCode, row.GameId, row.Date, row.Score));

            var rows = new List<ScoreRow>
            {
                new ScoreRow { GameVersionCode = 1, Score = 900 },
                new ScoreRow { GameVersionCode = 2, Score = 10 },
                new ScoreRow { GameVersionCode = 2, Score = 50 },
            };
            rows.Sort(ScoreRow.RowComparer);
            // Rows sort by version, newest first, then by score, highest first. The two version-2
            // rows come out 50 then 10, ahead of the version-1 row despite its 900.
            Assert.Equal(new long[] { 50, 10, 900 }, rows.ConvertAll(r => r.Score));
        }

        [Theory]
        // A BlockData whose type (tag 100) is 7, a number the serializer does not know.
        [InlineData(typeof(BlockData), new byte[] { 0xA0, 0x06, 0x07 })]
        // A WorldData whose stars map (tag 200) holds level 1 twice.
        [InlineData(typeof(WorldData), new byte[] { 0xC2, 0x0C, 0x04, 0x08, 0x01, 0x10, 0x03, 0xC2, 0x0C, 0x04, 0x08, 0x01, 0x10, 0x05 })]
        public void UnknownEnumNumberOrRepeatedMapKeyFailsTheRead(Type type, byte[] data)
        {
            // ThrowsAny accepts any exception type, so the test checks only that the read fails,
            // not how it fails.
            Assert.ThrowsAny<Exception>(() => Serializer.Deserialize(new MemoryStream(data), null, type));
        }
    }
}
