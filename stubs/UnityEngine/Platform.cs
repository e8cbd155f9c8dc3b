// Stand-in for Unity's platform services (Unity engine): Application, Screen, SystemInfo, Input, Social, Android bridge (a desktop player).
using System;
using System.Runtime.InteropServices;
using System.Security.Cryptography;
using System.Text;
using UnityEngine.SocialPlatforms;

namespace UnityEngine
{
    public enum RuntimePlatform { OSXEditor = 0, WindowsPlayer = 2, WindowsEditor = 7, IPhonePlayer = 8, Android = 11, LinuxPlayer = 13, WebGLPlayer = 17 }
    public enum NetworkReachability { NotReachable, ReachableViaLocalAreaNetwork }

    public static class Application
    {
        public static RuntimePlatform platform => RuntimePlatform.LinuxPlayer;
        public static bool isEditor => false;
        public static bool isPlaying => true;
        public static string version => UnityHost.Version;
        public static string persistentDataPath => UnityHost.PersistentDataPath;
        public static NetworkReachability internetReachability => NetworkReachability.ReachableViaLocalAreaNetwork;
        public static bool runInBackground { get; set; }
        public static void OpenURL(string url) { }
        public static void Quit() => UnityHost.QuitRequested = true;
    }

    public static class SleepTimeout
    {
        public const int NeverSleep = -1;
    }

    public static class Screen
    {
        public static int width { get; set; } = 1280;
        public static int height { get; set; } = 720;
        public static float dpi => 160f;
        public static int sleepTimeout { get; set; }
    }

    public static class SystemInfo
    {
        static string id;
        // Stable per machine and user: a hash of both names.
        public static string deviceUniqueIdentifier => id ??= Convert.ToHexString(
            SHA1.HashData(Encoding.UTF8.GetBytes(Environment.MachineName + "/" + Environment.UserName))).ToLowerInvariant();
        public static string operatingSystem => RuntimeInformation.OSDescription;
    }

    public enum TouchPhase { Began, Ended, Canceled }
    public struct Touch
    {
        public Vector2 position { get; set; }
        public TouchPhase phase { get; set; }
    }

    // No pointer here: the Player drives the UI through typed commands.
    // The pointer is the host's (mouse button 0): pressed, moved and released between frames; Down and Up hold during
    // the frame after the change, as Unity reports them. No touches.
    public static class Input
    {
        static bool held;
        static int downFrame = -1, upFrame = -1;
        public static Vector3 mousePosition { get; private set; }
        public static Touch[] touches => new Touch[0];
        public static bool GetMouseButton(int button) => button == 0 && held;
        public static bool GetMouseButtonDown(int button) => button == 0 && Time.frameCount == downFrame;
        public static bool GetMouseButtonUp(int button) => button == 0 && Time.frameCount == upFrame;
        public static void Press(Vector3 at) { mousePosition = at; held = true; downFrame = Time.frameCount + 1; }
        public static void MoveTo(Vector3 at) => mousePosition = at;
        public static void Release() { held = false; upFrame = Time.frameCount + 1; }
    }

    public static class Social
    {
        public static ILocalUser localUser { get; } = new LocalUser();
        sealed class LocalUser : ILocalUser
        {
            public string userName => "";
            public string id => "";
            public bool underage => false;
            // No platform sign-in here: the answer is always "not signed in".
            public void Authenticate(Action<bool> callback) => UnityHost.Post(() => callback?.Invoke(false));
        }
    }

    // The Android bridge answers every call with a default: null for values, a blank Java object for objects, so chained calls never throw.
    public class AndroidJavaObject : IDisposable
    {
        public AndroidJavaObject(string className, params object[] args) { }
        static T Answer<T>() => typeof(T) == typeof(AndroidJavaObject) ? (T)(object)new AndroidJavaObject("") : default;
        public T Call<T>(string methodName, params object[] args) => Answer<T>();
        public T GetStatic<T>(string fieldName) => Answer<T>();
        public T CallStatic<T>(string methodName, params object[] args) => Answer<T>();
        public void Dispose() { }
    }
    public class AndroidJavaClass : AndroidJavaObject
    {
        public AndroidJavaClass(string className) : base(className) { }
    }
}

namespace UnityEngine.SocialPlatforms
{
    public interface ILocalUser
    {
        string userName { get; }
        string id { get; }
        bool underage { get; }
        void Authenticate(Action<bool> callback);
    }
}
