// Stand-in for the Unity engine: input, application, preferences, resources, camera, renderers
// (no drawing: each change of a shown text is printed with its object's path), audio, textures.
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Runtime.InteropServices;
using Newtonsoft.Json;

namespace UnityEngine
{
    public enum RuntimePlatform { OSXEditor, OSXPlayer, WindowsPlayer, WindowsEditor, Android, LinuxPlayer }
    public enum KeyCode { None, C, LeftShift, Escape }
    public enum ScreenOrientation { Portrait, LandscapeLeft }
    public enum StereoTargetEyeMask { None, Left, Right, Both }

    public struct Touch { public Vector2 position; }

    public static class Input
    {
        internal static bool down, held, up, over;
        internal static GameObject pressed;
        internal static Vector3 mouse;
        internal static readonly List<Vector2> touches = new List<Vector2>();
        internal static readonly HashSet<KeyCode> keys = new HashSet<KeyCode>();

        public static Vector3 mousePosition => mouse;
        /// <summary>
        /// Only button 0 is ever reported, so other buttons always read false, unlike Unity, which
        /// tracks the right and middle buttons too.
        /// </summary>
        public static bool GetMouseButtonDown(int button) => button == 0 && down;
        public static bool GetMouseButton(int button) => button == 0 && held;
        public static bool GetMouseButtonUp(int button) => button == 0 && up;
        public static int touchCount => touches.Count;
        public static Touch GetTouch(int index) => new Touch { position = touches[index] };
        /// <summary>
        /// GetKeyDown and GetKey read the same set, which EndFrame empties, so keys given to
        /// HoldKeys count as both pressed and held for exactly one frame; Unity gives GetKeyDown on
        /// the first frame only and GetKey for as long as the key is down.
        /// </summary>
        public static bool GetKeyDown(KeyCode key) => keys.Contains(key);
        public static bool GetKey(KeyCode key) => keys.Contains(key);

        /// <summary>Puts a finger down on an object (its screen point), moves it, lifts it.</summary>
        public static void Press(GameObject target)
        {
            pressed = target;
            mouse = Camera.main.WorldToScreenPoint(target.transform.position);
            down = held = over = true;
        }
        public static void MoveTo(Vector3 screen) => mouse = screen;
        public static void Lift() { held = false; up = true; }
        public static void SetTouches(IEnumerable<Vector2> points) { touches.Clear(); touches.AddRange(points); }
        public static void HoldKeys(IEnumerable<KeyCode> held) { keys.Clear(); keys.UnionWith(held); }

        static void Send(string message)
        {
            foreach (var b in pressed.components.OfType<MonoBehaviour>().ToArray())
                if (b.enabled) Player.Call(b, message);
        }

        static bool Over(GameObject g)
        {
            var p = Camera.main.ScreenToWorldPoint(mouse) - g.transform.position;
            var box = g.GetComponent<BoxCollider>();
            var half = Vector3.Scale(box ? box.size : Vector3.one, g.transform.lossyScale) / 2;
            return Math.Abs(p.x) <= Math.Abs(half.x) && Math.Abs(p.y) <= Math.Abs(half.y);
        }

        internal static void SendPointer()
        {
            if (pressed == null) return;
            if (!pressed) { pressed = null; return; }
            if (down) Send("OnMouseDown");
            else if (held)
            {
                Send("OnMouseDrag");
                bool now = Over(pressed);
                if (over && !now) Send("OnMouseExit");
                over = now;
            }
            if (up) { Send("OnMouseUp"); pressed = null; }
        }

        internal static void EndFrame() { down = up = false; keys.Clear(); }
    }

    public static class Screen
    {
        /// <summary>
        /// The screen is a fixed 480 by 800 pixels, unlike Unity, which reports the real window or
        /// display size.
        /// </summary>
        public static int width => 480;
        public static int height => 800;
        public static ScreenOrientation orientation { get; set; }
    }

    public static class SystemInfo
    {
        public static string deviceModel => "PC";
        public static string deviceName => Environment.MachineName;
        public static string operatingSystem => RuntimeInformation.OSDescription;
    }

