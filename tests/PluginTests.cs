// Тесты плагина: одна загрузка через stubs/Game, как в игре, на все тесты (патчи и таблицы общие на процесс).
using System;
using System.IO;
using System.Text.RegularExpressions;
using Game;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

/// <summary>
/// This is an xUnit collection fixture, built once for every test in the "plugin" collection. All
/// tests share one loaded plugin, one scene and one log, so the counts that tests take from the log
/// include lines that other tests caused.
/// </summary>
public class Host
{
    public readonly StringWriter Log = new StringWriter();
    public readonly ShipScene Scene;

    public Host()
    {
        // The temporary folder stands in for the plugin folder. Program.Load takes LethalFurry.dll
        // from it and sets Info.Location to that copy, and the data, audio and texture files below
        // are written beside it.
        string dir = Directory.CreateTempSubdirectory("lethalfurry").FullName;
        Directory.CreateDirectory(Path.Combine(dir, "audio"));
        Directory.CreateDirectory(Path.Combine(dir, "textures"));
        File.Copy(Path.Combine(AppContext.BaseDirectory, "LethalFurry.dll"), Path.Combine(dir, "LethalFurry.dll"));
        // Single quotes are turned into double quotes so that the JSON fits inside verbatim C#
        // strings without escaping, which means no written text can contain an apostrophe.
        void Write(string name, string text) => File.WriteAllText(Path.Combine(dir, name), text.Replace('\'', '"'));
        Write("texts.json", @"{'exact': {'SYSTEMS ONLINE': 'СИСТЕМЫ', 'Quit': 'Выход', 'Leaving.': 'Улетаем.', 'PILOT COMPUTER': 'ПИЛОТ',
            'There was no action supplied with the word.\n': 'Нет действия.\n', 'POPULATION: Abandoned\nCONDITIONS: Arid. Thick haze.': 'Покинута',
            'Open door : [E]': 'Открыть', 'Locked': 'Заперто', 'Switch on : [RMB]': 'Включить', 'Ship': 'Корабль', 'Home base': 'База',
            'Throw grenade : [RMB]': 'Бросить', 'WARNING!!! The autopilot ship will leave at midnight. Please return quickly.': 'Улетаем в полночь.'}}");
        Write("commands.json", "{'_x': 'help', 'ЛУНЫ': 'moons', 'магазин': 'store', 'склад': 'storage', 'сканировать': 'scan', 'вид': 'view', 'вид монитор': 'view monitor'}");
        Write("store_names.json", "{'Experimentation': 'Эксперимент', 'Assurance': 'Гарантия', 'Vow.2': 'Обет', '8 Titan': 'Титан'}");
        // NoSuchType::Foo names a type that does not exist, and a later test expects exactly one
        // "нет типа" log line for it.
        Write("code.json", "{'NoSuchType::Foo': {'a': 'b'}, 'Terminal::TextPostProcess': {'Weather: ': 'Погода: '}, 'StartOfRound::SetMapScreenInfoToCurrentLevel': {'Orbiting: ': 'На орбите: '}}");
        // This writes a RIFF/WAVE file at 8000 Hz: a 16-byte fmt chunk, then a data chunk of
        // frames*channels*bits/8 zero bytes. With odd set, a junk chunk that declares 3 bytes and
        // is followed by 4 bytes is inserted first, because RIFF pads an odd-sized chunk to an
        // even length, so a reader must skip 4 bytes.
        void Wav(string name, short format, short channels, short bits, int frames, bool odd = false)
        {
            var w = new BinaryWriter(File.Create(Path.Combine(dir, "audio", name)));
            int size = frames * channels * bits / 8;
            w.Write("RIFF"u8); w.Write(36 + size); w.Write("WAVEfmt "u8); w.Write(16); w.Write(format); w.Write(channels);
            w.Write(8000); w.Write(8000 * channels * bits / 8); w.Write((short)(channels * bits / 8)); w.Write(bits);
            if (odd) { w.Write("junk"u8); w.Write(3); w.Write(new byte[4]); }
            w.Write("data"u8); w.Write(size); w.Write(new byte[size]); w.Close();
        }
        // ShipLeaving has 4000 frames at 8000 Hz, which is 0.50 s, and that is the length the
        // voice test expects every play path to report in place of the scene clip's 3 s.
        Wav("ShipLeaving.wav", 1, 1, 16, 4000);
        Wav("stereo.wav", 1, 2, 16, 100);
        Wav("odd.wav", 1, 1, 16, 10, odd: true);
        // Format 3 (float), 8-bit samples and the text file full of x are all expected to be
        // refused with error lines, which leaves 3 voices out of the 6 audio files.
        Wav("float.wav", 3, 1, 32, 10);
        Wav("eight.wav", 1, 1, 8, 10);
        Write("audio/text.wav", new string('x', 64));
        byte[] png = Convert.FromBase64String("iVBORw0KGgoAAAANSUhEUgAAAAMAAAACCAIAAAASFvFNAAAAC0lEQVR42mNgwAQAABQAAe5aaQkAAAAASUVORK5CYII=");
        File.WriteAllBytes(Path.Combine(dir, "textures", "posters.png"), png);
        File.WriteAllBytes(Path.Combine(dir, "textures", "#plain.png"), png);
        Write("textures/bad.png", "not a png");
        // The tests expect "posters" to get Point filtering despite the spaces around it, and
        // #plain to keep Bilinear, so that line and the empty line set no texture.
        Write("textures/point.txt", "#plain\n\n  posters  \n");

