// Stand-in for the Unity engine's platform services: saved prefs, screen, application, input,
// audio, canvases, sprites and the debug log. What would reach the device (sounds, opened
// addresses) is written to Debug's log for the host to print.
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace UnityEngine
{
    public static class PlayerPrefs
    {
        static readonly Dictionary<string, int> values = new Dictionary<string, int>();
        static string file;

        /// <summary>
        /// Not part of the engine's API: the host names the file the prefs are kept in (null keeps
        /// them in memory only) and they are read from it.
        /// </summary>
        public static string FilePath
        {
            get { return file; }
            set
            {
                file = value;
                values.Clear();
                if (file != null && File.Exists(file))
                {
                    foreach (string line in File.ReadAllLines(file))
                    {
                        int split = line.LastIndexOf('=');
                        values[line.Substring(0, split)] = int.Parse(line.Substring(split + 1));
                    }
                }
            }
        }

        public static int GetInt(string key)
        {
            return GetInt(key, 0);
        }

        public static int GetInt(string key, int defaultValue)
        {
            int value;
            return values.TryGetValue(key, out value) ? value : defaultValue;
        }

        public static void SetInt(string key, int value)
        {
            values[key] = value;
            Save();
        }

        public static void DeleteAll()
        {
            values.Clear();
            Save();
        }

        public static void Save()
        {
            if (file != null)
            {
                File.WriteAllLines(file, values.Select(pair => pair.Key + "=" + pair.Value));
            }
        }
    }

    public static class Screen
    {
        public static int width = 1080;
        public static int height = 1920;
    }

    public static class Application
    {
        public static int targetFrameRate;

        public static void OpenURL(string url)
        {
            Debug.Log("open " + url);
        }
    }

    public static class Debug
    {
        /// <summary>
        /// Not part of the engine's API: what was logged, for the host to print.
        /// </summary>
        public static readonly List<string> log = new List<string>();

        public static void Log(object message)
        {
            log.Add(message.ToString());
        }
    }

    public static class Input
    {
        static bool down;
        static bool up;

        public static Vector3 mousePosition;

        /// <summary>
        /// Not part of the engine's API: the host sets the mouse for the coming frame.
        /// </summary>
        public static void Set(Vector3 position, bool buttonDown, bool buttonUp)
        {
            mousePosition = position;
            down = buttonDown;
            up = buttonUp;
        }

        public static bool GetMouseButtonDown(int button)
        {
            return button == 0 && down;
        }

        public static bool GetMouseButtonUp(int button)
        {
            return button == 0 && up;
        }
    }

    public static class AudioListener
    {
        public static float volume = 1f;
    }

    /// <summary>
    /// A named blank placeholder clip.
    /// </summary>
    public class AudioClip : Object
    {
        public AudioClip(string name)
        {
            this.name = name;
        }
    }

    public class AudioSource : Behaviour
    {
        public void PlayOneShot(AudioClip clip)
        {
            if (AudioListener.volume > 0f)
            {
                Debug.Log("sound " + clip.name);
            }
        }
    }

    /// <summary>
    /// A named blank placeholder image.
    /// </summary>
    public class Sprite : Object
    {
        public Sprite(string name)
        {
            this.name = name;
        }
    }

    public enum RenderMode
    {
        ScreenSpaceOverlay,
        ScreenSpaceCamera,
        WorldSpace
    }

    public class Canvas : Behaviour
    {
        public RenderMode renderMode;
    }

    public class CanvasGroup : Component
    {
        public float alpha = 1f;
    }
}