    public static class Application
    {
        /// <summary>
        /// The version is fixed at "1.0", unlike Unity, which returns the version set in the
        /// project's player settings.
        /// </summary>
        public static string version => "1.0";
        /// <summary>The machine's, unless the host names another.</summary>
        public static RuntimePlatform platform { get; set; } =
            OperatingSystem.IsWindows() ? RuntimePlatform.WindowsPlayer : OperatingSystem.IsMacOS() ? RuntimePlatform.OSXPlayer : RuntimePlatform.LinuxPlayer;
        public static bool isEditor => false;
        public static bool isPlaying => true;
        /// <summary>Named by the host.</summary>
        public static string persistentDataPath { get; set; } = Path.Combine(Path.GetTempPath(), "familytree");
        /// <summary>
        /// The URL is printed, not opened, unlike Unity, which hands it to the system browser.
        /// </summary>
        public static void OpenURL(string url) => Console.WriteLine("OpenURL " + url);
        public static void LoadLevel(string name) => Player.LoadLevel(name);
        public static string loadedLevelName => Player.level;
    }

    public static class PlayerPrefs
    {
        static Dictionary<string, object> values;
        static string loadedFrom;

        static string File => Path.Combine(Application.persistentDataPath, "PlayerPrefs.json");
        static Dictionary<string, object> Values
        {
            get
            {
                if (loadedFrom != File)
                {
                    loadedFrom = File;
                    values = System.IO.File.Exists(File) ? JsonConvert.DeserializeObject<Dictionary<string, object>>(System.IO.File.ReadAllText(File)) : new Dictionary<string, object>();
                }
                return values;
            }
        }
        /// <summary>
        /// Every Set writes the whole JSON file at once, unlike Unity, which keeps changes in
        /// memory until Save or quit; moving persistentDataPath makes Values reload from the new
        /// folder.
        /// </summary>
        static void Set(string key, object value)
        {
            Values[key] = value;
            Directory.CreateDirectory(Application.persistentDataPath);
            System.IO.File.WriteAllText(File, JsonConvert.SerializeObject(values));
        }
        public static string GetString(string key, string fallback = "") => Values.TryGetValue(key, out var v) ? Convert.ToString(v) : fallback;
        public static int GetInt(string key, int fallback = 0) => Values.TryGetValue(key, out var v) ? Convert.ToInt32(v) : fallback;
        public static void SetString(string key, string value) => Set(key, value);
        public static void SetInt(string key, int value) => Set(key, value);
    }

    /// <summary>Reads src/Resources (copied beside the build) by path without extension.</summary>
    public static class Resources
    {
        static readonly Dictionary<string, Object> loaded = new Dictionary<string, Object>();

        public static void Register(string path, GameObject prefab)
        {
            Player.MakeAsset(prefab);
            loaded[path] = prefab;
        }
        public static Object Load(string path) => Load(path, typeof(Object));
        public static T Load<T>(string path) where T : Object => Load(path, typeof(T)) as T;

        static Object Load(string path, Type type)
        {
            if (loaded.TryGetValue(path, out var prefab)) return prefab;
            string key = path + (type == typeof(Sprite) ? "#sprite" : "");
            if (loaded.TryGetValue(key, out var o)) return o;
            var dir = Path.Combine(AppContext.BaseDirectory, "Resources", Path.GetDirectoryName(path) ?? "");
            var file = Directory.Exists(dir) ? Directory.GetFiles(dir, Path.GetFileName(path) + ".*").FirstOrDefault() : null;
            if (file == null) return null;
            var bytes = System.IO.File.ReadAllBytes(file);
            switch (Path.GetExtension(file))
            {
                case ".png":
                    var texture = new Texture2D(1, 1);
                    texture.LoadImage(bytes);
                    o = type == typeof(Sprite) ? new Sprite { texture = texture } : (Object)texture;
                    break;
                case ".wav":
                    // Unity decodes the clip, but here the length in seconds is the bytes after a
                    // 44-byte header divided by the byte rate at offset 28; for example, 88244
                    // bytes at a rate of 88200 give 1 second.
                    o = new AudioClip { length = bytes.Length > 44 ? (bytes.Length - 44) / (float)Math.Max(1, BitConverter.ToInt32(bytes, 28)) : 0 };
                    break;
                default:
                    o = new TextAsset { text = System.Text.Encoding.UTF8.GetString(bytes) };
                    break;
            }
            o.name = Path.GetFileName(path);
            return loaded[key] = o;
        }
    }

