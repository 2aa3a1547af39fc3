/*
 * Loads translation tables, command words, store names, voice clips and textures from the plugin's
 * folder at startup, installs the Harmony patches, and re-applies translations after every scene
 * load. Texts.Translate is the lookup shared by the sweeps and by the text setter patches. It
 * tries a whole-string match first, then the same match with the edge whitespace put back, then
 * Words.Apply for weather and weekday words inside longer strings. CodeStrings rewrites string
 * literals inside listed game methods through one shared transpiler. TerminalInput turns typed
 * Russian commands into the English words the terminal parses.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using BepInEx;
using BepInEx.Logging;
using HarmonyLib;
using UnityEngine;
using UnityEngine.SceneManagement;
using TMPro;
using Object = UnityEngine.Object;

namespace LethalFurry
{
    [BepInPlugin(Guid, "LethalFurry", "1.0.3")]
    public class Plugin : BaseUnityPlugin
    {
        public const string Guid = "soltefen.lethalfurry";
        internal static ManualLogSource Log;
        internal static string Dir;

        private void Awake()
        {
            Log = Logger;
            // Info.Location is the path of the plugin assembly, so every data file and folder
            // below is looked up next to the DLL.
            Dir = Path.GetDirectoryName(Info.Location);
            // The tables are loaded before any patch is installed, because the prefixes and
            // postfixes call Translate and Swap as soon as they are active. Each loader returns
            // quietly when its file or folder is missing.
            Texts.Load(Path.Combine(Dir, "texts.json"));
            CodeStrings.Load(Path.Combine(Dir, "code.json"));
            Commands.Load(Path.Combine(Dir, "commands.json"));
            StoreNames.Load(Path.Combine(Dir, "store_names.json"));
            Voice.Load(Path.Combine(Dir, "audio"));
            Textures.Load(Path.Combine(Dir, "textures"));

            var harmony = new Harmony(Guid);
            // каждый класс с [HarmonyPatch] ставится отдельно: ошибка в одном
            // не мешает остальным и пишется в лог с именем класса
            foreach (Type t in AccessTools.GetTypesFromAssembly(Assembly.GetExecutingAssembly()))
            {
                // Only types carrying HarmonyPatch are processed here. CodeStrings has no such
                // attribute and is patched further down, after code.json has filled its map.
                if (t.GetCustomAttributes(typeof(HarmonyPatch), false).Length == 0) continue;
                try { harmony.CreateClassProcessor(t).Patch(); }
                catch (Exception e) { Log.LogError("перехват " + t.Name + ": " + (e.InnerException?.Message ?? e.Message)); }
            }

            // Sweep runs after every scene load, so objects that exist only once a scene is loaded
            // are covered too. The scene name is passed in but not used by the steps.
            SceneManager.sceneLoaded += (scene, mode) => Sweep(scene.name);
            CodeStrings.Patch(harmony);
            Log.LogInfo($"готово: строк {Texts.Count}, в коде {CodeStrings.Patched} методов, команд {Commands.Count}, голосов {Voice.Count}, текстур {Textures.Count}");
        }

        // Каждый шаг прогоняется отдельно: упал один — остальные всё равно выполнятся.
        private static void Sweep(string scene)
        {
            // Resources.FindObjectsOfTypeAll, used by these steps, also returns inactive objects
            // and loaded assets, so each sweep revisits objects it has seen before. Textures
            // remembers which instances it has already loaded, and the text steps only write
            // values that changed.
            Safe("текстуры", Textures.Apply);
            Safe("шрифты", Fonts.Apply);
            Safe("терминал", Texts.ApplyTerminal);
            Safe("данные", Texts.ApplyData);
            Safe("ввод терминала", Commands.AllowCyrillic);
            Safe("текст сцены", Texts.ApplyScene);
        }

        private static void Safe(string what, Action a)
        {
            try { a(); } catch (Exception e) { Log.LogError(what + ": " + e); }
        }
    }

    // --- таблица переводов ---

    internal static class Texts
    {
        /// <summary>
        /// Whole-string translations, keyed by the exact case-sensitive source text. When
        /// texts.json is missing the table stays empty, and Translate then returns every input
        /// untouched, with no word-level replacement either.
        /// </summary>
        private static Dictionary<string, string> exact = new Dictionary<string, string>();

        public static int Count => exact.Count;

        private class TextsFile
        {
            public Dictionary<string, string> exact;
        }

        public static void Load(string path)
        {
            if (!File.Exists(path)) return;
            var f = Newtonsoft.Json.JsonConvert.DeserializeObject<TextsFile>(File.ReadAllText(path));
            if (f?.exact != null) exact = f.exact;
        }

        /// <summary>
        /// When an early return applies, the same string object comes back. Callers test for it
        /// with ReferenceEquals to skip needless writes.
        /// </summary>
        public static string Translate(string s)
        {
            if (string.IsNullOrEmpty(s) || exact.Count == 0) return s;
            if (exact.TryGetValue(s, out string v)) return v;

            // То же без краевых пробелов; пробелы возвращаются на место.
            string core = s.Trim();
            // The length test skips a second lookup when the string had no edge whitespace.
            // Example: "  Hello \n" trims to "Hello", which IndexOf finds at 2, so the result is
            // two spaces, the translation, then " \n". The first occurrence is the core's real
            // position, because only whitespace comes before it.
            if (core.Length != s.Length && exact.TryGetValue(core, out v))
                return s.Substring(0, s.IndexOf(core, StringComparison.Ordinal)) + v +
                    s.Substring(s.IndexOf(core, StringComparison.Ordinal) + core.Length);
            return Words.Apply(s);
        }

        public static void ApplyTerminal()
        {
            foreach (var node in Resources.FindObjectsOfTypeAll<TerminalNode>())
            {
                string t = Translate(node.displayText);
                if (!ReferenceEquals(t, node.displayText))
                    node.displayText = t;
            }
        }

        // Тексты игры лежат не только в TerminalNode, но и в полях других классов.
        private static readonly (Type, string[])[] DataFields =
        {
            (typeof(SelectableLevel),   new[] { "LevelDescription" }),
            (typeof(InteractTrigger),   new[] { "hoverTip", "disabledHoverTip", "holdTip" }),
            (typeof(Item),              new[] { "toolTips" }),
            (typeof(ScanNodeProperties),new[] { "headerText", "subText" }),
            (typeof(StunGrenadeItem),   new[] { "throwString" }),
        };

        /// <summary>
        /// Field names are resolved per type on each call, and a name AccessTools cannot find is
        /// dropped, so only that entry is lost. Every loaded instance of each type, inactive ones
        /// included, then has its listed fields translated.
        /// </summary>
        public static void ApplyData()
        {
            foreach (var (cls, names) in DataFields)
            {
                var fs = new List<FieldInfo>();
                foreach (string n in names)
                {
                    var f = AccessTools.Field(cls, n);
                    if (f != null) fs.Add(f);
                }
                foreach (var o in Resources.FindObjectsOfTypeAll(cls))
                    foreach (var f in fs) TranslateField(o, f);
            }

            // фразы пилота перед уходом корабля
            foreach (var t in Resources.FindObjectsOfTypeAll<TimeOfDay>())
            {
                // Both dialogue fields are read by name through reflection. A missing field or a
                // null array turns into null through ?. and the as cast, and is skipped.
                foreach (string f in new[] { "shipLeavingSoonDialogue", "shipLeavingEarlyDialogue" })
                {
                    var arr = AccessTools.Field(typeof(TimeOfDay), f)?.GetValue(t) as DialogueSegment[];
                    if (arr == null) continue;
                    foreach (var d in arr)
                    {
                        d.bodyText = Translate(d.bodyText);
                        d.speakerText = Translate(d.speakerText);
                    }
                }
            }
        }

        /// <summary>
        /// Plain strings are written back only when the translation is a different object. String
        /// arrays, such as tool tips, are changed element by element in place, so the array held by
        /// the object is itself modified. Fields of any other type are ignored.
        /// </summary>
        private static void TranslateField(object o, FieldInfo fi)
        {
            if (fi.FieldType == typeof(string))
            {
                string v = (string)fi.GetValue(o), t = Translate(v);
                if (!ReferenceEquals(t, v)) fi.SetValue(o, t);
            }
            else if (fi.FieldType == typeof(string[]))
            {
                var a = fi.GetValue(o) as string[];
                if (a == null) return;
                for (int i = 0; i < a.Length; i++) a[i] = Translate(a[i]);
            }
        }

        // Надписи, уже стоящие в сцене; новые перехватываются на SetText и свойстве text.
        public static void ApplyScene()
        {
            // Assigning text here goes through the setter prefix in TextPatches, which runs
            // Translate once more on the already translated value.
            foreach (var t in Resources.FindObjectsOfTypeAll<TMP_Text>())
            {
                string v = Translate(t.text);
                if (!ReferenceEquals(v, t.text)) t.text = v;
            }
            foreach (var t in Resources.FindObjectsOfTypeAll<UnityEngine.UI.Text>())
            {
                string v = Translate(t.text);
                if (!ReferenceEquals(v, t.text)) t.text = v;
            }
        }
    }

    // --- слова внутри длинных строк ---

    // Погоду и день недели игра подставляет в строки сама, и точная замена их не берёт:
    // они переводятся по отдельным словам — в скобках, после «Погода: » и после «Сегодня ».
    internal static class Words
    {
        private static readonly Dictionary<string, string> Weather = new Dictionary<string, string>
        {
            ["Rainy"] = "Дождь", ["Stormy"] = "Гроза", ["Foggy"] = "Туман", ["Flooded"] = "Потоп",
            ["Eclipsed"] = "Затмение", ["DustClouds"] = "Пыльная буря", ["None"] = "Ясно",
        };

        private static readonly Dictionary<string, string> Days = new Dictionary<string, string>
        {
            ["Monday"] = "понедельник", ["Tuesday"] = "вторник", ["Wednesday"] = "среда",
            ["Thursday"] = "четверг", ["Friday"] = "пятница", ["Saturday"] = "суббота",
            ["Sunday"] = "воскресенье",
        };

        /// <summary>
        /// Matches a weather name in parentheses anywhere in the string: "Level (Rainy)" becomes
        /// "Level (Дождь)". None is not among the alternatives, so it is used only by OnScreen.
        /// </summary>
        private static readonly System.Text.RegularExpressions.Regex InList =
            new System.Text.RegularExpressions.Regex(@"\((Rainy|Stormy|Foggy|Flooded|Eclipsed|DustClouds)\)");

        /// <summary>
        /// The label in the pattern is already Russian, so this matches only lines whose label has
        /// been translated earlier. The \b keeps the match off a longer word, and group 1 is
        /// written back so that only the weather word changes.
        /// </summary>
        private static readonly System.Text.RegularExpressions.Regex OnScreen =
            new System.Text.RegularExpressions.Regex(@"(Погода: )(Rainy|Stormy|Foggy|Flooded|Eclipsed|DustClouds|None)\b");

        private static readonly System.Text.RegularExpressions.Regex Today =
            new System.Text.RegularExpressions.Regex(@"(Сегодня )(Monday|Tuesday|Wednesday|Thursday|Friday|Saturday|Sunday)\b");

        /// <summary>
        /// The IndexOf checks skip regex work on strings that cannot match. The dictionary lookups
        /// inside the lambdas cannot miss, because each pattern's alternatives are exactly keys of
        /// Weather or Days.
        /// </summary>
        public static string Apply(string s)
        {
            if (string.IsNullOrEmpty(s)) return s;
            if (s.IndexOf('(') >= 0)
                s = InList.Replace(s, m => "(" + Weather[m.Groups[1].Value] + ")");
            if (s.IndexOf("Погода: ", StringComparison.Ordinal) >= 0)
                s = OnScreen.Replace(s, m => m.Groups[1].Value + Weather[m.Groups[2].Value]);
            if (s.IndexOf("Сегодня ", StringComparison.Ordinal) >= 0)
                s = Today.Replace(s, m => m.Groups[1].Value + Days[m.Groups[2].Value]);
            return s;
        }
    }

    // --- ввод в терминал на русском ---

    // Terminal.ParseWord сравнивает ввод с латинскими словами, поэтому
    // очищенная от знаков команда переводится до разбора.
    [HarmonyPatch(typeof(Terminal), nameof(Terminal.RemovePunctuation))]
    static class TerminalInput
    {
        /// <summary>
        /// Runs on the output of RemovePunctuation, so the translated phrase is what the terminal
        /// goes on to parse. The != here compares string contents, so the log line appears only
        /// when the text actually changed.
        /// </summary>
        static void Postfix(ref string __result)
        {
            string r = Commands.Translate(__result);
            if (r != __result) Plugin.Log.LogInfo($"терминал: «{__result}» -> «{r}»");
            __result = r;
        }
    }

    internal static class CodeStrings
    {
        // ключ: "НеймспейсТипа.Тип::Метод" → { слово: замена }
        private static Dictionary<string, Dictionary<string, string>> map =
            new Dictionary<string, Dictionary<string, string>>();

        // Транспайлер один на всех, поэтому таблица замен хранится для каждого метода.
        private static readonly Dictionary<MethodBase, Dictionary<string, string>> byMethod =
            new Dictionary<MethodBase, Dictionary<string, string>>();

        public static int Patched;

        public static void Load(string path)
        {
            if (File.Exists(path))
                map = Newtonsoft.Json.JsonConvert.DeserializeObject<Dictionary<string, Dictionary<string, string>>>(File.ReadAllText(path));
        }

        /// <summary>
        /// Each key is split at its last "::" into type and method. A "/" becomes "+" so nested
        /// types follow reflection naming: "Ns.Outer/Inner::Run" resolves Ns.Outer+Inner and method
        /// Run. Every non-abstract overload with that name gets the same table.
        /// </summary>
        public static void Patch(Harmony harmony)
        {
            var tr = new HarmonyMethod(AccessTools.Method(typeof(CodeStrings), nameof(Transpiler)));
            foreach (var kv in map)
            {
                int i = kv.Key.LastIndexOf("::", StringComparison.Ordinal);
                Type cls = AccessTools.TypeByName(kv.Key.Substring(0, i).Replace('/', '+'));
                string name = kv.Key.Substring(i + 2);
                if (cls == null) { Plugin.Log.LogWarning("нет типа: " + kv.Key); continue; }

                var targets = new List<MethodBase>();
                foreach (var m in AccessTools.GetDeclaredMethods(cls))
                    if (m.Name == name && !m.IsAbstract) targets.Add(m);
                if (name == ".ctor" || name == ".cctor")
                    foreach (var c in AccessTools.GetDeclaredConstructors(cls))
                        targets.Add(c);
                foreach (var t in targets)
                {
                    // The table is registered before Patch, because Harmony runs the transpiler
                    // during that call and the transpiler finds its table through the original
                    // method. Patched grows only when Patch succeeds.
                    byMethod[t] = kv.Value;
                    try { harmony.Patch(t, transpiler: tr); Patched++; }
                    catch (Exception e) { Plugin.Log.LogError("код " + kv.Key + ": " + e.Message); }
                }
            }
        }

        // Строковые константы метода заменяются по его таблице.
        private static IEnumerable<CodeInstruction> Transpiler(IEnumerable<CodeInstruction> code, MethodBase original)
        {
            // Harmony passes the method being rewritten as original. A method without a table has
            // its instructions passed through unchanged.
            byMethod.TryGetValue(original, out var strings);
            foreach (var inst in code)
            {
                // Only literals equal to a key are replaced: with {"Hello": "Привет"}, ldstr
                // "Hello" loads "Привет" instead.
                if (strings != null && inst.opcode == System.Reflection.Emit.OpCodes.Ldstr
                    && inst.operand is string s && strings.TryGetValue(s, out string repl))
                    inst.operand = repl;
                yield return inst;
            }
        }
    }
}
