/*
 * Plays the game through GameRun command scripts (taps, drags, finger down/move/up, waits, escape
 * and pause, joined by semicolons) and asserts on the text screens it prints, which have
 * EngineHost.Render's form: ui lines for widgets, sprite lines for the world and a camera line.
 * Screens are read with GameRun.After, keyed by command text, and saved progress with
 * GameRun.Database. Each BuildTests case starts a new GameRun; a second Run on the same GameRun
 * keeps its data directory, so saved progress carries over. LevelGridTests instead builds a level
 * from engine objects in-process and destroys what it creates.
 */
using System;
using System.IO;
using System.Linq;
using Assets.Scripts.Model;
using GameModel;
using GameSerializer;
using UnityEngine;
using Xunit;

namespace GameTests
{
    /// <summary>
    /// Level select, building, undo, remove, autosave, game menu, skip menu and camera. Level 1's
    /// tutorial is skipped through the skip menu.
    /// </summary>
    public class BuildTests
    {
        /// <summary>
        /// Writes a Database to the player file before a run, so a test can start from saved
        /// progress instead of a new player.
        /// </summary>
        private static readonly GameModelSerializer Serializer = new GameModelSerializer();

        // From a level's build screen: skip it, then play the level opened next (selected by default).
        private const string Skip = "tap BuildMenu;tap MenuSkip;tap SkipLevel;wait 2;tap SelectPlay;";
        /// <summary>
        /// Uses one of the player's solutions; the game stays on the solved level's build screen
        /// rather than moving on, so repeating it solves the same level again.
        /// </summary>
        private const string Solve = "tap BuildMenu;tap MenuSkip;tap SolveLevel;";
        /// <summary>
        /// Main menu, then level 1 (selected by default), then skip its tutorial: this ends on
        /// level 2's build screen, which starts with 12 bridge blocks.
        /// </summary>
        private const string Level2 = "tap MainPlay;tap SelectPlay;" + Skip;

        /// <summary>
        /// Coordinates are grid points; the drag's last command is an up at GameRun.X(x2),
        /// GameRun.Y(y2), which the tests look for to read the screen just after a placement.
        /// </summary>
        private static string D(int x1, int y1, int x2, int y2)
        {
            return GameRun.Drag(x1, y1, x2, y2);
        }

        private static int Count(string screen, string text)
        {
            // Counts non-overlapping copies by how much text their removal takes: "ab ab" and "ab"
            // give (5 - 1) / 2 = 2. An empty text would divide by zero.
            return (screen.Length - screen.Replace(text, "").Length) / text.Length;
        }

        private static string[] LevelButtons(string screen)
        {
            // Render names a widget "parent/name", so only the buttons' own lines contain
            // LevelGrid/LevelButton(Clone); their children's lines start with LevelButton(Clone)/
            // and stay in their button's piece. Skip(1) drops what comes before the first button.
            return screen.Split("ui LevelGrid/LevelButton(Clone)").Skip(1).ToArray();
        }


        private static int SavedBlocks(GameRun game, int levelId)
        {
            LevelData data;
            // A level with no saved entry counts as 0 blocks, which the autosave tests expect
            // before a save.
            return game.Database().World.Levels.TryGetValue(levelId, out data) ? data.Blocks.Count : 0;
        }

