// Stand-in for the Unity engine's services: time, log, saved preferences, resources, input, screen and application.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace UnityEngine
{
    public static class Time
    {
        /// <summary>
        /// Plain fields that the host sets. In Unity, deltaTime and timeSinceLevelLoad are
        /// read-only and the engine sets them.
        /// </summary>
        public static float deltaTime;
        public static float timeScale = 1;
        public static float timeSinceLevelLoad;
    }

    public static class Debug
    {
        public static List<string> messages = new List<string>();
        public static TextWriter writer = Console.Error;

        public static void Log(object message)
        {
            Write(Convert.ToString(message));
        }

        public static void LogWarning(object message)
        {
            Write("Warning: " + message);
        }

        public static void LogError(object message)
        {
            Write("Error: " + message);
        }

        static void Write(string line)
        {
            messages.Add(line);
            writer.WriteLine(line);
        }
    }

    /// <summary>
    /// Kept in a file in the working folder, so what is saved stays between starts.
    /// </summary>
    public static class PlayerPrefs
    {
        public const string fileName = "PlayerPrefs.txt";
        static Dictionary<string, int> values;

        static Dictionary<string, int> Values
        {
            get
            {
                if (values == null)
                {
                    values = new Dictionary<string, int>();
                    if (File.Exists(fileName))
                    {
                        foreach (string line in File.ReadAllLines(fileName))
                        {
                            int split = line.LastIndexOf('=');
                            values[line.Substring(0, split)] = int.Parse(line.Substring(split + 1));
                        }
                    }
                }
                return values;
            }
        }

        public static int GetInt(string key)
        {
            int value;
            return Values.TryGetValue(key, out value) ? value : 0;
        }

        public static void SetInt(string key, int value)
        {
            Values[key] = value;
            // Every SetInt rewrites the file at once. Unity writes to disk only on
            // PlayerPrefs.Save or when the application quits.
            File.WriteAllLines(fileName, Values.Select(pair => pair.Key + "=" + pair.Value));
        }

        public static bool HasKey(string key)
        {
            return Values.ContainsKey(key);
        }

        public static void DeleteAll()
        {
            values = new Dictionary<string, int>();
            File.Delete(fileName);
        }

        internal static void Reset()
        {
            values = null;
        }
    }

    public class TextAsset : Object
    {
        public string text;
    }

    /// <summary>
    /// Reads the Resources folder copied beside the program, and the objects the host registers by name.
    /// </summary>
    public static class Resources
    {
        static Dictionary<string, Object> registered = new Dictionary<string, Object>();
        static Dictionary<string, Sprite[]> sheets = new Dictionary<string, Sprite[]>();

        static string Root
        {
            get { return Path.Combine(AppContext.BaseDirectory, "Resources"); }
        }

        public static void Register(string name, Object obj)
        {
            registered[name] = obj;
        }

        public static Object Load(string path)
        {
            Object obj;
            if (registered.TryGetValue(path, out obj))
            {
                return obj;
            }
            foreach (string file in Directory.GetFiles(Root, "*", SearchOption.AllDirectories))
            {
                string relative = Path.GetRelativePath(Root, file).Replace('\\', '/');
                if (relative.Substring(0, relative.Length - Path.GetExtension(relative).Length) == path)
                {
                    // Any matching file comes back as a TextAsset of its text. Unity gives, for
                    // example, a Texture2D for an image.
                    return new TextAsset { name = Path.GetFileName(path), text = File.ReadAllText(file) };
                }
            }
            return null;
        }

        /// <summary>
        /// A sprite sheet is a folder of images, one Sprite a file, in the numeric order of their names.
        /// </summary>
        public static T[] LoadAll<T>(string path) where T : Object
        {
            Sprite[] sheet;
            if (!sheets.TryGetValue(path, out sheet))
            {
                string folder = Path.Combine(Root, path);
                string[] files = Directory.Exists(folder) ? Directory.GetFiles(folder, "*.png") : new string[0];
                sheet = files.OrderBy(f => int.Parse(new string(Path.GetFileNameWithoutExtension(f).Reverse().TakeWhile(char.IsDigit).Reverse().ToArray())))
                    .Select(f => new Sprite { name = Path.GetFileNameWithoutExtension(f) }).ToArray();
                sheets[path] = sheet;
            }
            return sheet.OfType<T>().ToArray();
        }

        internal static void Reset()
        {
            registered.Clear();
            sheets.Clear();
        }
    }

    public enum KeyCode
    {
        A,
        D,
        S,
        W
    }

    public enum TouchPhase
    {
        Began,
        Moved,
        Stationary,
        Ended,
        Canceled
    }

    public struct Touch
    {
        public Vector2 position;
        public TouchPhase phase;
    }

    /// <summary>
    /// Keys and touches are set by the host for one frame.
    /// </summary>
    public static class Input
    {
        static HashSet<KeyCode> keysDown = new HashSet<KeyCode>();
        static List<Touch> touches = new List<Touch>();

        public static bool GetKeyDown(KeyCode key)
        {
            return keysDown.Contains(key);
        }

        public static int touchCount
        {
            get { return touches.Count; }
        }

        public static Touch GetTouch(int index)
        {
            return touches[index];
        }

        public static void PressKey(KeyCode key)
        {
            keysDown.Add(key);
        }

        public static void SetTouch(Vector2 position, TouchPhase phase)
        {
            touches.Clear();
            touches.Add(new Touch { position = position, phase = phase });
        }

        internal static void EndFrame()
        {
            keysDown.Clear();
            touches.Clear();
        }
    }

    public static class Screen
    {
        /// <summary>
        /// Fixed sizes unless the host changes them. Unity reports the real screen or window size.
        /// </summary>
        public static int width = 1920;
        public static int height = 1080;
    }

    public enum SystemLanguage
    {
        English,
        Polish,
        Unknown
    }

    public static class Application
    {
        /// <summary>
        /// English unless the host sets it. Unity reads the operating system's language.
        /// </summary>
        public static SystemLanguage systemLanguage = SystemLanguage.English;
        public static int loadedLevel;
    }
}
