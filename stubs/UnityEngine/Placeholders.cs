// Part of the Unity engine stand-in: scenes and prefabs are not written, so objects that a prefab or scene would
// hold are blank placeholders. A component added to a placeholder gets, for each serialized field left empty
// (public or [SerializeField], of a UnityEngine.Object type), a blank object of that type (an array, or a list of sprites: five); a field that names a
// prefab or template gets a blank prefab (not live), the others a blank child (so does a container or an input panel
// named like a prefab, which the code uses in place: AvatarPanel.avatarContainerPrefab, NickInputPrefab); a field whose
// type is a prefab that the code loads by name stays empty (MenuSceneController.offerPanel). Instantiate of a placeholder
// makes a new one of the same make; of any other object, a copy of its components' fields.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Text.RegularExpressions;

namespace UnityEngine
{
    internal static class Placeholders
    {
        const int MaxDepth = 4;
        static readonly Regex PrefabName = new Regex("^(?!.*(container|input)).*(prefab|template|^pf|pf$|resource|cell$|item$|page$)", RegexOptions.IgnoreCase);
        [ThreadStatic] static Stack<Component> building;

        /// <summary>Adds a component; Awake/OnEnable follow when the object is live and active.</summary>
        internal static Component Add(GameObject go, Type type, bool wake)
        {
            var c = (Component)Activator.CreateInstance(type, true);
            c.gameObject = go;
            go.components.Add(c);
            if (go.placeholder) Fill(c);
            if (wake) Engine.Added(c);
            return c;
        }

        /// <summary>Component types that are the root of their own prefab (Resources.Load by their name): only
        /// instances of that prefab carry one, so GetComponent does not add them to other placeholders (the code
        /// tests children with it, e.g. GetComponent&lt;PFBlackBackground&gt;() != null). The names the code passes
        /// to Resources.Load count from the start, before their prefab is first loaded.</summary>
        static readonly HashSet<Type> prefabRoots = new HashSet<Type>();

        internal static bool IsPrefabRoot(Type type) { lock (prefabRoots) return prefabRoots.Contains(type) || LoadedNames(type.Assembly).Contains(type.Name); }

        static readonly Dictionary<Assembly, HashSet<string>> loadedNames = new Dictionary<Assembly, HashSet<string>>();

        /// <summary>The string constants an assembly's code passes straight to Resources.Load (ldstr, then call).</summary>
        static HashSet<string> LoadedNames(Assembly assembly)
        {
            if (loadedNames.TryGetValue(assembly, out var names)) return names;
            loadedNames[assembly] = names = new HashSet<string>();
            if (assembly == typeof(Object).Assembly) return names;
            const BindingFlags all = BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.Static | BindingFlags.DeclaredOnly;
            Type[] types;
            try { types = assembly.GetTypes(); } catch (ReflectionTypeLoadException e) { types = e.Types.Where(t => t != null).ToArray(); }
            foreach (var method in types.SelectMany(t => t.GetMethods(all).Cast<MethodBase>().Concat(t.GetConstructors(all))))
            {
                byte[] il;
                try { il = method.GetMethodBody()?.GetILAsByteArray(); } catch (Exception) { continue; }
                for (int i = 0; il != null && i + 9 < il.Length; i++)
                {
                    if (il[i] != 0x72 || il[i + 4] != 0x70 || il[i + 5] != 0x28) continue; // ldstr "..."; call
                    try
                    {
                        var called = method.Module.ResolveMethod(BitConverter.ToInt32(il, i + 6), method.DeclaringType?.GetGenericArguments(), method.IsGenericMethod ? method.GetGenericArguments() : null);
                        if (called.DeclaringType == typeof(Resources) && called.Name == "Load") names.Add(method.Module.ResolveString(BitConverter.ToInt32(il, i + 1)));
                    }
                    catch (Exception) { }
                }
            }
            return names;
        }

        /// <summary>A placeholder prefab: a GameObject named after the path carrying the component type.</summary>
        internal static GameObject Prefab(string name, Type component, string tag)
        {
            var go = new GameObject(name, true, true);
            if (tag != null) go.tag = tag;
            if (component != null) Add(go, component, false);
            if (component != null && component.Name == name) lock (prefabRoots) prefabRoots.Add(component);
            return go;
        }

        static IEnumerable<FieldInfo> SerializedFields(Type type)
        {
            for (var t = type; t != null && t.Assembly != typeof(Object).Assembly; t = t.BaseType)
                foreach (var f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                    if (!f.IsInitOnly && !f.IsLiteral && (f.IsPublic ? !f.IsNotSerialized : f.IsDefined(typeof(SerializeField), true)))
                        yield return f;
        }

        static Type ElementType(Type t)
        {
            if (t.IsArray) return t.GetElementType();
            if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>)) return t.GetGenericArguments()[0];
            return null;
        }