    public class TextAsset : Object { public string text; }
    public class AudioClip : Object { public float length; }
    public class Sprite : Object { public Texture2D texture; }
    public class Material { public Texture mainTexture; public Color color = Color.white; }

    public class Texture : Object
    {
        public int width, height;
    }

    public class Texture2D : Texture
    {
        internal byte[] data;
        public Texture2D(int width, int height) { this.width = width; this.height = height; }

        /// <summary>Keeps the bytes and reads a PNG's size from its header.</summary>
        public bool LoadImage(byte[] bytes)
        {
            data = bytes;
            // Only a PNG header is read and no pixels are decoded; other formats such as JPEG
            // return false and keep the old size, unlike Unity, which decodes both.
            if (bytes.Length < 24 || bytes[1] != 'P') return false;
            width = bytes[16] << 24 | bytes[17] << 16 | bytes[18] << 8 | bytes[19];
            height = bytes[20] << 24 | bytes[21] << 16 | bytes[22] << 8 | bytes[23];
            return true;
        }

        /// <summary>The PNG it was loaded from, else a blank PNG of its size.</summary>
        public byte[] EncodeToPNG()
        {
            // Unity encodes the texture's current pixels, but here the loaded bytes come back
            // unchanged, or else the image is a blank one whose rows are all zero bytes.
            if (data != null) return data;
            var png = new MemoryStream();
            png.Write(new byte[] { 137, 80, 78, 71, 13, 10, 26, 10 });
            var header = new MemoryStream();
            header.Write(BigEndian((uint)width));
            header.Write(BigEndian((uint)height));
            header.Write(new byte[] { 8, 6, 0, 0, 0 });
            Chunk(png, "IHDR", header.ToArray());
            var pixels = new MemoryStream();
            using (var z = new ZLibStream(pixels, CompressionLevel.Optimal, true))
                for (int y = 0; y < height; y++) z.Write(new byte[1 + width * 4]);
            Chunk(png, "IDAT", pixels.ToArray());
            Chunk(png, "IEND", new byte[0]);
            return png.ToArray();
        }

        static void Chunk(Stream s, string type, byte[] body)
        {
            var typed = System.Text.Encoding.ASCII.GetBytes(type).Concat(body).ToArray();
            uint crc = 0xFFFFFFFF;
            foreach (var b in typed)
            {
                crc ^= b;
                for (int k = 0; k < 8; k++) crc = (crc & 1) != 0 ? 0xEDB88320 ^ (crc >> 1) : crc >> 1;
            }
            crc ^= 0xFFFFFFFF;
            s.Write(BigEndian((uint)body.Length));
            s.Write(typed);
            s.Write(BigEndian(crc));
        }

        static byte[] BigEndian(uint v) => new[] { (byte)(v >> 24), (byte)(v >> 16), (byte)(v >> 8), (byte)v };
    }

    public static class ScreenCapture
    {
        /// <summary>
        /// Nothing is rendered: the texture is blank at screen size times superSize, unlike Unity,
        /// which captures the drawn frame.
        /// </summary>
        public static Texture2D CaptureScreenshotAsTexture(int superSize) =>
            new Texture2D(Screen.width * Math.Max(1, superSize), Screen.height * Math.Max(1, superSize));
    }