        [Fact]
        public void LevelSelectShowsLevelsAndPlaysTheSelectedOne()
        {
            // A new player: 50 buttons, only the first unlocked and selected.
            var buttons = LevelButtons(GameRun.After(new GameRun().Run("tap MainPlay"), "tap MainPlay"));
            Assert.Equal(50, buttons.Length);
            Assert.Contains("[sprite level_active]", buttons[0]);
            Assert.Contains("icon_unlocked", buttons[0]);
            Assert.All(buttons.Skip(1), b => Assert.Contains("icon_locked", b));

            // Level 1 passed with 2 stars.
            var game = new GameRun();
            var db = new Database("player.data", "Player");
            db.Player.LevelIdUnlocked = 1;
            db.World.MapStars[1] = 2;
            // The data directory may not exist before the first run, and the file must be in place
            // before Run starts the game.
            Directory.CreateDirectory(game.DataDir);
            using (var s = File.Create(Path.Combine(game.DataDir, "player.data")))
            {
                Serializer.Serialize(s, db);
            }
            // Level 3 is locked here, and the screen after it still has the second button
            // selected; SelectBack and escape both return to the main menu, and the last part
            // opens level 1.
            var output = game.Run("tap MainPlay;level 3;tap SelectBack;tap MainPlay;escape;tap MainPlay;level 1;tap SelectPlay");
            buttons = LevelButtons(GameRun.After(output, "level 3"));
            Assert.Contains("icon_completed", buttons[0]);
            Assert.Equal(3, Count(buttons[0], "[sprite star_slot]"));
            Assert.Equal(2, Count(buttons[0], "[sprite star]"));
            Assert.Contains("[sprite level_active]", buttons[1]);
            Assert.Contains("icon_unlocked", buttons[1]);
            Assert.Contains("icon_locked", buttons[2]);
            Assert.Contains("MainMenuPanel/MainPlay", GameRun.After(output, "tap SelectBack"));
            Assert.Contains("MainMenuPanel/MainPlay", GameRun.After(output, "escape"));
            var level = GameRun.After(output, "tap SelectPlay");
            Assert.Contains("Level1(Clone)/Fixed8_5", level);
            Assert.Contains("ButtonBridgeCount: \"8\"", level);
            Assert.DoesNotContain("LevelGrid", level);
        }

        [Fact]
        public void DragFromAnchorOrBeamEndPlacesBlockAndLowersItsCount()
        {
            // Starts with 12 bridge blocks and 2 pressers. The beam goes from the anchor at 7,5;
            // the first presser starts at that beam's end 8,5, the second at the fixed anchor 7,3,
            // which leaves 0 pressers.
            var output = new GameRun().Run(Level2 + "tap ButtonBridge;" + D(7, 5, 8, 5) + "tap ButtonPresser;" + D(8, 5, 8, 3) + D(7, 3, 8, 4) + "tap ButtonPresser");
            // Only the bridge drag ends at 8,5, so this is the screen right after it: 12 - 1 = 11
            // left and the bridge button still active.
            var screen = GameRun.After(output, "up 0 " + GameRun.X(8) + " " + GameRun.Y(5));
            Assert.Contains("ButtonBridgeCount: \"11\"", screen);
            Assert.Contains("Beam(Clone)/BeamSprite beam at (-19.2, 0.0)", screen);
            Assert.Contains("ButtonBridge [sprite button_active]", screen);
            // The last presser leaves placing; its button then does nothing.
            screen = GameRun.After(output, "up 0 " + GameRun.X(8) + " " + GameRun.Y(4));
            Assert.Contains("ButtonPresserCount: \"0\"", screen);
            Assert.Equal(2, Count(screen, "Presser(Clone)/PresserSprite"));
            Assert.Contains("ButtonPresser [sprite button_normal]", GameRun.After(output, "tap ButtonPresser"));
        }

        [Theory]
        [InlineData("Bridge", "13 5 15 5,15 5 17 5,17 5 19 5,19 5 21 5", "9")] // off the grid (past the screen's edge)
        [InlineData("Bridge", "7 3 8 3", "12")] // no horizontal beam below the deck
        [InlineData("Bridge", "7 5 10 5", "12")] // too far
        [InlineData("Bridge", "7 5 7 6", "12")] // vertical bridge
        [InlineData("Presser", "7 3 7 5", "2")] // two fixed anchors
        public void BadPointPlacesNothing(string button, string drags, string left)
        {
            // Each comma-separated group "x1 y1 x2 y2" becomes one drag, in order.
            var script = Level2 + "tap Button" + button + ";" + string.Concat(drags.Split(',')
                .Select(d => d.Split(' ').Select(int.Parse).ToArray()).Select(p => D(p[0], p[1], p[2], p[3])));
            var output = new GameRun().Run(script);
            // From the last echoed up to the end, so the count reflects every drag of the case; in
            // the off-grid case three beams go in (12 - 3 = 9) before the fourth, ending at 21,5,
            // is refused.
            var screen = output.Substring(output.LastIndexOf("\n> up", StringComparison.Ordinal));
            Assert.Contains("Button" + button + "Count: \"" + left + "\"", screen);
            // A refused point must play no Build sound either.
            Assert.DoesNotContain("sound Build", screen);
        }

