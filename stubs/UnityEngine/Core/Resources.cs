// Stand-in for the Unity engine (not the engine's code): written from the game's calls so the game runs headless.
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Text;
using System.Text.RegularExpressions;

namespace UnityEngine
{
    /// <summary>
    /// Assets are files under 002_TacticsFootballGame/Resources (path without extension, any extension).
    /// The folder is found from TF_RESOURCES_PATH (the repo root or the Resources folder itself) or by
    /// walking up from the current directory and the program's folder. Text files load as TextAsset; any
    /// other requested type is a plain instance of that type named after the file. Absent → null.
    /// </summary>
    public static class Resources
    {
        private static readonly Dictionary<string, Object> s_Loaded = new Dictionary<string, Object>();
        private static string s_Root;

        private static readonly Dictionary<string, string[]> s_KindsByExtension = new Dictionary<string, string[]>(StringComparer.OrdinalIgnoreCase)
        {
            { ".txt", new[] { "TextAsset" } },
            { ".json", new[] { "TextAsset" } },
            { ".bytes", new[] { "TextAsset" } },
            { ".csv", new[] { "TextAsset" } },
            { ".xml", new[] { "TextAsset" } },
            { ".md", new[] { "TextAsset" } },
            { ".yaml", new[] { "TextAsset" } },
            { ".png", new[] { "Texture2D", "Sprite" } },
            { ".jpg", new[] { "Texture2D", "Sprite" } },
            { ".jpeg", new[] { "Texture2D", "Sprite" } },
            { ".tga", new[] { "Texture2D", "Sprite" } },
            { ".psd", new[] { "Texture2D", "Sprite" } },
            { ".exr", new[] { "Texture2D" } },
            { ".wav", new[] { "AudioClip" } },
            { ".ogg", new[] { "AudioClip" } },
            { ".mp3", new[] { "AudioClip" } },
            { ".anim", new[] { "AnimationClip" } },
            { ".mat", new[] { "Material" } },
            { ".shader", new[] { "Shader" } },
            { ".prefab", new[] { "GameObject" } },
            { ".fbx", new[] { "GameObject", "Mesh", "AnimationClip" } },
            { ".obj", new[] { "GameObject", "Mesh" } },
            { ".asset", new[] { "Mesh", "ScriptableObject", "TextAsset" } },
            { ".ttf", new[] { "Font" } },
            { ".otf", new[] { "Font" } }
        };

        public static T Load<T>(string path) where T : Object
        {
            return (T)Load(path, typeof(T));
        }

        public static Object Load(string path, Type systemTypeInstance)
        {
            string file = FindFile(path);
            // The type is not checked against the file, so a file of any extension can yield an
            // instance of the requested type, whereas Unity returns null when the asset at the
            // path is not of that type.
            return file == null ? null : LoadFile(file, systemTypeInstance);
        }

        /// <summary>An engine built-in asset (e.g. the default font): a plain instance named after the path.</summary>
        public static T GetBuiltinResource<T>(string path) where T : Object
        {
            string key = "builtin:" + path + "|" + typeof(T).FullName;
            Object asset;
            if (!s_Loaded.TryGetValue(key, out asset) || asset == null)
            {
                // Nothing is read here: the stub makes an empty instance of T named after the
                // path, whereas Unity returns its real built-in asset.
                asset = Create(path, typeof(T));
                asset.name = Path.GetFileNameWithoutExtension(path);
                s_Loaded[key] = asset;
            }
            return (T)asset;
        }

        public static T[] LoadAll<T>(string path) where T : Object
        {
            List<T> assets = new List<T>();
            string folder = Root == null ? null : Path.Combine(Root, path.Replace('/', Path.DirectorySeparatorChar));
            if (folder == null || !Directory.Exists(folder))
            {
                // A path naming a file gives at most one asset here, while Unity returns every
                // asset the file holds, such as each sprite of a sliced sheet.
                string single = FindFile(path);
                if (single != null && Fits(single, typeof(T)))
                {
                    assets.Add((T)LoadFile(single, typeof(T)));
                }
                return assets.ToArray();
            }
            List<string> files = new List<string>(Directory.GetFiles(folder, "*", SearchOption.AllDirectories));
            files.Sort(StringComparer.Ordinal);
            foreach (string file in files)
            {
                if (!file.EndsWith(".meta", StringComparison.OrdinalIgnoreCase) && Fits(file, typeof(T)))
                {
                    assets.Add((T)LoadFile(file, typeof(T)));
                }
            }
            return assets.ToArray();
        }

