/*
 * Indexes PNG files by name at startup. On each scene sweep it overwrites every loaded Texture2D
 * with a matching name using that PNG's pixels, and sets Point filtering for the names listed in
 * point.txt.
 */
using System.Collections.Generic;
using System.IO;
using UnityEngine;

namespace LethalFurry
{
    // --- текстуры ---

    // PNG из папки textures загружается в игровую текстуру с тем же именем;
    // имена из point.txt получают фильтр Point.
    internal static class Textures
    {
        private static readonly Dictionary<string, string> files = new Dictionary<string, string>();
        /// <summary>
        /// Instance IDs of textures already overwritten, so later sweeps do not read the file again
        /// for the same object.
        /// </summary>
        private static readonly HashSet<int> done = new HashSet<int>();
        private static readonly HashSet<string> point = new HashSet<string>();

        public static int Count => files.Count;

        public static void Load(string dir)
        {
            if (!Directory.Exists(dir)) return;
            foreach (string f in Directory.GetFiles(dir, "*.png"))
                files[Path.GetFileNameWithoutExtension(f)] = f;

            string list = Path.Combine(dir, "point.txt");
            if (!File.Exists(list)) return;
            foreach (string line in File.ReadAllLines(list))
            {
                // Blank lines and lines starting with # are skipped, and names are trimmed before
                // they are stored.
                if (line.Trim().Length == 0 || line.TrimStart().StartsWith("#")) continue;
                point.Add(line.Trim());
            }
        }

        public static void Apply()
        {
            if (files.Count == 0) return;
            foreach (var t in Resources.FindObjectsOfTypeAll<Texture2D>())
            {
                if (!files.TryGetValue(t.name, out string f) || done.Contains(t.GetInstanceID())) continue;
                // LoadImage replaces the texture's size and pixels in place, and the false
                // argument keeps it readable. A failed load is not recorded, so the next sweep
                // tries it again.
                if (ImageConversion.LoadImage(t, File.ReadAllBytes(f), false))
                {
                    done.Add(t.GetInstanceID());
                    if (point.Contains(t.name)) t.filterMode = FilterMode.Point;
                    Plugin.Log.LogInfo("текстура: " + t.name);
                }
                else Plugin.Log.LogWarning("текстура не загрузилась: " + t.name);
            }
        }
    }
}
