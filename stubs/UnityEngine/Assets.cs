// Stand-in for Unity's assets and asset loading (Unity engine): Resources, TextAsset, ScriptableObject, Sprite, Texture2D, WWW,
// and plain renderer/animation/camera components that draw nothing.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;
using Newtonsoft.Json;

namespace UnityEngine
{
    public class TextAsset : Object
    {
        readonly byte[] data;
        internal TextAsset(byte[] bytes) { data = bytes; }
        public string text => Encoding.UTF8.GetString(data);
    }

    public class ScriptableObject : Object
    {
        public static T CreateInstance<T>() where T : ScriptableObject => (T)CreateInstance(typeof(T));
        public static ScriptableObject CreateInstance(Type type)
        {
            var so = (ScriptableObject)Activator.CreateInstance(type, true);
            so.objName = "";
            foreach (var message in new[] { "Awake", "OnEnable" })
                type.GetMethod(message, System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.Public |
                    System.Reflection.BindingFlags.NonPublic, null, Type.EmptyTypes, null)?.Invoke(so, null);
            return so;
        }
    }

    public class Texture : Object
    {
        public virtual int width { get; set; }
        public virtual int height { get; set; }
    }

    // Its size comes from the PNG or JPEG header.
    public class Texture2D : Texture
    {
        public Texture2D(int width, int height) { this.width = width; this.height = height; }

        public bool LoadImage(byte[] data)
        {
            if (data == null || data.Length == 0) return false;
            if (data.Length >= 24 && data[0] == 0x89 && data[1] == 'P' && data[2] == 'N' && data[3] == 'G')
            {
                width = BigEndian(data, 16, 4); height = BigEndian(data, 20, 4);
            }
            else if (data.Length > 4 && data[0] == 0xFF && data[1] == 0xD8)
            {
                for (int i = 2; i + 9 < data.Length;)
                {
                    if (data[i] != 0xFF) { i++; continue; }
                    byte marker = data[i + 1];
                    if (marker >= 0xC0 && marker <= 0xCF && marker != 0xC4 && marker != 0xC8 && marker != 0xCC)
                    {
                        height = BigEndian(data, i + 5, 2); width = BigEndian(data, i + 7, 2);
                        break;
                    }
                    i += 2 + BigEndian(data, i + 2, 2);
                }
            }
            // Any nonempty bytes give true in this stub, even bytes that are neither PNG nor JPEG
            // and leave the size as it was. Unity returns false when it cannot decode the data.
            // Only the width and height are read here, and no pixels are loaded.
            return true;
        }
        static int BigEndian(byte[] d, int at, int n) { int v = 0; for (int i = 0; i < n; i++) v = (v << 8) | d[at + i]; return v; }
    }

