// Stand-in for Unity's assets and Resources: a TextAsset comes from a file under src/Resources
// (copied beside the build); a prefab named in the scene list is built from it; anything else
// (sprite, clip, texture, material, font, prefab, video) is a blank placeholder.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using UnityEngine.StandIn;

namespace UnityEngine
{
    public class TextAsset : Object
    {
        public string text { get; internal set; } = "";
        public override string ToString() => text;
    }

    public class Texture : Object { }
    public class Texture2D : Texture { }

    public class Sprite : Object
    {
        public Texture2D texture { get; } = new Texture2D();
    }

    /// <summary>A clip without sound: a placeholder that lasts its length on the frame clock.</summary>
    public class AudioClip : Object
    {
        public float length = 1f;
        public bool UnloadAudioData() => true;
    }

    public class Shader : Object
    {
        public static Shader Find(string name) => new Shader { name = name };
    }

    public class Material : Object
    {
        readonly Dictionary<string, float> m_Floats = new Dictionary<string, float>();
        readonly Dictionary<string, Color> m_Colors = new Dictionary<string, Color>();
        readonly Dictionary<string, Texture> m_Textures = new Dictionary<string, Texture>();
        public Material() { }
        public Material(Shader shader) { name = shader?.name ?? ""; }
        public Color color { get => GetColor("_Color"); set => SetColor("_Color", value); }
        public Texture mainTexture { get => m_Textures.TryGetValue("_MainTex", out var t) ? t : null; set => m_Textures["_MainTex"] = value; }
        public void SetFloat(string property, float value) => m_Floats[property] = value;
        float GetFloat(string property) => m_Floats.TryGetValue(property, out var v) ? v : 0f;
        public void SetColor(string property, Color value) => m_Colors[property] = value;
        public Color GetColor(string property) => m_Colors.TryGetValue(property, out var v) ? v : Color.white;
        public bool HasColor(string property) => true;
        public Vector2 mainTextureOffset { get => GetTextureOffset("_MainTex"); set => SetTextureOffset("_MainTex", value); }
        public void SetTextureOffset(string property, Vector2 offset) { m_Floats[property + "_ST.offset.x"] = offset.x; m_Floats[property + "_ST.offset.y"] = offset.y; }
        Vector2 GetTextureOffset(string property) => new Vector2(GetFloat(property + "_ST.offset.x"), GetFloat(property + "_ST.offset.y"));
        public void SetTextureScale(string property, Vector2 scale) { m_Floats[property + "_ST.scale.x"] = scale.x; m_Floats[property + "_ST.scale.y"] = scale.y; }
    }

    public class Font : Object { }

    /// <summary>Resources load at once here, so a request is done when it is made.</summary>
    public class ResourceRequest : AsyncOperation
    {
        public Object asset { get; internal set; }
        public override bool isDone => true;
    }

    public static class Resources
    {
        static readonly Dictionary<(string, Type), Object> s_Loaded = new Dictionary<(string, Type), Object>();

        /// <summary>The kind of asset each folder holds, for a Load that names no type.</summary>
        static readonly (string prefix, Type type)[] s_Kinds =
        {
            ("Audio/", typeof(AudioClip)), ("Cursor/", typeof(Texture2D)), ("Materials/", typeof(Material)),
            ("Prefabs/", typeof(GameObject)), ("Fonts & Materials/", typeof(Font)), ("AnimationControllers/", typeof(RuntimeAnimatorController)),
        };

        internal static void Clear() => s_Loaded.Clear();

        public static T Load<T>(string path) where T : Object => (T)Load(path, typeof(T));
        public static Object Load(string path) => Load(path, KindOf(path));

        public static Object Load(string path, Type type)
        {
            if (s_Loaded.TryGetValue((path, type), out var cached) && cached) return cached;
            Object asset;
            string file = TextFile(path);
            if (type == typeof(TextAsset) || (type == typeof(Object) && file != null))
            {
                if (file == null) return null;
                byte[] data = File.ReadAllBytes(file);
                asset = new TextAsset { text = Encoding.UTF8.GetString(data).TrimStart('\uFEFF') };
            }
            else if (type == typeof(RuntimeAnimatorController) && file != null)
                asset = new RuntimeAnimatorController(File.ReadAllText(file));
            else if ((type == typeof(GameObject) || typeof(Component).IsAssignableFrom(type)) && SceneList.HasPrefab(path))
            {
                var prefab = SceneList.BuildPrefab(path);
                asset = type == typeof(GameObject) ? prefab : (Object)prefab.GetComponent(type);
            }
            else asset = Placeholders.Asset(type == typeof(Object) ? typeof(GameObject) : type, Path.GetFileName(path));
            asset.name = Path.GetFileName(path);
            return s_Loaded[(path, type)] = asset;
        }

        public static ResourceRequest LoadAsync(string path) => Request(Load(path));
        public static ResourceRequest LoadAsync<T>(string path) where T : Object => Request(Load<T>(path));
        static ResourceRequest Request(Object asset) => new ResourceRequest { asset = asset };

        public static Object[] LoadAll(string path, Type systemTypeInstance) =>
            Directory.Exists(Path.Combine(Player.ResourcesFolder, path))
                ? Directory.GetFiles(Path.Combine(Player.ResourcesFolder, path)).Select(f => Load(path + "/" + Path.GetFileNameWithoutExtension(f), systemTypeInstance)).ToArray()
                : new Object[0];

        public static AsyncOperation UnloadUnusedAssets() => new AsyncOperation();

        static Type KindOf(string path)
        {
            if (TextFile(path) != null) return typeof(TextAsset);
            if (path.StartsWith("Fonts & Materials/") && path.EndsWith(" SDF")) return typeof(TMPro.TMP_FontAsset);
            foreach (var (prefix, type) in s_Kinds) if (path.StartsWith(prefix)) return type;
            return SceneList.HasPrefab(path) ? typeof(GameObject) : typeof(Object);
        }

        /// <summary>The file under the resources folder whose name without its last extension is the path, as Unity names text assets.</summary>
        internal static string TextFile(string path)
        {
            string full = Path.Combine(Player.ResourcesFolder, path);
            string dir = Path.GetDirectoryName(full), name = Path.GetFileName(full);
            if (!Directory.Exists(dir)) return null;
            return Directory.GetFiles(dir).FirstOrDefault(f => Path.GetFileNameWithoutExtension(f) == name && (f.EndsWith(".txt") || f.EndsWith(".json") || f.EndsWith(".bytes") || f.EndsWith(".csv")));
        }
    }
}