    public class Camera : Behaviour
    {
        public float orthographicSize = 5;
        public StereoTargetEyeMask stereoTargetEye = StereoTargetEyeMask.None;
        public int pixelWidth => Screen.width;
        public int pixelHeight => Screen.height;
        public static Camera main => GameObject.FindGameObjectsWithTag("MainCamera").Select(g => g.GetComponent<Camera>()).FirstOrDefault(c => c && c.enabled);
        public static Camera[] allCameras => (Camera[])FindObjectsOfType(typeof(Camera));

        /// <summary>
        /// Every camera maps points as orthographic, unlike Unity, which also handles perspective;
        /// with a size of 5 and a height of 800, one pixel is 0.0125 units, and screen point (240,
        /// 400) lands on the camera's own x and y.
        /// </summary>
        float UnitsPerPixel => 2 * orthographicSize / pixelHeight;
        public Vector3 ScreenToWorldPoint(Vector3 p) => new Vector3(
            transform.position.x + (p.x - pixelWidth / 2f) * UnitsPerPixel, transform.position.y + (p.y - pixelHeight / 2f) * UnitsPerPixel, transform.position.z + p.z);
        public Vector3 WorldToScreenPoint(Vector3 p) => new Vector3(
            (p.x - transform.position.x) / UnitsPerPixel + pixelWidth / 2f, (p.y - transform.position.y) / UnitsPerPixel + pixelHeight / 2f, p.z - transform.position.z);
    }

    public class Canvas : Behaviour { }
    public class Animator : Behaviour { }

    public class AudioSource : Behaviour
    {
        public AudioClip clip;
        public bool mute;
        public float volume = 1, spatialBlend;
        public bool isPlaying { get; private set; }
        /// <summary>
        /// Play only sets isPlaying and makes no sound, and isPlaying never turns false when the
        /// clip would end, unlike Unity.
        /// </summary>
        public void Play() => isPlaying = clip;
    }

    public class Collider : Component
    {
        [SerializeField] bool isEnabled = true;
        public bool enabled { get => isEnabled; set => isEnabled = value; }
    }

    public class BoxCollider : Collider
    {
        public Vector3 size = Vector3.one, center;
    }

    public class Renderer : Component
    {
        [SerializeField] bool isEnabled = true;
        Material ownMaterial;
        public bool enabled { get => isEnabled; set => isEnabled = value; }
        public int sortingLayerID, sortingOrder;
        public Material material { get => ownMaterial ??= new Material(); set => ownMaterial = value; }
        public Material[] materials => new[] { material };
        public bool isVisible => enabled && gameObject.activeInHierarchy;

        public Bounds bounds
        {
            get
            {
                // Unity measures the mesh, but here bounds come from the lossy scale alone, and
                // for a TextMesh x is widened by 0.1 per character of the longest line.
                var size = transform.lossyScale;
                var text = GetComponent<TextMesh>();
                if (text != null && text.text != null)
                    size.x *= 0.1f * text.text.Split('\n').Max(l => l.Length);
                return new Bounds { center = transform.position, extents = size / 2 };
            }
        }
    }

    public class MeshRenderer : Renderer { }

    public class SpriteRenderer : Renderer
    {
        public Sprite sprite;
        public Color color = Color.white;
    }

    public class LineRenderer : Renderer
    {
        Vector3[] points = new Vector3[0];
        public int positionCount { get => points.Length; set => Array.Resize(ref points, value); }
        public void SetPosition(int index, Vector3 p) => points[index] = p;
        public void SetPositions(Vector3[] ps) { for (int i = 0; i < ps.Length && i < points.Length; i++) points[i] = ps[i]; }
        public void SetVertexCount(int count) => positionCount = count;
    }

    public class TextMesh : Component
    {
        [SerializeField] string shown = "";
        public Color color = Color.white;
        public string text { get => shown; set => Shown.Set(this, ref shown, value); }
    }

    /// <summary>Prints each change of a shown text with its object's path.</summary>
    public static class Shown
    {
        public static void Set(Component c, ref string field, string value)
        {
            if (field == value) return;
            field = value;
            if (c.gameObject.activeInHierarchy) Console.WriteLine(c.gameObject.Path + ": " + value);
        }
    }
}