        [Fact]
        public void DropBlockLeafRulesHold()
        {
            // Level 3: beam 8,5-10,5; drop not above (refused); drop 10,5-11,7; drop onto the used
            // point 10,5 (refused); beam onto the drop's leaf 11,7 (refused); beam onto its start.
            var output = new GameRun().Run("tap MainPlay;tap SelectPlay;" + Skip + Skip + "tap ButtonBridge;" + D(8, 5, 10, 5) +
                "tap ButtonDrop;" + D(8, 5, 9, 5) + D(10, 5, 11, 7) + D(8, 3, 10, 5) + "tap ButtonBridge;" + D(12, 5, 11, 7) + D(12, 5, 10, 5));
            // After reads from the last matching command, here the final beam's release; only the
            // 8,5-10,5 and 12,5-10,5 beams are accepted, so 10 bridge blocks leave 8.
            var screen = GameRun.After(output, "up");
            Assert.Contains("Level3(Clone)", screen);
            Assert.Contains("ButtonDropCount: \"1\"", screen);
            Assert.Contains("ButtonBridgeCount: \"8\"", screen);
            Assert.Equal(1, Count(screen, "Weight(Clone)"));
        }

        [Fact]
        public void UndoTakesBackLastRemovalThenLastPlacement()
        {
            // Two beams leave 10; remove mode at pixel 240,240 takes out the flat 7,5-8,5 beam,
            // while the diagonal one at rot 45 stays, as the remove-mode test shows.
            var output = new GameRun().Run(Level2 + "tap ButtonBridge;" + D(7, 5, 8, 5) + D(8, 5, 9, 6) +
                "tap ButtonRemove;down 0 240 240;up 0 240 240;tap ButtonUndo;wait 1;tap ButtonUndo");
            // The first undo brings the removed beam back: again 10 blocks and two beams.
            var screen = GameRun.After(output, "wait 1");
            Assert.Contains("ButtonBridgeCount: \"10\"", screen);
            Assert.Equal(2, Count(screen, "Beam(Clone)"));
            // Read after the second undo, which takes back the last placement, the diagonal beam:
            // 11 blocks and only the flat beam left.
            screen = GameRun.After(output, "tap ButtonUndo");
            Assert.Contains("ButtonBridgeCount: \"11\"", screen);
            Assert.Equal(1, Count(screen, "Beam(Clone)/BeamSprite beam at (-19.2, 0.0)\n"));
            Assert.DoesNotContain("rot 45", screen);
        }

        [Fact]
        public void RemoveModeRemovesTappedBeamClearsAllAndPansOnEmptyPoints()
        {
            var output = new GameRun().Run(Level2 + "tap ButtonBridge;" + D(7, 5, 8, 5) + D(8, 5, 9, 6) + "tap ButtonRemove;" +
                "down 0 240 240;up 0 240 240;down 0 400 100;move 0 450 100;up 0 450 100;tap RemoveAll;tap ButtonUndo;tap ButtonRemove");
            // The tap removed the flat beam, gave its block back (11) and kept remove mode on.
            var screen = GameRun.After(output, "up 0 240 240");
            Assert.Contains("ButtonRemove [sprite button_active]", screen);
            Assert.Contains("ButtonBridgeCount: \"11\"", screen);
            Assert.DoesNotContain("beam at (-19.2, 0.0)", screen);
            Assert.Contains("beam at (-12.8, 0.0) rot 45", screen);
            // The drag from 400 to 450 started on no beam, so it pans: 50 pixels at 10 pixels a
            // unit move the camera 5 units against the finger, to -5.
            screen = GameRun.After(output, "up 0 450 100");
            Assert.Contains("camera at (-5.0, 0.0)", screen);
            Assert.Contains("ButtonBridgeCount: \"11\"", screen);
            screen = GameRun.After(output, "tap RemoveAll");
            // RemoveAll gives back every block: 12 and no beams; the undo after it brings back the
            // diagonal beam.
            Assert.Contains("ButtonBridgeCount: \"12\"", screen);
            Assert.DoesNotContain("Beam(Clone)", screen);
            Assert.Contains("beam at (-12.8, 0.0) rot 45", GameRun.After(output, "tap ButtonUndo"));
            screen = GameRun.After(output, "tap ButtonRemove");
            Assert.Contains("ButtonRemove [sprite button_normal]", screen);
            Assert.DoesNotContain("RemoveAll", screen);
        }

