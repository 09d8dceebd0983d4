/*
 * Two xUnit tests drive a GameRun with scripted command strings and read the text screens it
 * prints after each command. The first test checks that the level 1 tutorial shows one hint at a
 * time and ignores input that isn't the current step. It also checks that completion is recorded
 * in the player database, so a second run shows no tutorial. The second test matches the faint
 * beam hints shown on load against a built solution and checks that leaving early saves nothing.
 */
using System;
using System.Linq;
using GameModel;
using Xunit;

namespace GameTests
{
    public class TutorialTests
    {
        private static string Hints(string screen)
        {
            // Keeps only the tutorial panel lines, joined by commas, so a screen with no panel
            // yields "", which the tests read as no hint shown.
            return string.Join(",", screen.Split('\n').Where(l => l.StartsWith("ui TutorialPanel/", StringComparison.Ordinal)));
        }

        [Fact]
        public void TutorialShowsEachStepAcceptsOnlyItAndIsSavedWhenFinished()
        {
            var game = new GameRun();
            string output = game.Run("tap MainPlay;level 1;tap SelectPlay;tap ButtonRemove;tap BuildPlay;tap ButtonBridge;" +
                GameRun.Drag(12, 5, 11, 5) + GameRun.Drag(8, 5, 9, 5) + "tap ButtonUndo;tap BuildPlay;wait 10;tap PlayStop;tap BuildMenu;tap MenuExit;wait 2");

            const string press = "ui TutorialPanel/HintPressBridge [sprite hand]";
            Assert.Equal(press, Hints(GameRun.After(output, "tap SelectPlay")));
            Assert.Equal(press, Hints(GameRun.After(output, "tap ButtonRemove")));
            // While pressing the bridge button is the current step, the remove tool opens without
            // its RemoveAll option.
            Assert.DoesNotContain("RemoveAll", GameRun.After(output, "tap ButtonRemove"));
            // One screen per BuildPlay tap: index 0 comes during the bridge step and does not
            // start play, and index 1 comes after both beams are placed.
            string[] plays = PlayTests.Screens(output, "tap BuildPlay");
            Assert.Equal(press, Hints(plays[0]));
            Assert.DoesNotContain("PlayStop", plays[0]);
            Assert.Equal("ui TutorialPanel/HintDragBeam [sprite hand]", Hints(GameRun.After(output, "tap ButtonBridge")));
            // Another beam is built but is not the step's.
            string other = GameRun.After(output, "up 0 464 240");
            Assert.Contains("ButtonBridgeCount: \"7\"", other);
            Assert.Equal("ui TutorialPanel/HintDragBeam [sprite hand]", Hints(other));
            Assert.Equal("ui TutorialPanel/HintPressPlay [sprite hand]", Hints(GameRun.After(output, "up 0 336 240")));
            // Undo isn't the current step, so the count still reads 6 and the press-play hint
            // stays.
            string undo = GameRun.After(output, "tap ButtonUndo");
            Assert.Contains("ButtonBridgeCount: \"6\"", undo);
            Assert.Equal("ui TutorialPanel/HintPressPlay [sprite hand]", Hints(undo));
            Assert.Contains("PlayStop", plays[1]);
            Assert.Equal("", Hints(GameRun.After(output, "wait 10")));
            Assert.True(game.Database().Player.CompletedTutorials[TutorialType.DraggingAndStacking]);

            // The same game runs again with the tutorial already saved, so the build screen has no
            // panel and no level hint, and play starts at once.
            output = game.Run("tap MainPlay;level 1;tap SelectPlay;tap BuildPlay");
            string build = GameRun.After(output, "tap SelectPlay");
            Assert.Equal("", Hints(build));
            Assert.DoesNotContain("LevelHint", build);
            Assert.Contains("PlayStop", GameRun.After(output, "tap BuildPlay"));
        }

        [Fact]
        public void LoadHintShowsOneFaintSpritePerSolutionBeamWhereItGoes()
        {
            var game = new GameRun();
            string output = game.Run(PlayTests.Level1Bridge + "tap BuildMenu;tap MenuExit;wait 2");

            LevelData solution = GameRun.Solution(1);
            string[] lines = GameRun.After(output, "tap SelectPlay").Split('\n');
            string[] hints = lines.Where(l => l.StartsWith("sprite Level1(Clone)/LevelHint(Clone) beam_build at ", StringComparison.Ordinal)).ToArray();
            // Each solution block gets one hint sprite, and each is tinted white at half alpha.
            Assert.Equal(solution.Blocks.Count, hints.Length);
            Assert.All(hints, h => Assert.EndsWith(" tint #FFFFFF80", h));
            // Built as the solution, the beams lie where their hints are.
            var beams = GameRun.After(output, "up 0 464 240").Split('\n')
                .Where(l => l.StartsWith("sprite Beam(Clone)/BeamSprite beam at ", StringComparison.Ordinal))
                .Select(l => l.Substring(l.IndexOf(" at ", StringComparison.Ordinal))).OrderBy(s => s, StringComparer.Ordinal);
            // Only the " at ..." positions are compared, ordinally sorted so sprite order doesn't
            // matter, with the tint suffix removed from the hints.
            Assert.Equal(beams, hints.Select(h => h.Substring(h.IndexOf(" at ", StringComparison.Ordinal)).Replace(" tint #FFFFFF80", ""))
                .OrderBy(s => s, StringComparer.Ordinal));
            // Left before its last step, the tutorial is not saved as completed.
            Assert.False(game.Database().Player.CompletedTutorials.ContainsKey(TutorialType.DraggingAndStacking));
        }
    }
}
