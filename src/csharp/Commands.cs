using System;
using System.Collections.Generic;
using System.IO;
using HarmonyLib;
using TMPro;
using UnityEngine;

namespace LethalFurry
{
    // --- команды терминала на русском ---

    // Игра разбирает команду по латинским словам, и русское слово не находит ничего.
    // Перед разбором команду переводят: сначала сравниваются самые длинные фразы,
    // а разбор идёт по-английски, как обычно.
    internal static class Commands
    {
        /// <summary>
        /// Each entry pairs a phrase, split into lowercase words, with the English command it
        /// becomes.
        /// </summary>
        private static List<KeyValuePair<string[], string>> phrases =
            new List<KeyValuePair<string[], string>>();

        public static int Count => phrases.Count;

        public static void Load(string path)
        {
            if (!File.Exists(path)) return;
            var map = Newtonsoft.Json.JsonConvert.DeserializeObject<Dictionary<string, string>>(File.ReadAllText(path));
            foreach (var kv in map)
            {
                // Keys starting with an underscore are skipped and never match.
                if (kv.Key.StartsWith("_")) continue;
                var words = kv.Key.ToLowerInvariant().Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
                phrases.Add(new KeyValuePair<string[], string>(words, kv.Value));
            }
            // Phrases with more words come first, so a two-word phrase wins over a one-word phrase
            // that starts with the same word. List.Sort is unstable, so phrases with the same word
            // count keep no particular order.
            phrases.Sort((a, b) => b.Key.Length.CompareTo(a.Key.Length));
        }

        public static string Translate(string input)
        {
            // Nothing loaded or empty input returns the same string, and TerminalInput then logs
            // nothing.
            if (phrases.Count == 0 || string.IsNullOrEmpty(input)) return input;
            string[] words = input.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
            var outw = new List<string>();
            for (int i = 0; i < words.Length;)
            {
                bool matched = false;
                foreach (var kv in phrases)
                {
                    var w = kv.Key;
                    // A phrase longer than the words left cannot match at this position.
                    if (i + w.Length > words.Length) continue;
                    bool ok = true;
                    for (int k = 0; k < w.Length && ok; k++)
                        ok = string.Equals(words[i + k], w[k], StringComparison.OrdinalIgnoreCase);
                    if (!ok) continue;
                    outw.Add(kv.Value);
                    i += w.Length;
                    matched = true;
                    break;
                }
                // Слово не совпало целиком: пробуется его начало, если оно однозначно.
                if (!matched)
                {
                    // A word that matches nothing, even by prefix, is kept as typed.
                    outw.Add(ByPrefix(words[i]) ?? words[i]);
                    i++;
                }
            }
            return string.Join(" ", outw);
        }

        // Начало слова от двух букв, подходящее только к одной однословной команде.
        private static string ByPrefix(string w)
        {
            // A single letter is never tried as a prefix.
            if (w.Length < 2) return null;
            string only = null;
            foreach (var kv in phrases)
            {
                if (kv.Key.Length != 1) continue;
                if (!kv.Key[0].StartsWith(w, StringComparison.OrdinalIgnoreCase)) continue;
                // Two keys that lead to the same command do not count as ambiguous.
                if (only != null && only != kv.Value) return null;   // неоднозначно
                only = kv.Value;
            }
            return only;
        }

        // --- кириллица из Input Field ---

        // У поля ввода терминала стоит фильтр символов, и кириллицу он не пропускает —
        // фильтр снимается.
        public static void AllowCyrillic()
        {
            foreach (var t in Resources.FindObjectsOfTypeAll<Terminal>())
            {
                TMP_InputField f = t.screenText;
                // Terminals that already have no filter are skipped, so the log line appears only
                // when a filter is removed.
                if (f == null || f.characterValidation == TMP_InputField.CharacterValidation.None) continue;
                Plugin.Log.LogInfo($"терминал: снят фильтр ввода {f.characterValidation}");
                f.characterValidation = TMP_InputField.CharacterValidation.None;
            }
        }
    }
}