        // The output is redirected before Load because ManualLogSource writes with
        // Console.WriteLine, so every plugin line from Awake onward lands in Log for Count.
        Console.SetOut(Log);
        Program.Load(dir);
        Scene = new ShipScene();
        // An extra texture named #plain is created after the scene, so that an object with that
        // name exists when sceneLoaded fires.
        new Texture2D(1, 1) { name = "#plain" };
        SceneManager.LoadScene("test");
    }

    /// <summary>
    /// Regex.Escape makes brackets, dots and parentheses in the log text match literally. The
    /// search counts non-overlapping matches over the whole log since the fixture started.
    /// </summary>
    public int Count(string s) => Regex.Matches(Log.ToString(), Regex.Escape(s)).Count;
}

[CollectionDefinition("plugin")]
public class PluginCollection : ICollectionFixture<Host> { }

[Collection("plugin")]
public class Jobs(Host host)
{
    private readonly ShipScene s = host.Scene;

    [Fact]
    public void Start_LogsWhatItLoaded() =>
        Assert.Equal(1, host.Count("[Info   :LethalFurry] готово: строк 13, в коде 2 методов, команд 6, голосов 3, текстур 3"));

    [Fact]
    public void SceneText_TranslatedOnLoad_EdgeSpacesKept()
    {
        Assert.Equal(" СИСТЕМЫ ", s.label.text);
        Assert.Equal("Выход", s.button.text);
    }

    [Fact]
    public void LiveText_TranslatedAsWritten()
    {
        // The tip goes through the TMP_Text setter and SetText, while the button is a UI.Text, so
        // both text types are checked for live assignment.
        s.tip.text = "Quit";
        Assert.Equal("Выход", s.tip.text);
        s.tip.SetText("Ship");
        Assert.Equal("Корабль", s.tip.text);
        s.button.text = "Locked";
        Assert.Equal("Заперто", s.button.text);
    }

    [Fact]
    public void Translate_NullEmptyAndNoMatch()
    {
        // Null, empty and unknown strings must come back exactly as they were given.
        foreach (string v in new[] { null, "", "Unknown" })
        {
            s.tip.text = v;
            Assert.Equal(v, s.tip.text);
        }
    }

    [Fact]
    public void TerminalPages_TranslatedOnLoad() => Assert.Equal("Нет действия.\n", s.terminal.noActionNode.displayText);

    [Fact]
    public void GameData_TranslatedOnLoad()
    {
        Assert.Equal("Покинута", s.level.LevelDescription);
        Assert.Equal(new[] { "Открыть", "Заперто", "Включить", "Корабль", "База", "Бросить" },
            new[] { s.door.hoverTip, s.door.disabledHoverTip, s.flashlight.toolTips[0], s.scan.headerText, s.scan.subText, s.grenade.throwString });
        Assert.Equal("ПИЛОТ: Улетаем в полночь.", s.time.shipLeavingSoonDialogue[0].speakerText + ": " + s.time.shipLeavingSoonDialogue[0].bodyText);
    }

    [Fact]
    public void Words_WeatherAndWeekdayInsideLongerStrings()
    {
        // Type goes through TMP_InputField.Append, which with Alphanumeric validation drops every
        // character of 128 or above. This line therefore only passes if the plugin has already
        // cleared that filter, as the CyrillicInput test checks.
        Assert.Contains("* Experimentation (Эксперимент)  //  (Дождь)", s.Type("луны"));
        // Weather and weekday words are expected to be replaced inside a longer string, not only
        // when they make up the whole text.
        s.tip.text = "Погода: Foggy, Сегодня Monday";
        Assert.Equal("Погода: Туман, Сегодня понедельник", s.tip.text);
    }

    [Fact]
    public void Commands_TypedInRussian()
    {
        Assert.StartsWith("Welcome to the Company store.", s.Type("магазин"));
        // RemovePunctuation lowercases and strips the "!". The expected results map a whole phrase
        // ("вид монитор") and a shortened word ("маг") to commands, while "ск", which starts both
        // склад and сканировать, stays as typed.
        Assert.Equal("view monitor", s.terminal.RemovePunctuation("Вид монитор!"));
        Assert.Equal("store view", s.terminal.RemovePunctuation("маг вид"));
        Assert.Equal("ск м", s.terminal.RemovePunctuation("ск м"));
    }

