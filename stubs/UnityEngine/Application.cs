// Stand-in for UnityEngine.Application with RuntimePlatform, SystemLanguage and NetworkReachability (Unity engine):
// an Android build in English; its data folder is $SPADES_DATA_DIR, else ~/SpadesData. The host may set
// internetReachability to NotReachable. Quit asks the frame loop to stop; OpenURL prints the address. With
// SPADES_AD_ID=unsupported the device has no advertising id.
using System;
using System.IO;
using System.Security.Cryptography;
using System.Text;

namespace UnityEngine
{
    public enum RuntimePlatform { OSXPlayer, IPhonePlayer, Android, WebGLPlayer }

    public enum SystemLanguage { English, Turkish }

    public enum NetworkReachability { NotReachable, ReachableViaLocalAreaNetwork }

    public static class Application
    {
        public delegate void AdvertisingIdentifierCallback(string advertisingId, bool trackingEnabled, string errorMsg);

        static string createdDir;

        /// <summary>
        /// Fixed; Unity reports the device's platform and language and the build's version.
        /// </summary>
        public static RuntimePlatform platform { get { return RuntimePlatform.Android; } }
        public static SystemLanguage systemLanguage { get { return SystemLanguage.English; } }
        public static string version { get { return "1.0.0"; } }

        /// <summary>The host sets NotReachable to take the device off line.</summary>
        public static NetworkReachability internetReachability { get; set; } = NetworkReachability.ReachableViaLocalAreaNetwork;

        public static string persistentDataPath
        {
            get
            {
                string dir = Environment.GetEnvironmentVariable("SPADES_DATA_DIR");
                if (string.IsNullOrEmpty(dir))
                {
                    string home = Environment.GetFolderPath(Environment.SpecialFolder.UserProfile);
                    if (string.IsNullOrEmpty(home)) home = Environment.GetEnvironmentVariable("HOME") ?? ".";
                    dir = Path.Combine(home, "SpadesData");
                }
                if (dir != createdDir)
                {
                    Directory.CreateDirectory(dir);
                    createdDir = dir;
                }
                return dir;
            }
        }

        public static string streamingAssetsPath { get { return Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "StreamingAssets"); } }

        public static void Quit() { Engine.QuitRequested = true; }

        public static void OpenURL(string url) { Console.Out.WriteLine("OpenURL: " + url); }

        /// <summary>Answers at once with an id derived from the device id, tracking enabled; false (no answer) when
        /// SPADES_AD_ID is "unsupported".</summary>
        public static bool RequestAdvertisingIdentifierAsync(AdvertisingIdentifierCallback delegateMethod)
        {
            if (Environment.GetEnvironmentVariable("SPADES_AD_ID") == "unsupported") return false;
            byte[] hash;
            using (var md5 = MD5.Create()) hash = md5.ComputeHash(Encoding.UTF8.GetBytes("ad:" + SystemInfo.deviceUniqueIdentifier));
            delegateMethod(new Guid(hash).ToString(), true, "");
            return true;
        }
    }
}
