// Stand-in for the Unity engine: UI (Text, InputField, RawImage, Button), events and the event
// system, web requests over real HTTP (a plain path or file:// reads the file), the Android
// bridge (prints its calls) and XR settings (keep their state).
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Reflection;
using UnityEngine.EventSystems;
using UnityEngine.Events;

namespace UnityEngine.Events
{
    public delegate void UnityAction();

    /// <summary>A listener saved with the scene: a target, a method and its argument.</summary>
    [Serializable]
    public class PersistentCall
    {
        public Object target;
        public string method;
        public string argument;
    }

    [Serializable]
    public class UnityEvent
    {
        public List<PersistentCall> calls = new List<PersistentCall>();
        readonly List<UnityAction> listeners = new List<UnityAction>();

        public void AddListener(UnityAction action) => listeners.Add(action);
        public void AddPersistentListener(Object target, string method, string argument = null) =>
            calls.Add(new PersistentCall { target = target, method = method, argument = argument });

        public void Invoke()
        {
            foreach (var call in calls.ToArray())
            {
                if (!call.target) continue;
                var m = call.target.GetType().GetMethods(BindingFlags.Instance | BindingFlags.Public)
                    .First(x => x.Name == call.method && x.GetParameters().Length == (call.argument == null ? 0 : 1));
                var args = call.argument == null ? new object[0] : new[] { Convert.ChangeType(call.argument, m.GetParameters()[0].ParameterType) };
                try { m.Invoke(call.target, args); }
                catch (TargetInvocationException e) { Debug.Log(e.InnerException); }
            }
            foreach (var l in listeners.ToArray()) l();
        }
    }
}

namespace UnityEngine.EventSystems
{
    public class BaseEventData { }
    public class PointerEventData : BaseEventData { public PointerEventData(EventSystem system) { } }

    public class EventSystem : MonoBehaviour
    {
        public static EventSystem current;
        public GameObject currentSelectedGameObject { get; private set; }
        void Awake() => current = this;
        public void SetSelectedGameObject(GameObject selected, BaseEventData data) => currentSelectedGameObject = selected;
    }
}

namespace UnityEngine.UI
{
    /// <summary>
    /// The dirty calls and OnPopulateMesh have empty bodies and nothing calls them, so no mesh is
    /// ever rebuilt, unlike Unity's UI, which rebuilds on dirty marks.
    /// </summary>
    public class VertexHelper { public void Clear() { } }

    public abstract class Graphic : MonoBehaviour
    {
        public virtual void SetMaterialDirty() { }
        public virtual void SetVerticesDirty() { }
        protected virtual void OnPopulateMesh(VertexHelper vh) { }
    }

    public class Text : Graphic
    {
        [SerializeField] string shown = "";
        public string text { get => shown; set => Shown.Set(this, ref shown, value); }
    }

    public class RawImage : Graphic { public Texture texture; }

    public class InputField : MonoBehaviour
    {
        [SerializeField] string shown = "";
        public string text { get => shown; set => Shown.Set(this, ref shown, value ?? ""); }
        /// <summary>
        /// Focus is set by Select, ActivateInputField or a click but never cleared, unlike Unity,
        /// where a field loses focus when it is deselected.
        /// </summary>
        public bool isFocused { get; private set; }
        public void Select() => isFocused = true;
        public void ActivateInputField() => isFocused = true;
        public void OnPointerClick(PointerEventData data) => isFocused = true;
    }

    public class Button : MonoBehaviour
    {
        [Serializable] public class ButtonClickedEvent : UnityEvent { }
        /// <summary>
        /// Nothing in the stub's pointer handling invokes onClick, so a host must call its Invoke
        /// itself, unlike Unity, whose event system fires it on a click.
        /// </summary>
        public ButtonClickedEvent onClick = new ButtonClickedEvent();
    }
}

namespace UnityEngine.SceneManagement
{
    /// <summary>The host registers its scenes here; Application.LoadLevel loads them.</summary>
    public static class SceneManager
    {
        public static void Register(string name, Action build) => Player.RegisterScene(name, build);
    }
}

namespace UnityEngine.XR
{
    public static class XRSettings
    {
        public static bool enabled { get; set; }
        public static string loadedDeviceName { get; private set; } = "";
        /// <summary>
        /// The device name is stored at once, unlike Unity, which loads the device at the end of
        /// the frame.
        /// </summary>
        public static void LoadDeviceByName(string name) => loadedDeviceName = name;
    }
}

namespace UnityEngine
{
    public class WWWForm
    {
        internal readonly List<KeyValuePair<string, string>> fields = new List<KeyValuePair<string, string>>();
        public void AddField(string name, string value) => fields.Add(new KeyValuePair<string, string>(name, value ?? ""));
    }

    /// <summary>Prints the calls it gets; startActivity shows the intent's calls. The phone's public
    /// folders (Environment.getExternalStoragePublicDirectory) stand as folders in persistentDataPath.</summary>
    public class AndroidJavaObject
    {
        internal readonly string className;
        string folder;
        readonly List<string> calls = new List<string>();
        /// <summary>
        /// The constructor ignores its arguments, and no call ever reaches Java.
        /// </summary>
        public AndroidJavaObject(string className, params object[] args) { this.className = className; }