    [Fact]
    public void CyrillicInput_FilterRemoved() => Assert.Equal(TMPro.TMP_InputField.CharacterValidation.None, s.terminal.screenText.characterValidation);

    [Fact]
    public void LevelNames_OnlyAtLineStartBeforeSlashes() =>
        Assert.Equal("Vow.2 (Обет)  //  x\nVowx2   //   y\nGo Assurance   //   z\n* 8 Titan (Титан)  //  w",
            s.terminal.TextPostProcess("Vow.2   //   x\nVowx2   //   y\nGo Assurance   //   z\n* 8 Titan   //   w", null));

    [Fact]
    public void CodeStrings_OnlyNamedMethodChanged_MissingTypeLogged()
    {
        // "Weather: " is listed only under Terminal::TextPostProcess, so in this method only
        // "Orbiting: " changes, and "Weather: Rainy" stays in English.
        s.round.SetMapScreenInfoToCurrentLevel();
        Assert.Equal("На орбите: 41 Experimentation\nWeather: Rainy", s.round.screenLevelDescription.text);
        Assert.Equal(1, host.Count("нет типа: NoSuchType::Foo"));
    }

    [Fact]
    public void PilotSubtitles_TranslatedBeforeShown()
    {
        var d = new DialogueSegment { speakerText = "PILOT COMPUTER", bodyText = "Leaving." };
        // The assertion reads the same segment object after the call, so the translation must be
        // written into the array itself before the subtitles show it.
        s.hud.ReadDialogue(new[] { d });
        Assert.Equal("ПИЛОТ: Улетаем.", d.speakerText + ": " + d.bodyText);
    }

    [Fact]
    public void Voice_EveryPlayPathPlaysTheWav()
    {
        // The field is set directly, bypassing the setter, so each play path starts from the
        // scene's own 3 s clip. Each count is 1 because Leave runs only once in the whole test
        // run.
        s.speaker.m_clip = s.voice;
        s.Leave();
        foreach (string how in new[] { "PlayOneShot", "PlayDelayed", "Play", "PlayClipAtPoint" })
            Assert.Equal(1, host.Count($"звук {how}: ShipLeaving (0.50 с)"));
        s.speaker.m_clip = s.voice;
        s.speaker.Play(0ul);
        Assert.Equal(0.5f, s.speaker.clip.length);
    }

    [Fact]
    public void Wav_RefusedFilesLogged_StereoAndOddChunkRead()
    {
        Assert.Equal(1, host.Count("[Error  :LethalFurry] text.wav: не WAV"));
        Assert.Equal(1, host.Count("float.wav: не PCM"));
        Assert.Equal(1, host.Count("eight.wav: нужен PCM 16 бит (здесь 8)"));
        // A fresh 1-sample clip named "stereo" is assigned through the setter, and the clip read
        // back is expected to be the WAV's 100 frames in 2 channels. In the same way, "odd" must
        // yield its 10 frames past the padded junk chunk.
        s.speaker.clip = AudioClip.Create("stereo", 1, 1, 8000, false);
        Assert.Equal((100, 2), (s.speaker.clip.samples, s.speaker.clip.channels));
        s.speaker.clip = AudioClip.Create("odd", 1, 1, 8000, false);
        Assert.Equal(10, s.speaker.clip.samples);
    }

    [Fact]
    public void Textures_LoadedOnce_PointFromList_BadRetried()
    {
        // "bad" exists only from this test on. With two more loads, it is expected to fail each
        // time (2 lines), while posters is loaded just once in all loads.
        new Texture2D(1, 1) { name = "bad" };
        SceneManager.LoadScene("next");
        SceneManager.LoadScene("next");
        Assert.Equal((3, 2, FilterMode.Point), (s.poster.width, s.poster.height, s.poster.filterMode));
        Assert.Equal(FilterMode.Bilinear, Array.Find(Resources.FindObjectsOfTypeAll<Texture2D>(), t => t.name == "#plain").filterMode);
        Assert.Equal(1, host.Count("текстура: posters"));
        Assert.Equal(2, host.Count("текстура не загрузилась: bad"));
    }

    [Fact]
    public void Fonts_CyrillicFallbackOnce()
    {
        SceneManager.LoadScene("next");
        // After further loads there is still exactly one fallback, because Fonts.Apply reuses the
        // cached asset and skips tables that already contain it. Its name comes from the stub
        // CreateFontAsset: "Arial" plus " SDF".
        Assert.Equal("Arial SDF", Assert.Single(s.font.fallbackFontAssetTable).name);
    }
}
