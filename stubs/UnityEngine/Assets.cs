// Stand-in for UnityEngine.TextAsset, AudioClip, AudioSource and AssetBundle (Unity engine): a text asset holds the
// bytes of its file; sound is silent; an asset bundle serves a blank sprite for every name (art is not here).
using System.Collections.Generic;
using System.Text;

namespace UnityEngine
{
    public class TextAsset : Object
    {
        TextAsset() : this(new byte[0]) { }

        internal TextAsset(byte[] bytes) { this.bytes = bytes; }

        public byte[] bytes { get; }

        public string text
        {
            get
            {
                var b = bytes;
                bool bom = b.Length >= 3 && b[0] == 0xEF && b[1] == 0xBB && b[2] == 0xBF;
                return bom ? Encoding.UTF8.GetString(b, 3, b.Length - 3) : Encoding.UTF8.GetString(b);
            }
        }
    }

    public class AudioClip : Object { }

    public class AudioSource : Behaviour
    {
        public static void PlayClipAtPoint(AudioClip clip, Vector3 position, float volume) { }
    }

    public class AssetBundle : Object
    {
        readonly Dictionary<string, Object> assets = new Dictionary<string, Object>();

        public static AssetBundle LoadFromFile(string path)
        {
            return new AssetBundle { name = System.IO.Path.GetFileName(path) };
        }

        public bool Contains(string name) { return true; }

        public T LoadAsset<T>(string name) where T : Object
        {
            lock (assets)
            {
                string key = typeof(T).FullName + ":" + name;
                if (!assets.TryGetValue(key, out var asset) || asset == null)
                    assets[key] = asset = Resources.Blank(typeof(T) == typeof(Object) ? typeof(Sprite) : typeof(T), name);
                return asset as T;
            }
        }
    }
}
