// Stand-ins for the plug-ins that came with the app: the push service (prints what it would send),
// the phone's photo picker (picks the file named by its Path field), the image cropper (hands the
// whole picture on), Android's runtime permissions (Granted), ES3's image saving and UnityToolbag's
// sorting layer attribute.
using System;
using System.IO;
using UnityEngine;

namespace PushPole
{
    public static class PushPole
    {
        public static string GetId() => "push-" + Environment.MachineName;
        public static void SendSimpleNotifToUser(string userId, string title, string content) =>
            Console.WriteLine("Push to " + userId + ": " + title + ": " + content);
    }
}

namespace Kakera
{
    public class PickerController : MonoBehaviour
    {
        public static PickerController instance;
        /// <summary>The image file that the user picks (set by the console).</summary>
        public string Path = "";
        void Awake() => instance = this;

        public void OnPressShowPicker()
        {
            if (!File.Exists(Path)) { Debug.Log("picker: nothing picked"); return; }
            var texture = new Texture2D(1, 1);
            texture.LoadImage(File.ReadAllBytes(Path));
            ImageCropperNamespace.ImageCropperDemo.instance.Crop(texture, System.IO.Path.GetFullPath(Path));
        }
    }
}

namespace ImageCropperNamespace
{
    public class ImageCropperDemo : MonoBehaviour
    {
        public delegate void Done(Texture picture, string path, float ratio);
        public static ImageCropperDemo instance;
        Done done;
        void Awake() => instance = this;

        public void SetDone(Done done, bool ovalSelection, int shape) => this.done = done;

        internal void Crop(Texture2D picture, string path) =>
            done?.Invoke(picture, path, picture.height == 0 ? 1 : picture.width / (float)picture.height);
    }
}

public static class AndroidRuntimePermissions
{
    public enum Permission { Denied, Granted, ShouldAsk }
    public static Permission RequestPermission(string permission) => Permission.Granted;
}

public static class ES3
{
    public static void SaveImage(Texture2D texture, string path)
    {
        Directory.CreateDirectory(System.IO.Path.GetDirectoryName(path));
        File.WriteAllBytes(path, texture.EncodeToPNG());
        Console.WriteLine("saved " + path);
    }
}

namespace UnityToolbag
{
    [AttributeUsage(AttributeTargets.Field)]
    public class SortingLayerAttribute : Attribute { }
}