        string Record(string method, object[] args)
        {
            var line = className + "." + method + "(" + string.Join(", ", args.Select(a => a is AndroidJavaObject o ? o.Describe() : Convert.ToString(a))) + ")";
            calls.Add(line);
            Console.WriteLine("Android: " + line);
            return line;
        }
        string Describe() => calls.Count == 0 ? className : className + " {" + string.Join("; ", calls) + "}";

        public void Call(string method, params object[] args) => Record(method, args);
        public T Call<T>(string method, params object[] args)
        {
            var line = Record(method, args);
            if (method == "getAbsolutePath" && folder != null) return (T)(object)folder;
            // Results are invented: a string result is the text of the recorded call, an object
            // result is a new recorder, and other types give their default.
            return typeof(T) == typeof(AndroidJavaObject) ? (T)(object)this : Result<T>(line);
        }
        public T CallStatic<T>(string method, params object[] args)
        {
            var line = Record(method, args);
            if (method != "getExternalStoragePublicDirectory") return Result<T>(line);
            return (T)(object)new AndroidJavaObject("java.io.File") { folder = Path.Combine(Application.persistentDataPath, Convert.ToString(args[0])) };
        }
        public T GetStatic<T>(string field) => Result<T>(field.StartsWith("DIRECTORY_") ? field.Substring(10) : className + "." + field);

        static T Result<T>(string line) =>
            typeof(T) == typeof(string) ? (T)(object)line : typeof(T) == typeof(AndroidJavaObject) ? (T)(object)new AndroidJavaObject(line) : default;
    }

    public class AndroidJavaClass : AndroidJavaObject
    {
        public AndroidJavaClass(string className) : base(className) { }
    }
}

namespace UnityEngine.Networking
{
    public class UnityWebRequestAsyncOperation : AsyncOperation
    {
        internal UnityWebRequest request;
        public override bool isDone { get => request.done; }
    }

    public class DownloadHandler
    {
        public byte[] data { get; internal set; } = new byte[0];
        public string text => System.Text.Encoding.UTF8.GetString(data);
    }

    public class DownloadHandlerTexture : DownloadHandler
    {
        Texture2D loaded;
        public Texture2D texture
        {
            get
            {
                if (loaded == null) { loaded = new Texture2D(1, 1); loaded.LoadImage(data); }
                return loaded;
            }
        }
    }

    public static class UnityWebRequestTexture
    {
        public static UnityWebRequest GetTexture(string uri) => new UnityWebRequest(uri, HttpMethod.Get, null) { downloadHandler = new DownloadHandlerTexture() };
    }

    public class UnityWebRequest : IDisposable
    {
        /// <summary>
        /// Requests time out after 20 seconds, unlike Unity, whose default timeout of zero means no
        /// limit.
        /// </summary>
        static readonly HttpClient client = new HttpClient { Timeout = TimeSpan.FromSeconds(20) };
        readonly string url;
        readonly HttpMethod method;
        readonly HttpContent content;
        internal volatile bool done;

        public DownloadHandler downloadHandler { get; set; } = new DownloadHandler();
        public string error { get; private set; }
        public bool isNetworkError { get; private set; }
        public bool isHttpError { get; private set; }

        internal UnityWebRequest(string url, HttpMethod method, HttpContent content)
        {
            this.url = url;
            this.method = method;
            this.content = content;
        }

        public static UnityWebRequest Post(string url, WWWForm form) =>
            new UnityWebRequest(url, HttpMethod.Post, new FormUrlEncodedContent(form.fields));

        public UnityWebRequestAsyncOperation SendWebRequest()
        {
            Player.requests++;
            System.Threading.Tasks.Task.Run(Send).ContinueWith(_ => { done = true; Player.requests--; });
            return new UnityWebRequestAsyncOperation { request = this };
        }

        async System.Threading.Tasks.Task Send()
        {
            try
            {
                if (!url.Contains("://") || url.StartsWith("file://"))
                {
                    var path = url.StartsWith("file://") ? new Uri(url).LocalPath : url;
                    if (!File.Exists(path)) { isHttpError = true; error = "HTTP/1.1 404 Not Found"; return; }
                    downloadHandler.data = File.ReadAllBytes(path);
                    return;
                }
                using var response = await client.SendAsync(new HttpRequestMessage(method, url) { Content = content });
                downloadHandler.data = await response.Content.ReadAsByteArrayAsync();
                if (!response.IsSuccessStatusCode) { isHttpError = true; error = "HTTP/1.1 " + (int)response.StatusCode + " " + response.ReasonPhrase; }
            }
            catch (Exception e)
            {
                isNetworkError = true;
                error = "Cannot connect to destination host: " + e.Message;
            }
        }

        /// <summary>
        /// Dispose does nothing, unlike Unity, which frees the request's native resources.
        /// </summary>
        public void Dispose() { }
    }
}