    public class Sprite : Object
    {
        public Texture2D texture { get; private set; }
        /// <summary>
        /// The rect and pivot are ignored in this stub. In Unity they set the sprite's area and
        /// pivot.
        /// </summary>
        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot) =>
            new Sprite { texture = texture, objName = texture != null ? texture.name : "" };
    }

    public static class Resources
    {
        static readonly Dictionary<(string, Type), Object> cache = new Dictionary<(string, Type), Object>();
        internal static void Forget() { lock (cache) cache.Clear(); }

        public static T Load<T>(string path) where T : Object => Load(path, typeof(T)) as T;
        public static Object Load(string path) => Load(path, typeof(Object));
        public static Object Load(string path, Type type)
        {
            if (string.IsNullOrEmpty(path)) return null;
            if (type == typeof(GameObject) || typeof(Component).IsAssignableFrom(type))
            {
                var go = UnityHost.Prefab(path);
                return type == typeof(GameObject) ? go : go != null ? go.GetComponent(type) : null;
            }
            lock (cache)
            {
                if (cache.TryGetValue((path, type), out var hit) && hit) return hit;
                var asset = Find(path, type);
                if (asset != null) { asset.objName = Path.GetFileName(path); cache[(path, type)] = asset; }
                return asset ?? (type == typeof(Object) ? UnityHost.Prefab(path) : null);
            }
        }

        static string File(string path, params string[] exts) =>
            exts.Select(e => Path.Combine(UnityHost.ResourcesPath, path + e)).FirstOrDefault(System.IO.File.Exists);

        static Object Find(string path, Type type)
        {
            if (type == typeof(Sprite) || typeof(Texture).IsAssignableFrom(type))
            {
                var tex = new Texture2D(2, 2) { objName = Path.GetFileName(path) };
                // With no image file at the path, a 2x2 texture or sprite is still returned, where
                // Unity's Resources.Load returns null for a missing asset. An untyped Load does
                // not look for images here, while Unity returns whatever asset sits at the path.
                var img = File(path, ".png", ".jpg", ".jpeg");
                if (img != null) tex.LoadImage(System.IO.File.ReadAllBytes(img));
                return type == typeof(Sprite) ? Sprite.Create(tex, new Rect(0, 0, tex.width, tex.height), new Vector2(0.5f, 0.5f)) : tex;
            }
            if (typeof(ScriptableObject).IsAssignableFrom(type))
            {
                var json = File(path, ".json");
                if (json == null) return null;
                var so = ScriptableObject.CreateInstance(type);
                JsonConvert.PopulateObject(System.IO.File.ReadAllText(json), so);
                return so;
            }
            if (type == typeof(TextAsset) || type == typeof(Object))
            {
                var f = File(path, ".xml", ".json", ".txt", ".bytes");
                return f == null ? null : new TextAsset(System.IO.File.ReadAllBytes(f));
            }
            return null;
        }
    }

    // Downloads a URL on a worker thread, counting the bytes as they come; a coroutine can yield it until done.
    public class WWW : CustomYieldInstruction
    {
        static readonly HttpClient http = new HttpClient { Timeout = TimeSpan.FromSeconds(30) };
        readonly Task<byte[]> download;
        volatile float fraction;
        public WWW(string url)
        {
            download = Download(url);
        }
        async Task<byte[]> Download(string url)
        {
            using var answer = await http.GetAsync(url, HttpCompletionOption.ResponseHeadersRead).ConfigureAwait(false);
            answer.EnsureSuccessStatusCode();
            long length = answer.Content.Headers.ContentLength ?? 0;
            using var stream = await answer.Content.ReadAsStreamAsync().ConfigureAwait(false);
            var data = new MemoryStream();
            var buffer = new byte[8192];
            int n;
            while ((n = await stream.ReadAsync(buffer, 0, buffer.Length).ConfigureAwait(false)) > 0)
            {
                data.Write(buffer, 0, n);
                if (length > 0) fraction = (float)data.Length / length;
            }
            return data.ToArray();
        }
        public override bool keepWaiting => !isDone;
        public bool isDone => download.IsCompleted;
        /// <summary>The share of the body received so far (0 while the length is unknown), 1 once done.</summary>
        public float progress => isDone ? 1f : fraction;
        /// <summary>Why the download failed (e.g. an HTTP error status), or null.</summary>
        public string error => download.IsFaulted ? download.Exception.GetBaseException().Message : null;
        public byte[] bytes => download.IsCompletedSuccessfully ? download.Result : new byte[0];
        public Texture2D texture
        {
            get { var t = new Texture2D(2, 2); t.LoadImage(bytes); return t; }
        }
    }

    // ---- components that draw or animate nothing ----
    public class Material : Object
    {
        public Color color { get; set; } = Color.white;
        public int renderQueue { get; set; }
        readonly Dictionary<string, float> values = new Dictionary<string, float>();
        readonly HashSet<string> keywords = new HashSet<string>();
        public void SetFloat(string name, float value) => values[name] = value;
        public void SetInt(string name, int value) => values[name] = value;
        public void EnableKeyword(string keyword) => keywords.Add(keyword);
        public void DisableKeyword(string keyword) => keywords.Remove(keyword);
    }

    public class Renderer : Component
    {
        Material mat;
        public Material material { get => mat ??= new Material(); set => mat = value; }
    }
    public class MeshRenderer : Renderer { }
    public class SpriteRenderer : Renderer
    {
        public Color color { get; set; } = Color.white;
        public Sprite sprite { get; set; }
    }

    // Records what was played; nothing runs.
    public class Animation : Behaviour
    {
        public string lastPlayed { get; private set; }
        public bool Play() { lastPlayed = ""; return true; }
        /// <summary>
        /// Any name gives true and nothing plays. Unity's Play returns false when there is no such
        /// clip to play.
        /// </summary>
        public bool Play(string animation) { lastPlayed = animation; return true; }
        public void Stop() { }
    }

    // Screen space equals world space here.
    public class Camera : Behaviour
    {
        public static Camera main
        {
            get
            {
                Camera first = null;
                foreach (var go in UnityHost.SceneObjects())
                {
                    if (!go.activeInHierarchy) continue;
                    var cam = go.GetComponent<Camera>();
                    if (cam == null || !cam.enabled) continue;
                    if (go.CompareTag("MainCamera")) return cam;
                    // With no enabled camera tagged MainCamera, this stub falls back to the first
                    // enabled camera. Unity's Camera.main returns null in that case.
                    first ??= cam;
                }
                return first;
            }
        }
        public Vector3 WorldToScreenPoint(Vector3 position) => position;
        public Vector3 ScreenToWorldPoint(Vector3 position) => position;
    }

    public static class RectTransformUtility
    {
        public static bool ScreenPointToWorldPointInRectangle(RectTransform rect, Vector2 screenPoint, Camera cam, out Vector3 worldPoint)
        {
            // This always succeeds and ignores cam. Unity casts a ray through the camera and
            // returns false when it misses the rectangle's plane.
            worldPoint = new Vector3(screenPoint.x, screenPoint.y, rect != null ? rect.position.z : 0f);
            return true;
        }
    }
}

namespace UnityEngine.Rendering
{
    public enum BlendMode { SrcAlpha = 5, OneMinusSrcAlpha = 10 }
}