        internal static void Fill(Component c)
        {
            if (building == null) building = new Stack<Component>();
            if (building.Count >= MaxDepth) return;
            building.Push(c);
            try
            {
                foreach (var f in SerializedFields(c.GetType()))
                {
                    var value = f.GetValue(c);
                    var ft = f.FieldType;
                    var et = ElementType(ft);
                    if (et != null && typeof(Object).IsAssignableFrom(et))
                    {
                        if (value == null) f.SetValue(c, ft.IsArray ? (object)Blanks(c, et, f.Name) : et == typeof(Sprite) ? Activator.CreateInstance(ft, Blanks(c, et, f.Name)) : Activator.CreateInstance(ft));
                        continue;
                    }
                    if (!typeof(Object).IsAssignableFrom(ft) || (value is Object o && !Object.IsNull(o))) continue;
                    var blank = Blank(c, ft, f.Name);
                    if (blank != null) f.SetValue(c, blank);
                }
            }
            finally { building.Pop(); }
        }

        /// <summary>A prefab's array of references holds some (a tab bar's texts, a row's cells): five blanks.</summary>
        static Array Blanks(Component owner, Type type, string fieldName)
        {
            var array = Array.CreateInstance(type, 5);
            for (int i = 0; i < array.Length; i++) array.SetValue(Blank(owner, type, fieldName + i), i);
            return array;
        }

        static Object Blank(Component owner, Type type, string fieldName)
        {
            if (type.IsAbstract && type != typeof(Object)) return null;
            // a reference to an object of a type that is being built up the chain is that object, as in a prefab
            var up = building.FirstOrDefault(b => type.IsInstanceOfType(b));
            if (up != null) return up;
            // a prefab that the code loads by name is not in the scene until the code instantiates it
            if (IsPrefabRoot(type)) return null;
            if (typeof(GameObject) == type || typeof(Component).IsAssignableFrom(type))
            {
                bool prefab = PrefabName.IsMatch(fieldName) && (type == typeof(GameObject) || type.Assembly != typeof(Object).Assembly) || owner.gameObject.asset;
                var go = new GameObject(fieldName, prefab, true);
                if (!prefab) go.transform.SetParent(owner.transform, false);
                if (type == typeof(GameObject)) return go;
                if (type == typeof(Transform) || type == typeof(RectTransform)) return go.transform;
                return Add(go, type, !prefab);
            }
            if (type == typeof(Object)) return null;
            var asset = (Object)Activator.CreateInstance(type, true);
            asset.name = fieldName;
            return asset;
        }

        internal static Object Clone(Object original, Transform parent)
        {
            GameObject source = original as GameObject ?? (original as Component)?.gameObject;
            if (source == null)
            {
                var copy = (Object)Activator.CreateInstance(original.GetType(), true);
                copy.name = original.name;
                return copy;
            }
            var clone = CloneObject(source, parent);
            if (original is GameObject) return clone;
            return clone.GetComponent(original.GetType());
        }

        static GameObject CloneObject(GameObject source, Transform parent)
        {
            var go = new GameObject(source.name + "(Clone)", false, source.placeholder);
            go.tag = source.tag;
            go.layer = source.layer;
            go.activeSelfFlag = source.activeSelfFlag;
            var rt = (RectTransform)go.transform;
            var srt = (RectTransform)source.transform;
            rt.localPosition = srt.localPosition;
            rt.localScale = srt.localScale;
            rt.sizeDelta = srt.sizeDelta;
            if (parent != null) go.transform.SetParent(parent, false);
            var added = new List<Component>();
            foreach (var sc in source.components.Where(x => !(x is Transform) && !x.destroyed).ToArray())
            {
                var c = (Component)Activator.CreateInstance(sc.GetType(), true);
                c.gameObject = go;
                go.components.Add(c);
                if (!source.placeholder)
                    foreach (var f in SerializedFields(sc.GetType())) f.SetValue(c, f.GetValue(sc));
                else
                    foreach (var f in SerializedFields(sc.GetType()).Where(f => !typeof(Object).IsAssignableFrom(f.FieldType) && ElementType(f.FieldType) == null))
                        f.SetValue(c, f.GetValue(sc));
                if (sc is Behaviour sb) ((Behaviour)c).SetEnabledSilently(sb.enabled);
                added.Add(c);
            }
            if (!source.placeholder)
                foreach (Transform child in source.transform) CloneObject(child.gameObject, go.transform);
            else
                foreach (var c in added) Fill(c);
            foreach (var c in added) Engine.Added(c);
            return go;
        }
    }
}
