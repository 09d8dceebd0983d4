/*
 * Checks startup, menu settings and locale by running the game in a child process through GameRun,
 * plus one in-process test of CombineChildren. The settings tests run twice on one GameRun so the
 * second process reads what the first saved. The CombineChildren test builds three one-triangle
 * children, steps the engine once, and inspects the merged mesh on the parent.
 */
using System.IO;
using System.Linq;
using Assets.Scripts.Common;
using GameModel;
using UnityEngine;
using Xunit;

namespace GameTests
{
    public class StartTests
    {

        [Fact]
        public void StartReachesTheMainMenu()
        {
            string output = new GameRun().Run("tap MainPlay");
            // No language is passed, so Run's default en_US.UTF-8 applies and gives the en locale.
            Assert.Contains("log: Locale: en", output);
            Assert.Contains("ui MainMenuPanel/MainPlay", output);
            // The level tables are filled: level select shows the first level open.
            Assert.Contains("Icon [sprite icon_unlocked]", GameRun.After(output, "tap MainPlay"));
        }

        [Fact]
        public void SoundOffIsSavedSurvivesARestartAndSilencesSounds()
        {
            var game = new GameRun();
            string building = "tap MainPlay;level 1;tap SelectPlay;tap ButtonBridge;" + GameRun.Drag(8, 5, 9, 5);
            string output = game.Run("tap MainSounds;" + building);
            Assert.Contains("SoundsOff", GameRun.After(output, "tap MainSounds"));
            // Sound was switched off before the drag, so building the beam played no Build sound.
            Assert.DoesNotContain("sound Build", output);
            Assert.False(game.Database().Player.SoundOn);

            output = game.Run("wait 1;tap MainSounds;" + building);
            // The second run shows SoundsOff before any tap, because it reads the save. Tapping
            // again turns sound back on, and the same beam then plays Build.
            Assert.Contains("SoundsOff", GameRun.After(output, "wait 1"));
            Assert.DoesNotContain("SoundsOff", GameRun.After(output, "tap MainSounds"));
            Assert.Contains("sound Build", output);
        }

        [Fact]
        public void RateSavesTheVoteAndOpensTheStore()
        {
            var game = new GameRun();
            string output = game.Run("tap MainRate");
            Assert.Contains("open market://details?id=", output);
            Assert.True(game.Database().Player.CastedVote);
            Assert.True(game.Database().Player.DisabledVote);
        }

        [Fact]
        public void UnreadableSavesGiveFreshObjects()
        {
            var game = new GameRun();
            Directory.CreateDirectory(game.DataDir);
            // Both save files get two unreadable bytes, and errorsLogged lets the expected error
            // line pass. The run must still start from fresh state, with sound on and level 1
            // open.
            File.WriteAllBytes(Path.Combine(game.DataDir, "game.data"), new byte[] { 0xFF, 0xFF });
            File.WriteAllBytes(Path.Combine(game.DataDir, "player.data"), new byte[] { 0xFF, 0xFF });
            string output = game.Run("tap MainPlay", errorsLogged: true);
            Assert.Contains("error: Can't deserialize", output);
            Assert.DoesNotContain("SoundsOff", output);
            Assert.Contains("Icon [sprite icon_unlocked]", GameRun.After(output, "tap MainPlay"));
        }

        [Fact]
        public void EscapeOnTheMainMenuQuits()
        {
            string output = new GameRun().Run("escape;tap MainPlay");
            // Escape ends the run, so the prompt for the second command never prints.
            Assert.DoesNotContain("> tap MainPlay", output);
        }

        [Fact]
        public void RussianLocaleGivesRussianBanners()
        {
            // The tutorial's own beam alone does not hold the vehicles.
            string output = new GameRun().Run("tap MainPlay;level 1;tap SelectPlay;tap ButtonBridge;"
                + GameRun.Drag(8, 5, 9, 5) + "tap BuildPlay;" + string.Concat(Enumerable.Repeat("wait 60;", 10)), "ru_RU.UTF-8");
            Assert.Contains("log: Locale: ru", output);
            // LANG ru_RU.UTF-8 selects the ru locale, and the failed banner comes out in Russian.
            Assert.Contains("\"Уровень не пройден\"", output);
        }
    }

    /// <summary>
    /// This class shares the Engine collection with the physics tests, so these in-process tests
    /// never run at the same time.
    /// </summary>
    [Collection("Engine")]
    public class CombineChildrenTests
    {
        private static MeshFilter Child(Transform parent, float x, Material material, bool enabled)
        {
            var go = new GameObject("child");
            go.transform.parent = parent;
            go.transform.localPosition = new Vector3(x, 0, 0);
            var filter = go.AddComponent<MeshFilter>();
            // Each child's mesh is one triangle of three vertices (origin, right and up), shifted
            // by the child's own x offset.
            filter.sharedMesh = new Mesh { vertices = new[] { Vector3.zero, Vector3.right, Vector3.up }, triangles = new[] { 0, 1, 2 } };
            var renderer = go.AddComponent<MeshRenderer>();
            renderer.sharedMaterials = new[] { material };
            renderer.enabled = enabled;
            return filter;
        }

        [Fact]
        public void EnabledChildrenOfOneMaterialMergeIntoOneSkinnedMesh()
        {
            var material = new Material(Shader.Find("Sprite"));
            var root = new GameObject("root");
            var a = Child(root.transform, 0, material, true);
            var b = Child(root.transform, 5, material, true);
            Child(root.transform, 9, material, false);
            root.AddComponent<CombineChildren>();
            EngineHost.Step();

            var skinned = root.GetComponent<SkinnedMeshRenderer>();
            Assert.NotNull(skinned);
            Assert.Same(material, skinned.sharedMaterial);
            Vector3[] vertices = skinned.sharedMesh.vertices;
            // Only the two enabled children are merged, giving 3 + 3 = 6 vertices. Vertex 4 is the
            // second child's right vertex (1, 0, 0) moved by its offset of 5, which gives (6, 0,
            // 0); the disabled child at x 9 adds nothing.
            Assert.Equal(6, vertices.Length);
            Assert.Equal(new Vector3(6, 0, 0), vertices[4]);
            Assert.Equal(new[] { 0, 1, 2, 3, 4, 5 }, skinned.sharedMesh.triangles);
            Assert.False(a.GetComponent<MeshRenderer>().enabled);
            Assert.False(b.GetComponent<MeshRenderer>().enabled);
            Object.DestroyImmediate(root);
        }
    }
}
