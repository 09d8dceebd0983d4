/*
 * Drives whole play-throughs through GameRun. Each test builds a command script, runs the game in
 * a child process, and then checks slices of the printed output and the database the run saved.
 * Beams turns grid coordinates into drag commands, Screens cuts the output into the screens that
 * follow matching commands, and Count and Lines pick out lines by prefix. Calling Run twice on one
 * GameRun reuses its data folder, so the second process starts from what the first one saved.
 */
using System;
using System.IO;
using System.Linq;
using GameModel;
using Xunit;

namespace GameTests
{
    public class PlayTests
    {
        /// <summary>
        /// When appended after a level is selected, this skips that level from the build menu so
        /// the next one opens without anything being built.
        /// </summary>
        private const string Skip = "tap BuildMenu;tap MenuSkip;tap SkipLevel;wait 2;";

        /// <summary>
        /// Level 1 with its tutorial's first steps and a truss that holds; the last beam is the one
        /// that spares the others hard stress.
        /// </summary>
        public static readonly string Level1Bridge = "tap MainPlay;level 1;tap SelectPlay;tap ButtonBridge;" +
            Beams(8, 5, 9, 5, 9, 5, 10, 5, 10, 5, 11, 5, 11, 5, 12, 5, 8, 3, 9, 5, 8, 3, 10, 5, 12, 3, 10, 5, 12, 3, 11, 5);

        public static string Beams(params int[] p)
        {
            // Every four numbers make one drag from (x1, y1) to (x2, y2) in grid points, and a
            // trailing group shorter than four is dropped by the integer division. The 32 numbers
            // of Level1Bridge give eight beams, and Beams(8, 5, 9, 5) yields down 0 272 240, then
            // move and up at 336 240.
            return string.Concat(Enumerable.Range(0, p.Length / 4).Select(i => GameRun.Drag(p[4 * i], p[4 * i + 1], p[4 * i + 2], p[4 * i + 3])));
        }


        /// <summary>
        /// The screens printed after every command that starts so, in order.
        /// </summary>
        public static string[] Screens(string output, string command)
        {
            // Unlike GameRun.After, this keeps every matching screen in order, not just the last
            // one. The split removes the prompt, so each piece begins with the command text. The
            // first piece is whatever printed before any prompt, and it is skipped.
            return output.Split("\n> ").Skip(1).Where(s => s.StartsWith(command, StringComparison.Ordinal)).ToArray();
        }

        private static int Count(string text, string line)
        {
            return text.Split('\n').Count(l => l.StartsWith(line, StringComparison.Ordinal));
        }

        private static string Lines(string screen, params string[] starts)
        {
            return string.Join("\n", screen.Split('\n').Where(l => starts.Any(s => l.StartsWith(s, StringComparison.Ordinal))));
        }

        [Fact]
        public void HoldingBridgeCompletesWithStarsSavedAndNextLevelOpen()
        {
            var game = new GameRun();
            string output = game.Run(Level1Bridge + "tap BuildPlay;wait 900;tap PlayContinue;wait 2");

            string play = GameRun.After(output, "wait 900");
            Assert.Contains("InformationText: \"Level Completed\"", play);
            Assert.Equal(3, Count(play, "ui Stars/Star"));
            Assert.Contains("ui PlayPanel/PlayContinue", play);
            // The camera followed the tractor to the far bank and stopped at the level's edge.
            Assert.Contains("camera at (24.0, 8.0)", play);
            // The level button that follows the unlocked icon line carries 02, so the second level
            // shows as open once Continue returns to level select.
            Assert.Contains("icon_unlocked]\nui LevelButton(Clone)/Number: \"02\"", GameRun.After(output, "wait 2"));
            Assert.DoesNotContain("interstitial shown", output);
            var db = game.Database();
            Assert.Equal(3, db.World.MapStars[1]);
            Assert.Equal(1, db.Player.LevelIdUnlocked);
        }

        [Fact]
        public void EmptyGapFailsAndTheVehicleExplodes()
        {
            var game = new GameRun();
            string output = game.Run("tap MainPlay;level 1;tap SelectPlay;" + Skip + "level 2;tap SelectPlay;tap BuildPlay;wait 200;" +
                "down 0 400 240;move 0 200 200;up 0 200 200;wait 120;" + string.Concat(Enumerable.Repeat("wait 10;", 60)));

            // With no bridge built, the camera is following the tractor at wait 200. The drag from
            // (400, 240) to (200, 200) moves it to -4, and it stays there through the next 120.
            Assert.Contains("camera at (-24.0, 8.0)", GameRun.After(output, "wait 200"));
            // A touch hands the camera to the player: it pans and no longer follows the tractor.
            Assert.Contains("camera at (-4.0, 8.0)", GameRun.After(output, "up 0"));
            Assert.Contains("camera at (-4.0, 8.0)", GameRun.After(output, "wait 120"));
            Assert.Contains("InformationText: \"Level Failed\"", output);
            Assert.DoesNotContain("Level Completed", output);
            Assert.DoesNotContain("ui Stars/Star", output);
            Assert.Matches(@"sprite DestroyPool/Explosion\(Clone\) explosion_0 at .* frame \d", output);
            // Two Destroy sounds and an explosion sprite show the vehicle destroyed. The 60 short
            // waits give the banner time to leave, and After picks the last of them.
            Assert.Equal(2, Count(output, "sound Destroy"));
            // The banner moved away and hid itself.
            Assert.DoesNotContain("Level Failed", GameRun.After(output, "wait 10"));
            var db = game.Database();
            Assert.False(db.World.MapStars.ContainsKey(2));
            Assert.Equal(1, db.Player.LevelIdUnlocked);
        }

