// Запуск вместо игры: делает часть BepInEx (создаёт плагин и зовёт Awake) и часть игры
// (сцена на английском, уход корабля, терминал на стандартном вводе).
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using BepInEx;
using TMPro;
using UnityEngine;
using UnityEngine.SceneManagement;

namespace Game
{
    public static class Program
    {
        public static void Main(string[] args)
        {
            Console.OutputEncoding = System.Text.Encoding.UTF8;
            Load(args.Length > 0 ? args[0] : ".");
            var scene = new ShipScene();
            // The ShipScene is built before the load event fires, so sceneLoaded handlers already
            // find its objects through Resources.FindObjectsOfTypeAll, as after a real scene load.
            SceneManager.LoadScene("SampleSceneRelay");
            scene.Show();
            scene.Leave();
            string line;
            while ((line = Console.ReadLine()) != null)
                Console.WriteLine($"> {line}\n{scene.Type(line)}");
        }

        // Как загрузчик BepInEx: LethalFurry.dll из папки плагина, класс с [BepInPlugin], Info.Location, Awake.
        public static void Load(string folder)
        {
            string dll = Path.GetFullPath(Path.Combine(folder, "LethalFurry.dll"));
            // First loads a single plugin, the first type marked [BepInPlugin], and throws if
            // there is none, whereas the BepInEx chainloader loads every plugin it finds.
            Type type = Assembly.LoadFrom(dll).GetTypes().First(t => t.IsDefined(typeof(BepInPlugin)));
            var plugin = (BaseUnityPlugin)Activator.CreateInstance(type);
            plugin.Info.Location = dll;
            // BepInEx adds the plugin as a component on a GameObject, and Unity then calls Awake.
            // Here the instance comes from Activator and the non-public Awake is called once by
            // reflection, so Awake must be an instance method that takes no arguments.
            type.GetMethod("Awake", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(plugin, null);
        }
    }

    // Одна сцена на английском, собранная как её читает Unity: поля ставятся напрямую, без сеттеров.
    public class ShipScene
    {
        public readonly TextMeshProUGUI label = new TextMeshProUGUI { name = "label", m_text = " SYSTEMS ONLINE " };
        public readonly TextMeshProUGUI tip = new TextMeshProUGUI { name = "tip" };
        public readonly UnityEngine.UI.Text button = new UnityEngine.UI.Text { name = "button", m_Text = "Quit" };
        public readonly TMP_FontAsset font = new TMP_FontAsset { name = "3270-Regular SDF" };
        public readonly Texture2D poster = new Texture2D(512, 512) { name = "posters" };
        public readonly AudioClip voice = AudioClip.Create("ShipLeaving", 3 * 44100, 1, 44100, false);
        public readonly AudioSource speaker = new AudioSource { name = "speaker" };
        public readonly Terminal terminal = new Terminal { screenText = new TMP_InputField { characterValidation = TMP_InputField.CharacterValidation.Alphanumeric } };
        public readonly SelectableLevel level = new SelectableLevel
        {
            PlanetName = "41 Experimentation", currentWeather = LevelWeatherType.Rainy,
            LevelDescription = "POPULATION: Abandoned\nCONDITIONS: Arid. Thick haze.",
        };
        public readonly InteractTrigger door = new InteractTrigger { hoverTip = "Open door : [E]", disabledHoverTip = "Locked" };
        public readonly Item flashlight = new Item { toolTips = new[] { "Switch on : [RMB]" } };
        public readonly ScanNodeProperties scan = new ScanNodeProperties { headerText = "Ship", subText = "Home base" };
        public readonly StunGrenadeItem grenade = new StunGrenadeItem { throwString = "Throw grenade : [RMB]" };
        public readonly TimeOfDay time = new TimeOfDay
        {
            shipLeavingSoonDialogue = new[] { Pilot("WARNING!!! The autopilot ship will leave at midnight. Please return quickly.") },
            shipLeavingEarlyDialogue = new[] { Pilot("The crew has voted to leave early. The autopilot ship will leave soon.") },
        };
        public readonly HUDManager hud = new HUDManager
        {
            dialogueBoxSpeakerText = new TextMeshProUGUI { name = "subtitle speaker" },
            dialogueBoxText = new TextMeshProUGUI { name = "subtitle" },
        };
        public readonly StartOfRound round = new StartOfRound { screenLevelDescription = new TextMeshProUGUI { name = "orbit screen" } };

        public ShipScene()
        {
            speaker.m_clip = voice;
            round.currentLevel = level;
            terminal.noActionNode = Node("nothing", "There was no action supplied with the word.\n");
            terminal.nodes = new[]
            {
                Node("help", ">MOONS\nTo see the list of moons the autopilot can route to.\n\n>STORE\nTo see the company store's selection of useful items.\n\nHappy [currentDay].\n"),
                Node("moons", "Welcome to the exomoons catalogue.\n\n* Experimentation   //   (Rainy)\n* Assurance   //   \n"),
                Node("store", "Welcome to the Company store.\n\n* Flashlight   //   Price: $15\n"),
            };
        }

        private static DialogueSegment Pilot(string body) => new DialogueSegment { speakerText = "PILOT COMPUTER", bodyText = body };

        private static TerminalNode Node(string name, string text) => new TerminalNode { name = name, displayText = text };

        // Что показывает загруженная сцена.
        public void Show()
        {
            foreach (var t in new[] { label, tip })
                Console.WriteLine($"{t.name}: «{t.text}»");
            Console.WriteLine($"{button.name}: «{button.text}»");
            Console.WriteLine($"уровень: «{level.LevelDescription}»");
            Console.WriteLine($"подсказки: «{door.hoverTip}», «{door.disabledHoverTip}», «{flashlight.toolTips[0]}», «{grenade.throwString}»");
            Console.WriteLine($"сканер: «{scan.headerText}» / «{scan.subText}»");
            Console.WriteLine($"фильтр ввода терминала: {terminal.screenText.characterValidation}");
            foreach (var f in Resources.FindObjectsOfTypeAll<TMP_FontAsset>())
                Console.WriteLine($"шрифт {f.name}: запасные [{string.Join(", ", f.fallbackFontAssetTable.Select(x => x.name))}]");
            foreach (var t in Resources.FindObjectsOfTypeAll<Texture2D>())
                Console.WriteLine($"текстура {t.name}: {t.width}x{t.height}, {t.filterMode}");
        }

        // Корабль уходит: пилот говорит, звучит голос, экран показывает орбиту.
        public void Leave()
        {
            foreach (var d in new[] { time.shipLeavingSoonDialogue, time.shipLeavingEarlyDialogue })
            {
                hud.ReadDialogue(d);
                Console.WriteLine($"субтитры: {hud.dialogueBoxSpeakerText.text}: {hud.dialogueBoxText.text}");
            }
            speaker.PlayOneShot(voice, 1f);
            speaker.PlayDelayed(0.5f);
            speaker.clip = voice;
            speaker.Play();
            AudioSource.PlayClipAtPoint(voice, new Vector3(0, 0, 0), 1f);
            round.SetMapScreenInfoToCurrentLevel();
            Console.WriteLine($"{round.screenLevelDescription.name}: «{round.screenLevelDescription.text}»");
            tip.SetText("Returning to orbit.");
            Console.WriteLine($"{tip.name}: «{tip.text}»");
        }

        // Строка набирается в терминал и отправляется; возвращается экран.
        public string Type(string line)
        {
            terminal.screenText.Append(line);
            terminal.OnSubmit();
            return terminal.screenText.text;
        }
    }
}
