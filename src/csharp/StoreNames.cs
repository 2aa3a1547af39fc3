using System;
using System.Collections.Generic;
using System.IO;
using System.Text.RegularExpressions;
using HarmonyLib;

namespace LethalFurry
{
    // --- названия уровней в списке ---

    // В строке вида «Имя // …» к имени уровня дописывается перевод из store_names.json.
    internal static class StoreNames
    {
        private static readonly List<KeyValuePair<Regex, string>> rules =
            new List<KeyValuePair<Regex, string>>();

        public static int Count => rules.Count;

        public static void Load(string path)
        {
            if (!File.Exists(path)) return;
            var map = Newtonsoft.Json.JsonConvert.DeserializeObject<Dictionary<string, string>>(File.ReadAllText(path));
            foreach (var kv in map)
            {
                if (kv.Key.StartsWith("_")) continue;
                // Имя в начале строки, можно после звёздочки; экранировано,
                // чтобы точка в имени не значила любой символ.
                var re = new Regex(@"(?m)^(\*\s*)?" + Regex.Escape(kv.Key) + @"[ \t]+//[ \t]+");
                // Example: key "Alpha" with value "Альфа" turns "* Alpha // 300" into "* Alpha
                // (Альфа)  //  300". ${1} keeps the optional asterisk.
                rules.Add(new KeyValuePair<Regex, string>(re, "${1}" + kv.Key + " (" + kv.Value + ")  //  "));
            }
        }

        public static string Apply(string s)
        {
            // Text without "//" cannot match any rule, so the regexes are skipped.
            if (string.IsNullOrEmpty(s) || s.IndexOf("//", StringComparison.Ordinal) < 0) return s;
            foreach (var rule in rules) s = rule.Key.Replace(s, rule.Value);
            return s;
        }
    }

    [HarmonyPatch(typeof(Terminal), nameof(Terminal.TextPostProcess))]
    static class StoreScreen
    {
        /// <summary>
        /// Level names are replaced first, then weather words on the same screen text.
        /// </summary>
        static void Postfix(ref string __result) => __result = Words.Apply(StoreNames.Apply(__result));
    }
}
