// Stands in for Unity's Application, Debug, Resources, TextAsset and LayerMask (the project's layer settings).
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;

namespace UnityEngine
{
    public static class Debug
    {
        public static void Log(object message) { Console.WriteLine("log: " + message); }
        public static void LogWarning(object message) { Console.WriteLine("warning: " + message); }
        public static void LogError(object message) { Console.WriteLine("error: " + message); }
    }

    public static class Application
    {
        private static string dataPath;

        public static int targetFrameRate { get; set; }
        public static bool runInBackground { get; set; }

        // GAME_DATA_DIR if set, else <current dir>/persistent; created when missing.
        public static string persistentDataPath
        {
            get
            {
                if (dataPath == null)
                {
                    string dir = Environment.GetEnvironmentVariable("GAME_DATA_DIR");
                    dataPath = string.IsNullOrEmpty(dir) ? Path.Combine(Directory.GetCurrentDirectory(), "persistent") : dir;
                    Directory.CreateDirectory(dataPath);
                }
                return dataPath;
            }
        }

        /// <summary>
        /// Only sets a flag here; in a built Unity player, Quit ends the application.
        /// </summary>
        public static void Quit() { EngineHost.QuitRequested = true; }
        public static void OpenURL(string url) { Console.WriteLine("open " + url); }
    }

    public class TextAsset : Object
    {
        private readonly byte[] data;
        internal TextAsset(byte[] bytes) { data = bytes; }
        public byte[] bytes { get { return (byte[])data.Clone(); } }
        public string text { get { return Encoding.UTF8.GetString(data); } }
    }

    public static class Resources
    {
        // <app folder>/Resources/<name>.<any extension>
        public static T Load<T>(string path) where T : Object
        {
            // Any type but TextAsset throws here; Unity loads other asset types too.
            if (typeof(T) != typeof(TextAsset)) throw new NotSupportedException("Resources.Load<" + typeof(T).Name + ">");
            string full = Path.Combine(AppContext.BaseDirectory, "Resources", path);
            string dir = Path.GetDirectoryName(full);
            if (!Directory.Exists(dir)) return null;
            string file = Directory.GetFiles(dir, Path.GetFileName(full) + ".*").OrderBy(f => f, StringComparer.Ordinal).FirstOrDefault();
            if (file == null) return null;
            return (T)(Object)new TextAsset(File.ReadAllBytes(file)) { name = Path.GetFileName(path) };
        }
    }

    public struct LayerMask
    {
        private static Dictionary<string, int> layers;

        // <app folder>/ProjectSettings/Layers.txt: one "index name" per line.
        private static Dictionary<string, int> Layers
        {
            get
            {
                if (layers == null)
                {
                    var map = new Dictionary<string, int>();
                    foreach (string line in File.ReadAllLines(Path.Combine(AppContext.BaseDirectory, "ProjectSettings", "Layers.txt")))
                    {
                        string trimmed = line.Trim();
                        int space = trimmed.IndexOf(' ');
                        if (space > 0) map[trimmed.Substring(space + 1).Trim()] = int.Parse(trimmed.Substring(0, space));
                    }
                    layers = map;
                }
                return layers;
            }
        }

        public static int NameToLayer(string layerName)
        {
            int layer;
            return Layers.TryGetValue(layerName, out layer) ? layer : -1;
        }

        public static int GetMask(params string[] layerNames)
        {
            int mask = 0;
            foreach (string layerName in layerNames)
            {
                int layer = NameToLayer(layerName);
                if (layer >= 0) mask |= 1 << layer;
            }
            return mask;
        }
    }
}
