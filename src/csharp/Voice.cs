/*
 * Loads 16-bit PCM WAV files from the audio folder as clips named after their files. It then swaps
 * them in wherever an AudioSource is handed, or is about to play, a clip with the same name:
 * PlayOneShot, the clip setter, Play and PlayDelayed, and PlayClipAtPoint. Voice.Swap is the
 * single lookup that all of these patches share. Wav.Read walks the RIFF chunks to find the format
 * and the sample data.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Text;
using HarmonyLib;
using UnityEngine;
using Object = UnityEngine.Object;

namespace LethalFurry
{
    // --- озвучка ---

    // Клипы из папки audio подменяют игровые с тем же именем.
    internal static class Voice
    {
        private static readonly Dictionary<string, AudioClip> clips = new Dictionary<string, AudioClip>();
        private static readonly HashSet<string> logged = new HashSet<string>();

        public static int Count => clips.Count;

        public static void Load(string dir)
        {
            if (!Directory.Exists(dir)) return;
            foreach (string f in Directory.GetFiles(dir, "*.wav"))
            {
                try
                {
                    AudioClip clip = Wav.Read(f, Path.GetFileNameWithoutExtension(f));
                    Object.DontDestroyOnLoad(clip);
                    // Keeping the clip across scene loads, and out of unused-asset unloading,
                    // keeps the cache valid for the whole session. A later file with the same name
                    // replaces the earlier entry.
                    clip.hideFlags = HideFlags.HideAndDontSave;
                    clips[clip.name] = clip;
                }
                catch (Exception e) { Plugin.Log.LogError(Path.GetFileName(f) + ": " + e.Message); }
            }
        }

        public static AudioClip Swap(AudioClip c)
        {
            // A clip that already is the replacement is returned as is, so passing back through
            // the clip setter neither swaps again nor logs.
            if (c == null || !clips.TryGetValue(c.name, out AudioClip v) || ReferenceEquals(c, v)) return c;
            if (logged.Add(c.name)) Plugin.Log.LogInfo("голос: " + c.name);
            return v;
        }
    }

    [HarmonyPatch(typeof(AudioSource), nameof(AudioSource.PlayOneShot), new[] { typeof(AudioClip), typeof(float) })]
    static class PlayOneShot
    {
        static void Prefix(ref AudioClip clip) => clip = Voice.Swap(clip);
    }

    [HarmonyPatch(typeof(AudioSource), nameof(AudioSource.clip), MethodType.Setter)]
    static class ClipSetter
    {
        static void Prefix(ref AudioClip value) => value = Voice.Swap(value);
    }

    // Клип, уже стоящий в источнике, подменяется перед проигрыванием.
    [HarmonyPatch]
    static class PlayStored
    {
        static IEnumerable<MethodBase> TargetMethods()
        {
            yield return AccessTools.Method(typeof(AudioSource), "Play", Type.EmptyTypes);
            yield return AccessTools.Method(typeof(AudioSource), "Play", new[] { typeof(ulong) });
            yield return AccessTools.Method(typeof(AudioSource), "PlayDelayed", new[] { typeof(float) });
        }

        static void Prefix(AudioSource __instance)
        {
            AudioClip old = __instance.clip;
            AudioClip v = Voice.Swap(old);
            // This assignment also runs the setter prefix, which gets v back unchanged.
            if (!ReferenceEquals(old, v)) __instance.clip = v;
        }
    }

    [HarmonyPatch(typeof(AudioSource), nameof(AudioSource.PlayClipAtPoint), new[] { typeof(AudioClip), typeof(Vector3), typeof(float) })]
    static class PlayAtPoint
    {
        static void Prefix(ref AudioClip clip) => clip = Voice.Swap(clip);
    }

    // --- чтение WAV: только несжатый PCM 16 бит ---

    internal static class Wav
    {
        public static AudioClip Read(string path, string name)
        {
            byte[] data = File.ReadAllBytes(path);
            // The checks are only the 44-byte minimum and the first letters of the RIFF and WAVE
            // tags.
            if (data.Length < 44 || data[0] != 'R' || data[8] != 'W') throw new Exception("не WAV");

            int channels = 0, rate = 0, bits = 0, start = -1, size = 0;
            int pos = 12;
            while (pos + 8 <= data.Length)
            {
                string id = Encoding.ASCII.GetString(data, pos, 4);
                int len = BitConverter.ToInt32(data, pos + 4);
                if (id == "fmt ")
                {
                    // Format code 1 means uncompressed PCM. Channels, sample rate and bit depth
                    // sit at fixed offsets inside the fmt chunk.
                    if (BitConverter.ToInt16(data, pos + 8) != 1) throw new Exception("не PCM");
                    channels = BitConverter.ToInt16(data, pos + 10);
                    rate = BitConverter.ToInt32(data, pos + 12);
                    bits = BitConverter.ToInt16(data, pos + 22);
                }
                else if (id == "data")
                {
                    start = pos + 8;
                    size = Math.Min(len, data.Length - start);
                    break;
                }
                // Chunks are padded to an even length, so a 5-byte chunk advances pos by 8 + 5 + 1
                // = 14.
                pos += 8 + len + (len & 1);
            }
            if (bits != 16 || start < 0) throw new Exception($"нужен PCM 16 бит (здесь {bits})");

            int samples = size / 2;
            var buf = new float[samples];
            for (int i = 0; i < samples; i++)
                buf[i] = BitConverter.ToInt16(data, start + i * 2) / 32768f;

            // Samples are interleaved, so the clip length is counted in frames: 88200 stereo
            // samples make 44100 frames.
            var clip = AudioClip.Create(name, samples / channels, channels, rate, false);
            clip.SetData(buf, 0);
            return clip;
        }
    }
}
