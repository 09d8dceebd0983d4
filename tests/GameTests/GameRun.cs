using System;
using System.Diagnostics;
using System.IO;
using GameModel;
using GameSerializer;
using Xunit;

namespace GameTests
{
    /// <summary>
    /// Runs the start example as a process of its own (the game's statics live for one run) with a
    /// script of player commands, and gives back what it printed.
    /// </summary>
    public sealed class GameRun
    {
        public readonly string DataDir = Path.Combine(Path.GetTempPath(), "bridge-tests", Guid.NewGuid().ToString("N"));

        public string Run(string script, string lang = "en_US.UTF-8", bool errorsLogged = false)
        {
            Directory.CreateDirectory(DataDir);
            var info = new ProcessStartInfo("dotnet", Path.Combine(AppContext.BaseDirectory, "Example.dll"))
            {
                RedirectStandardInput = true,
                RedirectStandardOutput = true,
                RedirectStandardError = true,
                WorkingDirectory = DataDir,
            };
            info.Environment["GAME_DATA_DIR"] = DataDir;
            info.Environment["LANG"] = lang;
            using (var process = Process.Start(info))
            {
                var error = process.StandardError.ReadToEndAsync();
                process.StandardInput.Write(script.Replace(";", "\n"));
                process.StandardInput.Close();
                string output = process.StandardOutput.ReadToEnd();
                process.WaitForExit();
                Assert.True(process.ExitCode == 0, output + error.Result);
                // The engine stand-in prints an exception that a message or coroutine threw.
                if (!errorsLogged)
                {
                    Assert.DoesNotContain("error:", output);
                }
                return output;
            }
        }

        /// <summary>
        /// The level database the runs saved.
        /// </summary>
        public Database Database()
        {
            using (var stream = File.OpenRead(Path.Combine(DataDir, "player.data")))
            {
                return (Database)new GameModelSerializer().Deserialize(stream, null, typeof(Database));
            }
        }

        /// <summary>
        /// The bundled solution of a level, as the game ships it.
        /// </summary>
        public static LevelData Solution(int levelId)
        {
            using (var stream = File.OpenRead(Path.Combine(AppContext.BaseDirectory, "Resources", "Level-" + levelId + ".bytes")))
            {
                return (LevelData)new GameModelSerializer().Deserialize(stream, null, typeof(LevelData));
            }
        }

        /// <summary>
        /// What the screen showed after the last command whose line starts with the given text.
        /// </summary>
        public static string After(string output, string command)
        {
            int start = output.LastIndexOf("\n> " + command, StringComparison.Ordinal);
            Assert.True(start >= 0, "no command " + command);
            int end = output.IndexOf("\n> ", start + 1, StringComparison.Ordinal);
            return end < 0 ? output.Substring(start) : output.Substring(start, end - start);
        }

        /// <summary>
        /// Screen pixels of a level's grid point while the camera is where a level starts it.
        /// </summary>
        public static string Drag(int gx1, int gy1, int gx2, int gy2)
        {
            return string.Format("down 0 {0} {1};move 0 {2} {3};up 0 {2} {3};", X(gx1), Y(gy1), X(gx2), Y(gy2));
        }

        public static int X(int gx)
        {
            return 400 + (gx - 10) * 64;
        }

        public static int Y(int gy)
        {
            return 240 + (gy - 5) * 64;
        }
    }
}
