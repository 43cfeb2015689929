// Stand-in for the SteamWrapper library's SteamStats, written from this repo's calls only. The
// Steam service is not here: stats and unlocked achievements are kept in a small local plain-text
// file, SteamStats.txt in the working directory, one "stat <name> <value>" or
// "achievement <name>" per line.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;

namespace SteamWrapper
{
    /// <summary>
    /// Integer stats and achievements of the player. Changes stay in memory until
    /// <see cref="Store"/> writes them; <see cref="Request"/> reads the stored ones back.
    /// </summary>
    public static class SteamStats
    {
        private const string FileName = "SteamStats.txt";

        private static readonly Dictionary<string, int> m_stats = new Dictionary<string, int>();
        private static readonly HashSet<string> m_achievements = new HashSet<string>();

        static SteamStats()
        {
            Request();
        }

        /// <summary>
        /// Reloads stats and achievements from the file, dropping changes not stored.
        /// </summary>
        public static void Request()
        {
            m_stats.Clear();
            m_achievements.Clear();
            if (!File.Exists(FileName))
            {
                return;
            }
            foreach (string line in File.ReadAllLines(FileName))
            {
                string[] parts = line.Split(' ', StringSplitOptions.RemoveEmptyEntries);
                if (parts.Length == 3 && parts[0] == "stat")
                {
                    m_stats[parts[1]] = int.Parse(parts[2], CultureInfo.InvariantCulture);
                }
                else if (parts.Length == 2 && parts[0] == "achievement")
                {
                    m_achievements.Add(parts[1]);
                }
            }
        }

        /// <summary>
        /// Writes every stat and unlocked achievement to the file.
        /// </summary>
        public static void Store()
        {
            List<string> lines = new List<string>();
            foreach (KeyValuePair<string, int> stat in m_stats)
            {
                lines.Add("stat " + stat.Key + " " + stat.Value.ToString(CultureInfo.InvariantCulture));
            }
            foreach (string name in m_achievements)
            {
                lines.Add("achievement " + name);
            }
            File.WriteAllLines(FileName, lines);
        }

        /// <summary>
        /// The stat's value; 0 for a stat never set.
        /// </summary>
        public static int GetIntStat(string name)
        {
            int value;
            m_stats.TryGetValue(name, out value);
            return value;
        }

        public static void SetIntStat(string name, int value)
        {
            m_stats[name] = value;
        }

        public static bool IsAchievementUnlocked(string name)
        {
            return m_achievements.Contains(name);
        }

        public static void UnlockAchievement(string name)
        {
            m_achievements.Add(name);
        }
    }
}