        public static ResourceRequest LoadAsync<T>(string path) where T : Object
        {
            return LoadAsync(path, typeof(T));
        }

        public static ResourceRequest LoadAsync(string path, Type type)
        {
            ResourceRequest request = new ResourceRequest();
            // The file is read during this call, blocking the caller, so asset is set at once,
            // whereas Unity loads in the background.
            request.m_Asset = Load(path, type);
            request.CompleteNextFrame();
            return request;
        }

        private static string Root
        {
            get
            {
                if (s_Root == null)
                {
                    s_Root = LocateRoot();
                }
                return s_Root;
            }
        }

        /// <summary>
        /// Only one folder on disk is searched, whereas Unity merges every folder named Resources
        /// in the project.
        /// </summary>
        private static string LocateRoot()
        {
            string configured = Environment.GetEnvironmentVariable("TF_RESOURCES_PATH");
            if (!string.IsNullOrEmpty(configured))
            {
                string inRepo = Path.Combine(configured, "002_TacticsFootballGame", "Resources");
                return Directory.Exists(inRepo) ? inRepo : configured;
            }
            foreach (string start in new[] { Directory.GetCurrentDirectory(), AppContext.BaseDirectory })
            {
                for (DirectoryInfo dir = new DirectoryInfo(start); dir != null; dir = dir.Parent)
                {
                    if (Directory.Exists(Path.Combine(dir.FullName, "002_TacticsFootballGame")))
                    {
                        return Path.Combine(dir.FullName, "002_TacticsFootballGame", "Resources");
                    }
                }
            }
            return null;
        }

        /// <summary>The file for an asset path (any extension), or null.</summary>
        private static string FindFile(string path)
        {
            if (Root == null || string.IsNullOrEmpty(path))
            {
                return null;
            }
            string full = Path.Combine(Root, path.Replace('/', Path.DirectorySeparatorChar));
            string folder = Path.GetDirectoryName(full);
            string name = Path.GetFileName(full);
            if (!Directory.Exists(folder))
            {
                return null;
            }
            string[] files = Directory.GetFiles(folder);
            Array.Sort(files, StringComparer.Ordinal);
            foreach (string file in files)
            {
                if (!file.EndsWith(".meta", StringComparison.OrdinalIgnoreCase) && Path.GetFileNameWithoutExtension(file) == name)
                {
                    return file;
                }
            }
            return null;
        }

        /// <summary>Whether a file can be an asset of the requested type (judged by its extension).</summary>
        private static bool Fits(string file, Type type)
        {
            if (type == typeof(Object))
            {
                return true;
            }
            string[] kinds;
            if (!s_KindsByExtension.TryGetValue(Path.GetExtension(file), out kinds))
            {
                return false;
            }
            for (Type t = type; t != null; t = t.BaseType)
            {
                if (Array.IndexOf(kinds, t.Name) >= 0)
                {
                    return true;
                }
            }
            foreach (string kind in kinds)
            {
                Type produced = typeof(Object).Assembly.GetType("UnityEngine." + kind);
                if (produced != null && type.IsAssignableFrom(produced))
                {
                    return true;
                }
            }
            return false;
        }

        private static Object LoadFile(string file, Type type)
        {
            if (type == typeof(Object))
            {
                string[] kinds;
                string kind = s_KindsByExtension.TryGetValue(Path.GetExtension(file), out kinds) ? kinds[0] : "TextAsset";
                type = typeof(Object).Assembly.GetType("UnityEngine." + kind) ?? typeof(TextAsset);
            }
            string key = file + "|" + type.FullName;
            Object asset;
            if (s_Loaded.TryGetValue(key, out asset) && asset != null)
            {
                return asset;
            }
            asset = Create(file, type);
            if (asset != null)
            {
                asset.name = Path.GetFileNameWithoutExtension(file);
                s_Loaded[key] = asset;
            }
            return asset;
        }

