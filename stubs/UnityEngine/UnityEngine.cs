// Заглушка сборки UnityEngine (самого Unity здесь нет): только то, что зовут плагин, запуск и тесты.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using StbImageSharp;

namespace UnityEngine
{
    // Каждый новый объект записывается; Resources находит живые по типу.
    public class Object
    {
        internal static readonly List<Object> All = new List<Object>();
        private static int nextId;
        private readonly int id = ++nextId;

        public string name;
        public HideFlags hideFlags;

        /// <summary>
        /// Objects are never taken out of All, so FindObjectsOfTypeAll keeps returning every object
        /// made since start, whereas Unity drops objects that are destroyed or unloaded.
        /// </summary>
        public Object() => All.Add(this);

        public int GetInstanceID() => id;

        // Сцены здесь не выгружаются, поэтому пережить загрузку может любой объект.
        public static void DontDestroyOnLoad(Object target) { }
    }

    public class ScriptableObject : Object { }

    public class MonoBehaviour : Object { }

    public static class Resources
    {
        public static Object[] FindObjectsOfTypeAll(Type type) => Object.All.Where(type.IsInstanceOfType).ToArray();

        public static T[] FindObjectsOfTypeAll<T>() where T : Object => FindObjectsOfTypeAll(typeof(T)).Cast<T>().ToArray();
    }

    public enum HideFlags { None = 0, HideAndDontSave = 61 }

    public enum FilterMode { Point = 0, Bilinear = 1, Trilinear = 2 }

    public class Texture : Object
    {
        public int width, height;
        public FilterMode filterMode = FilterMode.Bilinear;
    }

    public class Texture2D : Texture
    {
        public Texture2D(int width, int height) { this.width = width; this.height = height; }
    }

    public static class ImageConversion
    {
        // PNG или JPG разбирается по-настоящему; размер текстуры берётся из картинки.
        public static bool LoadImage(Texture2D tex, byte[] data, bool markNonReadable)
        {
            try
            {
                ImageResult img = ImageResult.FromMemory(data, ColorComponents.RedGreenBlueAlpha);
                tex.width = img.Width;
                tex.height = img.Height;
                return true;
            }
            catch (Exception) { return false; }
        }
    }

    public struct Vector3
    {
        public float x, y, z;
        public Vector3(float x, float y, float z) { this.x = x; this.y = y; this.z = z; }
    }

    public class AudioClip : Object
    {
        private float[] data;
        public int samples, channels, frequency;

        public float length => (float)samples / frequency;

        public static AudioClip Create(string name, int lengthSamples, int channels, int frequency, bool stream) =>
            new AudioClip { name = name, samples = lengthSamples, channels = channels, frequency = frequency, data = new float[lengthSamples * channels] };

        public bool SetData(float[] data, int offsetSamples)
        {
            Array.Copy(data, 0, this.data, offsetSamples * channels, Math.Min(data.Length, this.data.Length - offsetSamples * channels));
            return true;
        }
    }

    // Динамик игры: печатает каждый клип, который играет.
    public class AudioSource : MonoBehaviour
    {
        public AudioClip m_clip;   // так клип ставит сцена, без сеттера

        public AudioClip clip
        {
            get => m_clip;
            [MethodImpl(MethodImplOptions.NoInlining)] set => m_clip = value;
        }

        private static void Sound(string how, AudioClip c) =>
            Console.WriteLine(c == null ? $"звук {how}: —" : $"звук {how}: {c.name} ({c.length:0.00} с)");

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void PlayOneShot(AudioClip clip, float volumeScale) => Sound("PlayOneShot", clip);

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void Play() => Sound("Play", m_clip);

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void Play(ulong delay) => Sound("Play(delay)", m_clip);

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void PlayDelayed(float delay) => Sound("PlayDelayed", m_clip);

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static void PlayClipAtPoint(AudioClip clip, Vector3 position, float volume) => Sound("PlayClipAtPoint", clip);
    }

    public class Font : Object
    {
        /// <summary>
        /// No system font is looked up and the size is ignored, so the result only carries the
        /// requested name, whereas Unity loads the named OS font.
        /// </summary>
        public static Font CreateDynamicFontFromOSFont(string fontname, int size) => new Font { name = fontname };
    }
}

namespace UnityEngine.Events
{
    public delegate void UnityAction<T0, T1>(T0 arg0, T1 arg1);
}

namespace UnityEngine.SceneManagement
{
    public struct Scene
    {
        public string name { get; internal set; }
    }

    public enum LoadSceneMode { Single = 0, Additive = 1 }

    public static class SceneManager
    {
        public static event Events.UnityAction<Scene, LoadSceneMode> sceneLoaded;

        // Объекты сцены уже созданы: остаётся сообщить о загрузке.
        public static void LoadScene(string sceneName) => sceneLoaded?.Invoke(new Scene { name = sceneName }, LoadSceneMode.Single);
    }
}