        [Theory]
        [InlineData("wait 850", 0)]
        [InlineData("wait 910", 1)]
        [InlineData("pause", 1)]
        public void AutosaveAfter15SecondsAndOnPause(string then, int saved)
        {
            var game = new GameRun();
            // The two waits fall on either side of the 15-second autosave; pause saves at once.
            game.Run(Level2 + "tap ButtonBridge;" + D(7, 5, 8, 5) + then);
            Assert.Equal(saved, SavedBlocks(game, 2));
        }

        [Fact]
        public void GameMenuContinuesOrExitsSavingTheLevel()
        {
            var game = new GameRun();
            // Escape on the build screen opens the game menu too; exit saves the level's one beam
            // and, after the wait, shows level select.
            var output = game.Run(Level2 + "tap ButtonBridge;" + D(7, 5, 8, 5) + "tap BuildMenu;tap MenuContinue;escape;tap MenuExit;wait 2");
            var screen = GameRun.After(output, "tap BuildMenu");
            Assert.Contains("GameMenuPanel/MenuContinue", screen);
            Assert.DoesNotContain("BuildPanel", screen);
            screen = GameRun.After(output, "tap MenuContinue");
            Assert.Contains("ButtonBridge [sprite button_normal]", screen);
            Assert.Contains("ButtonBridgeCount: \"11\"", screen);
            Assert.Contains("GameMenuPanel/MenuExit", GameRun.After(output, "escape"));
            screen = GameRun.After(output, "wait 2");
            Assert.Contains("LevelGrid", screen);
            Assert.DoesNotContain("Level2(Clone)", screen);
            Assert.Equal(1, SavedBlocks(game, 2));
            // A restart finds the beam again.
            screen = GameRun.After(game.Run("tap MainPlay;tap SelectPlay"), "tap SelectPlay");
            Assert.Contains("ButtonBridgeCount: \"11\"", screen);
            Assert.Contains("Beam(Clone)/BeamSprite beam at (-19.2, 0.0)", screen);
        }

        [Fact]
        public void SkipMenuSkipsOrSolvesTheLevel()
        {
            var game = new GameRun();
            // On level 1: open the skip panel, escape back to the game menu, skip to level select,
            // play level 2 and solve it. The player starts with 3 skips and 3 solutions; the skip
            // panel read is the last one, on level 2, after one skip.
            var output = game.Run("tap MainPlay;tap SelectPlay;tap BuildMenu;tap MenuSkip;escape;tap MenuSkip;tap SkipLevel;wait 2;tap SelectPlay;" + Solve);
            var screen = GameRun.After(output, "tap MenuSkip");
            Assert.Contains("SkipLevelCount: \"2\"", screen);
            Assert.Contains("SolveLevelCount: \"3\"", screen);
            Assert.DoesNotContain("Disabled", screen);
            Assert.Contains("GameMenuPanel/MenuSkip", GameRun.After(output, "escape"));
            var buttons = LevelButtons(GameRun.After(output, "wait 2"));
            Assert.Contains("icon_unlocked", buttons[1]);
            Assert.DoesNotContain("[sprite star]", buttons[0]);
            screen = GameRun.After(output, "tap SolveLevel");
            Assert.Contains("Level2(Clone)", screen);
            Assert.Contains("BuildPanel/BuildPlay", screen);
            Assert.Contains("ButtonBridgeCount: \"0\"", screen);

            var db = game.Database();
            // One of each used; LevelIdUnlocked 1 is the second level, as the unlocked buttons[1]
            // shows, so solving did not unlock level 3.
            Assert.Equal((2, 2, 1), (db.Player.Skips, db.Player.Solutions, db.Player.LevelIdUnlocked));
            LevelData solution = GameRun.Solution(2);
            Func<LevelData, string[]> edges = d => d.Blocks.Select(b => b.BlockType + " " + b.A.X + "," + b.A.Y + " " + b.B.X + "," + b.B.Y).OrderBy(e => e).ToArray();
            // Block lists are compared as sorted edge strings, so their order does not matter.
            Assert.Equal(edges(solution), edges(db.World.Levels[2]));
        }