        [Fact]
        public void HeavilyLoadedBeamCostsStarsAndTheBestIsKept()
        {
            var game = new GameRun();
            // After stopping, undo removes the last-placed beam before the second play. That run
            // still completes, but with a Stress sound and one star, while the saved value for
            // level 1 keeps the first run's 3.
            string output = game.Run(Level1Bridge + "tap BuildPlay;wait 900;tap PlayStop;tap ButtonUndo;tap BuildPlay;wait 900");

            string[] plays = Screens(output, "wait 900");
            Assert.Equal(3, Count(plays[0], "ui Stars/Star"));
            Assert.Contains("InformationText: \"Level Completed\"", plays[1]);
            Assert.Contains("sound Stress", plays[1]);
            Assert.Equal(1, Count(plays[1], "ui Stars/Star"));
            Assert.Equal(3, game.Database().World.MapStars[1]);
        }

        [Fact]
        public void StopRestoresTheBeamsWithNoLivePhysicsAndPlayRunsAgainTheSame()
        {
            var game = new GameRun();
            string output = game.Run("tap MainPlay;level 1;tap SelectPlay;tap ButtonBridge;" + Beams(8, 5, 9, 5, 9, 5, 10, 5, 10, 5, 11, 5, 11, 5, 12, 5) +
                "tap BuildPlay;wait 600;tap PlayStop;tap BuildPlay;wait 600;tap PlayStop");

            string[] bridge = { "sprite Beam(Clone)", "sprite AnchorBridgeButton(Clone)" };
            // The last drag of Beams(8, 5, ..., 12, 5) ends at grid (12, 5), which is X(12) = 400
            // + 2 * 64 = 528 and Y(5) = 240. This is therefore the screen right after the fourth
            // beam was placed.
            string built = Lines(GameRun.After(output, "up 0 528 240"), bridge);
            string[] plays = Screens(output, "wait 600");
            // The first play's beam lines must differ from the built ones, meaning the beams
            // moved. Every stop must then print the same lines as before play, in the same order.
            Assert.NotEqual(built, Lines(plays[0], bridge));
            foreach (string stop in Screens(output, "tap PlayStop"))
            {
                Assert.Contains("log: Box2D: 0 bodies, 0 joints alive", stop);
                Assert.Contains("BuildPlay", stop);
                Assert.Equal(built, Lines(stop, bridge));
            }
            foreach (string play in plays)
            {
                Assert.Contains("InformationText: \"Level Failed\"", play);
                Assert.InRange(Count(play, "sound Stress"), 1, 8);
                Assert.InRange(Count(play, "sound Break"), 1, 4);
            }
            Assert.Equal(Lines(plays[0], "sound "), Lines(plays[1], "sound "));
            // Play saved the design; nothing else did.
            Assert.Equal(4, game.Database().World.Levels[1].Blocks.Count);
        }

        [Fact]
        public void ContinueOnTheFourthLevelArmsTheInterstitialAndShowsItOnce()
        {
            var game = new GameRun();
            string output = game.Run("tap MainPlay;level 1;tap SelectPlay;" + Skip + "level 2;tap SelectPlay;" + Skip + "level 3;tap SelectPlay;" + Skip +
                "level 4;tap SelectPlay;tap BuildMenu;tap MenuSkip;tap SolveLevel;tap BuildPlay;wait 900;tap PlayContinue");
            Assert.Contains("Level Completed", output);
            Assert.DoesNotContain("interstitial shown", output);
            var db = game.Database();
            // Completing level 4 arms the interstitial without showing it. The next run reads the
            // flag from the save, shows the interstitial once after its first Continue, then
            // clears the flag and records level 4 in the map.
            Assert.True(db.Player.ShowInterstitial);
            Assert.Equal(4, db.Player.InterstitialLevelId);

            string again = "level 4;tap SelectPlay;tap BuildPlay;wait 900;tap PlayContinue;wait 2;";
            output = game.Run("tap MainPlay;" + again + again);
            Assert.Contains("interstitial shown", Screens(output, "wait 2")[0]);
            Assert.Equal(1, Count(output, "interstitial shown"));
            db = game.Database();
            Assert.False(db.Player.ShowInterstitial);
            Assert.True(db.World.MapInterstitials.ContainsKey(4));
        }
    }
}
