// Stand-in for UnityEngine.SystemInfo (Unity engine): the device id is a GUID made once and kept in a file under
// Application.persistentDataPath, so it stays the same from one start to the next.
using System;
using System.Collections.Generic;
using System.IO;

namespace UnityEngine
{
    public static class SystemInfo
    {
        static readonly Dictionary<string, string> ids = new Dictionary<string, string>();

        public static string deviceUniqueIdentifier
        {
            get
            {
                string file = Path.Combine(Application.persistentDataPath, "device_id");
                lock (ids)
                {
                    if (ids.TryGetValue(file, out string id)) return id;
                    id = File.Exists(file) ? File.ReadAllText(file).Trim() : "";
                    if (id.Length == 0)
                    {
                        id = Guid.NewGuid().ToString("N");
                        File.WriteAllText(file, id);
                    }
                    ids[file] = id;
                    return id;
                }
            }
        }

        public static string deviceModel { get { return "Stand-in device"; } }
        public static string operatingSystem { get { return "Android OS (stand-in on " + Environment.OSVersion + ")"; } }
        public static int systemMemorySize { get { return 4096; } }
    }
}