        [Fact]
        public void SkipMenuWithNoneLeftDoesNothing()
        {
            var game = new GameRun();
            // Three skips reach the fourth level and use every skip; the three solves all solve
            // that level and use every solution. With none left, the skip and solve taps keep the
            // skip panel open.
            var output = game.Run("tap MainPlay;tap SelectPlay;" + Skip + Skip + Skip + Solve + Solve + Solve +
                "tap BuildMenu;tap MenuSkip;tap SkipLevel;tap SolveLevel;tap NoSkip");
            var screen = GameRun.After(output, "tap SolveLevel");
            Assert.Contains("SkipLevelCount: \"0\"", screen);
            Assert.Contains("SkipLevelDisabled: \"No skips left\"", screen);
            Assert.Contains("SolveLevelDisabled: \"No solutions left\"", screen);
            Assert.Contains("SkipPanel/SolveLevel", screen);
            Assert.Contains("GameMenuPanel/MenuSkip", GameRun.After(output, "tap NoSkip"));
            var db = game.Database();
            Assert.Equal((0, 0, 3), (db.Player.Skips, db.Player.Solutions, db.Player.LevelIdUnlocked));
        }

        [Fact]
        public void CameraPansAndZoomsInsideTheLevel()
        {
            // Level 2 is 128 x 64 world units; the view is 80 x 48 at zoom 1 (10 pixels a unit).
            var output = new GameRun().Run(Level2 + "down 0 400 240;move 0 500 240;move 0 1400 100;up 0 1400 100;" +
                "down 0 300 240;down 1 500 240;move 1 470 240;move 1 300 240;move 1 700 240;up 1 700 240;up 0 300 240");
            Assert.Contains("camera at (-10.0, 0.0) zoom 1.00", GameRun.After(output, "move 0 500 240"));
            Assert.Contains("camera at (-24.0, 8.0) zoom 1.00", GameRun.After(output, "move 0 1400 100"));
            Assert.Contains("camera at (-19.6, 5.3) zoom 0.90", GameRun.After(output, "move 1 470 240"));
            // Zoom 0.5 would show more than the level: it stops where the level's height fits.
            Assert.Contains("camera at (-10.7, 0.0) zoom 0.75", GameRun.After(output, "move 1 300 240"));
            // Zooming back in keeps -10.7, which lies inside the wider limit of 24 at zoom 1.
            Assert.Contains("camera at (-10.7, 0.0) zoom 1.00", GameRun.After(output, "move 1 700 240"));

            // A pinch after a drag starts from where the first finger is: 10 pixels closer is a small step.
            output = new GameRun().Run(Level2 + "down 0 400 240;move 0 200 240;down 1 500 240;move 0 210 240");
            Assert.Contains("zoom 0.97", GameRun.After(output, "move 0 210 240"));
        }
    }

    /// <summary>
    /// In-process: the engine's objects are global, as in PhysicsTests.
    /// </summary>
    [Collection("Engine")]
    public class LevelGridTests
    {
        [Fact]
        public void StaticAnchorOfAnOddSizedLevelSitsWhereBlocksAreBuilt()
        {
            var root = new GameObject("Level");
            // Inactive while it is set up; Initialize is called by hand.
            root.SetActive(false);
            var level = root.AddComponent<LevelModel>();
            level.Width = 5;
            level.Height = 3;
            level.CellSize = 6.4f;
            var anchorObject = new GameObject("Fixed");
            anchorObject.transform.parent = root.transform;
            // One cell right of the grid's left edge, on its bottom line: grid point 1,0.
            anchorObject.transform.position = new Vector3(level.GridLeft + level.CellSize, level.GridBottom);
            var anchor = anchorObject.AddComponent<Anchor>();
            level.StaticAnchors = new[] { anchor };
            level.Initialize();
            Assert.Equal(new Point(1, 0), anchor.Location);
            // The anchor's location must map back to the position it was found at.
            Assert.True(level.AnchorPosition(anchor.Location) == anchorObject.transform.position);
            // Engine objects are global, so the level is destroyed for later tests in the
            // collection.
            UnityEngine.Object.DestroyImmediate(root);
        }
    }
}
