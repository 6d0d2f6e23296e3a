// Stand-in for UnityEngine.Resources (Unity engine): a TextAsset is read from the files under the "Resources"
// folder next to the program (the build copies src/Assets/Resources there), matched with any extension; art
// (Sprite, Texture2D, AudioClip) is a blank object; a prefab is a blank placeholder GameObject named after the path
// carrying the component named like it (or like it + "Controller": the scene prefabs), tagged "Scene" for a scene;
// Load<T> of a component type makes a placeholder carrying T and returns T. Loaded assets are kept per path and type.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    public static class Resources
    {
        static readonly Dictionary<string, Object> cache = new Dictionary<string, Object>();
        static readonly Dictionary<string, Type> componentTypes = new Dictionary<string, Type>();
        static int indexedAssemblies;

        public static Object Load(string path) { return Load(path, typeof(GameObject)); }

        public static T Load<T>(string path) where T : Object { return Load(path, typeof(T)) as T; }

        public static Object Load(string path, Type systemTypeInstance)
        {
            if (systemTypeInstance == typeof(Object)) systemTypeInstance = typeof(GameObject);
            string key = systemTypeInstance.FullName + ":" + path;
            lock (cache)
                if (cache.TryGetValue(key, out var found) && found != null) return found;
            var asset = Create(path, systemTypeInstance);
            if (asset != null)
                lock (cache) cache[key] = asset;
            return asset;
        }

        public static void UnloadUnusedAssets() { }

        static Object Create(string path, Type type)
        {
            string name = path.Split('/').Last();
            if (type == typeof(TextAsset)) return ReadText(path);
            if (type == typeof(GameObject)) return Prefab(name, ComponentType(name));
            if (typeof(Component).IsAssignableFrom(type))
            {
                var component = type.IsAbstract || typeof(Transform).IsAssignableFrom(type) ? ComponentType(name) : type;
                return Prefab(name, component != null && type.IsAssignableFrom(component) ? component : null).GetComponent(type);
            }
            return Blank(type, name);
        }

        static GameObject Prefab(string name, Type component)
        {
            return Placeholders.Prefab(name, component, name.EndsWith("Scene", StringComparison.Ordinal) ? "Scene" : null);
        }

        /// <summary>A blank asset of the type (a sprite, texture, sound, scriptable object), or null for an abstract type.</summary>
        internal static Object Blank(Type type, string name)
        {
            if (type.IsAbstract || !typeof(Object).IsAssignableFrom(type)) return null;
            var asset = typeof(ScriptableObject).IsAssignableFrom(type) ? ScriptableObject.CreateInstance(type) : (Object)Activator.CreateInstance(type, true);
            asset.name = name;
            return asset;
        }

        static TextAsset ReadText(string path)
        {
            string root = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Resources");
            string dir = Path.Combine(root, Path.GetDirectoryName(path) ?? "");
            string file = Path.GetFileName(path);
            if (!Directory.Exists(dir) || file.Length == 0) return null;
            var match = Directory.GetFiles(dir, file + "*")
                .Where(f => Path.GetFileName(f) == file || Path.GetFileNameWithoutExtension(f) == file)
                .OrderBy(f => f, StringComparer.Ordinal)
                .FirstOrDefault();
            return match == null ? null : new TextAsset(File.ReadAllBytes(match)) { name = file };
        }

        // the component type named like the prefab, else like the prefab + "Controller"; the game's own types first
        static Type ComponentType(string name)
        {
            lock (componentTypes)
            {
                var assemblies = AppDomain.CurrentDomain.GetAssemblies();
                if (assemblies.Length != indexedAssemblies)
                {
                    indexedAssemblies = assemblies.Length;
                    componentTypes.Clear();
                    var stubs = typeof(Object).Assembly;
                    var users = assemblies.Where(a => a != stubs && !a.IsDynamic && a.GetReferencedAssemblies().Any(r => r.Name == stubs.GetName().Name));
                    foreach (var assembly in new[] { stubs }.Concat(users))
                        foreach (var t in Types(assembly))
                            if (typeof(Component).IsAssignableFrom(t) && !t.IsAbstract && !t.IsGenericTypeDefinition)
                                componentTypes[t.Name] = t;
                }
                if (componentTypes.TryGetValue(name, out var type) || componentTypes.TryGetValue(name + "Controller", out type)) return type;
                return null;
            }
        }

        static IEnumerable<Type> Types(Assembly assembly)
        {
            try { return assembly.GetTypes(); }
            catch (ReflectionTypeLoadException e) { return e.Types.Where(t => t != null); }
        }
    }
}
