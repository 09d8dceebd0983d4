/*
 * Caches the formatted strings for integers by kind (level, score, time, plain and frame rate), so
 * the same value shown again reuses the string already built. Each pool grows by one entry for
 * every new value it sees. Reset empties every pool except the level one.
 */
using System.Collections.Generic;

namespace Assets.Scripts.Common
{
    public static class StringPool
    {
        private static readonly Dictionary<int, string> scoreNumberPool = new Dictionary<int, string>();

        private static readonly Dictionary<int, string> timeNumberPool = new Dictionary<int, string>();

        private static readonly Dictionary<int, string> simpleNumberPool = new Dictionary<int, string>();

        private static readonly Dictionary<int, string> fpsNumberPool = new Dictionary<int, string>();

        private static readonly Dictionary<int, string> levelNumberPool = new Dictionary<int, string>();

        public static string GetLevelNumber(int i)
        {
            string str;

            if (levelNumberPool.TryGetValue(i, out str))
            {
                return str;
            }

            // Format d2 pads with zeros to two digits, so 7 gives "07" and 123 stays "123".
            levelNumberPool.Add(i, str = string.Format("{0,2:d2}", i).Trim());

            return str;
        }

        public static string GetScoreNumber(int i)
        {
            string str;

            if (scoreNumberPool.TryGetValue(i, out str))
            {
                return str;
            }

            // The spaces in the custom format are literal, and they are still written out when
            // there are too few digits to fill the groups. The cached value is trimmed, so 1234567
            // gives "1 234 567" and 42 gives "42".
            scoreNumberPool.Add(i, str = string.Format("{0:### ### ##0}", i).Trim());

            return str;
        }

        /// <summary>
        /// Uses the same format as GetScoreNumber but does not trim and does not cache, so small
        /// values keep their leading spaces.
        /// </summary>
        public static string FormatScoreNumber(int i)
        {
            return string.Format("{0:### ### ##0}", i);
        }

        public static string GetTimeNumber(int seconds)
        {
            string str;

            if (timeNumberPool.TryGetValue(seconds, out str))
            {
                return str;
            }

            // The value is split into whole minutes and remaining seconds: 125 gives "02:05", and
            // 6000 gives "100:00".
            timeNumberPool.Add(seconds, str = string.Format("{0,2:d2}:{1,2:d2}", seconds/60, seconds%60));

            return str;
        }

        public static string GetSimpleNumber(int i)
        {
            string str;

            if (simpleNumberPool.TryGetValue(i, out str))
            {
                return str;
            }

            simpleNumberPool.Add(i, str = string.Format("{0}", i));

            return str;
        }

        public static string GetFpsNumber(int i)
        {
            string str;

            if (fpsNumberPool.TryGetValue(i, out str))
            {
                return str;
            }

            fpsNumberPool.Add(i, str = string.Format("FPS: {0}", i));

            return str;
        }

        /// <summary>
        /// levelNumberPool is not cleared here, so level labels stay cached.
        /// </summary>
        public static void Reset()
        {
            scoreNumberPool.Clear();
            timeNumberPool.Clear();
            simpleNumberPool.Clear();
            fpsNumberPool.Clear();
        }
    }
}