        private static Object Create(string file, Type type)
        {
            if (type == typeof(TextAsset))
            {
                return new TextAsset(File.ReadAllBytes(file));
            }
            if (type == typeof(GameObject))
            {
                // A prefab loads as a new GameObject named after the file, with none of the file's
                // children or components read, unlike Unity, which returns the full prefab.
                GameObject prefab = new GameObject(Path.GetFileNameWithoutExtension(file));
                ObjectLifecycle.s_SceneRoots.Remove(prefab.m_Transform);
                prefab.m_IsAsset = true;
                return prefab;
            }
            if (type == typeof(Material))
            {
                // The shader and properties saved in the .mat file are ignored, and every material
                // gets the Standard shader.
                return new Material(Shader.Find("Standard"));
            }
            if (type == typeof(Shader))
            {
                return Shader.Find(ShaderName(file));
            }
            if (type == typeof(Sprite))
            {
                Texture2D texture = (Texture2D)LoadFile(file, typeof(Texture2D));
                return Sprite.Create(texture, new Rect(0f, 0f, texture.width, texture.height), new Vector2(0.5f, 0.5f));
            }
            if (type == typeof(AudioClip))
            {
                int channels;
                int frequency;
                int samples;
                // Only the format and length come from the file, and only for WAV; no samples are
                // loaded, and ogg or mp3 files get the one-second mono default.
                ReadWaveFormat(file, out channels, out frequency, out samples);
                return AudioClip.Create(Path.GetFileNameWithoutExtension(file), samples, channels, frequency, false);
            }
            if (typeof(ScriptableObject).IsAssignableFrom(type))
            {
                // Fields keep their defaults and nothing is read from the .asset file, unlike
                // Unity, which restores the saved values.
                return ScriptableObject.CreateInstance(type);
            }
            if (type.IsAbstract || typeof(Component).IsAssignableFrom(type))
            {
                // A component type gives null here, whereas Unity returns that component from the
                // root of the prefab at the path.
                return null;
            }
            ConstructorInfo plain = type.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null);
            if (plain != null)
            {
                return (Object)plain.Invoke(null);
            }
            ConstructorInfo sized = type.GetConstructor(new[] { typeof(int), typeof(int) });
            if (sized != null)
            {
                int width;
                int height;
                // Only a PNG's width and height are read, never its pixels, and other files give
                // 2x2, whereas Unity imports the whole image.
                ReadImageSize(file, out width, out height);
                return (Object)sized.Invoke(new object[] { width, height });
            }
            return (Object)System.Runtime.CompilerServices.RuntimeHelpers.GetUninitializedObject(type);
        }

        /// <summary>The name a shader file declares (Shader "Name"), else the file name.</summary>
        private static string ShaderName(string file)
        {
            if (File.Exists(file))
            {
                Match declared = Regex.Match(File.ReadAllText(file), "Shader\\s+\"([^\"]+)\"");
                if (declared.Success)
                {
                    return declared.Groups[1].Value;
                }
            }
            return Path.GetFileNameWithoutExtension(file);
        }

        /// <summary>Channels, rate and length from a PCM WAV header; one silent second of mono 44.1 kHz otherwise.</summary>
        private static void ReadWaveFormat(string file, out int channels, out int frequency, out int samples)
        {
            channels = 1;
            frequency = 44100;
            samples = 44100;
            byte[] data = File.ReadAllBytes(file);
            if (data.Length < 44 || Encoding.ASCII.GetString(data, 0, 4) != "RIFF" || Encoding.ASCII.GetString(data, 8, 4) != "WAVE")
            {
                return;
            }
            int position = 12;
            int blockAlign = 0;
            while (position + 8 <= data.Length)
            {
                string id = Encoding.ASCII.GetString(data, position, 4);
                int size = BitConverter.ToInt32(data, position + 4);
                if (id == "fmt ")
                {
                    channels = BitConverter.ToInt16(data, position + 10);
                    frequency = BitConverter.ToInt32(data, position + 12);
                    blockAlign = BitConverter.ToInt16(data, position + 20);
                }
                else if (id == "data" && blockAlign > 0)
                {
                    samples = Math.Min(size, data.Length - position - 8) / blockAlign;
                    return;
                }
                position += 8 + size + (size & 1);
            }
        }

        /// <summary>Width and height from a PNG header; 2x2 for anything else.</summary>
        private static void ReadImageSize(string file, out int width, out int height)
        {
            width = 2;
            height = 2;
            if (!File.Exists(file))
            {
                return;
            }
            byte[] header = new byte[24];
            using (FileStream stream = File.OpenRead(file))
            {
                if (stream.Read(header, 0, 24) == 24 && header[1] == 'P' && header[2] == 'N' && header[3] == 'G')
                {
                    width = (header[16] << 24) | (header[17] << 16) | (header[18] << 8) | header[19];
                    height = (header[20] << 24) | (header[21] << 16) | (header[22] << 8) | header[23];
                }
            }
        }
    }
}
