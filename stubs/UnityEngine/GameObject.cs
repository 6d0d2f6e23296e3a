// Stand-in for UnityEngine.GameObject (Unity engine): objects in memory with names, tags, active flags,
// components and the Transform hierarchy; lookup by name and tag among the live, active objects.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public sealed class GameObject : Object
    {
        internal readonly List<Component> components = new List<Component>();
        internal bool activeSelfFlag = true;
        // a placeholder stands for a prefab or scene object that is not written: GetComponent adds what is asked for (but a type that has its own prefab),
        // and empty serialized fields of its components get blank placeholders
        internal bool placeholder;
        // an asset (a loaded prefab) is not live: it is not found, gets no life-cycle calls
        internal bool asset;

        public GameObject() : this("New Game Object") { }

        public GameObject(string name) : this(name, false, false) { }

        internal GameObject(string name, bool asset, bool placeholder)
        {
            this.name = name;
            this.asset = asset;
            this.placeholder = placeholder;
            // Every object gets a RectTransform here, even one that Unity would give a plain
            // Transform.
            var rt = new RectTransform();
            rt.gameObject = this;
            components.Add(rt);
            transform = rt;
            if (!asset) Engine.Register(this);
        }

        public string tag { get; set; } = "Untagged";
        public int layer { get; set; }
        public Transform transform { get; }
        public GameObject gameObject { get { return this; } }
        public bool activeSelf { get { return activeSelfFlag; } }

        public bool activeInHierarchy
        {
            get
            {
                if (!activeSelfFlag || destroyed) return false;
                var p = transform.parent;
                return p == null || p.gameObject.activeInHierarchy;
            }
        }

        internal bool IsLive { get { return !asset && !destroyed && (transform.parent == null || transform.parent.gameObject.IsLive); } }

        public bool CompareTag(string t) { return tag == t; }

        public void SetActive(bool value)
        {
            if (activeSelfFlag == value) return;
            bool before = activeInHierarchy;
            activeSelfFlag = value;
            bool after = activeInHierarchy;
            if (before != after) Engine.ActiveChanged(this, after);
        }

        public T AddComponent<T>() where T : Component { return (T)AddComponent(typeof(T)); }

        public Component AddComponent(Type type) { return Placeholders.Add(this, type, true); }

        public T GetComponent<T>() { return (T)(object)GetComponent(typeof(T)); }

        public Component GetComponent(Type type)
        {
            var c = components.FirstOrDefault(x => type.IsInstanceOfType(x) && !x.destroyed);
            if (c == null && placeholder && typeof(Component).IsAssignableFrom(type) && !type.IsAbstract && !Placeholders.IsPrefabRoot(type))
                c = AddComponent(type);
            return c;
        }

        public T[] GetComponents<T>() { return components.Where(x => x is T && !x.destroyed).Cast<T>().ToArray(); }

        public T GetComponentInChildren<T>() { return GetComponentInChildren<T>(false); }

        public T GetComponentInChildren<T>(bool includeInactive) { return GetComponentsInChildren<T>(includeInactive).FirstOrDefault(); }

        public T[] GetComponentsInChildren<T>() { return GetComponentsInChildren<T>(false); }

        public T[] GetComponentsInChildren<T>(bool includeInactive)
        {
            var list = new List<T>();
            Collect(this, includeInactive, list);
            return list.ToArray();
        }

        static void Collect<T>(GameObject go, bool includeInactive, List<T> list)
        {
            if (!includeInactive && !go.activeInHierarchy) return;
            list.AddRange(go.GetComponents<T>());
            foreach (Transform child in go.transform) Collect(child.gameObject, includeInactive, list);
        }

        /// <summary>
        /// Inactive parents are searched here too, while Unity's GetComponentInParent without
        /// includeInactive only finds components on active objects.
        /// </summary>
        public T GetComponentInParent<T>()
        {
            for (var t = transform; t != null; t = t.parent)
            {
                var c = t.gameObject.GetComponents<T>().FirstOrDefault();
                if (c != null) return c;
            }
            return default(T);
        }

        /// <summary>
        /// Only an exact name matches here, while Unity's Find also takes a path with slashes
        /// through the hierarchy.
        /// </summary>
        public static GameObject Find(string name)
        {
            return Engine.LiveObjects().FirstOrDefault(g => g.name == name && g.activeInHierarchy);
        }

        public static GameObject FindGameObjectWithTag(string tag)
        {
            return FindGameObjectsWithTag(tag).FirstOrDefault();
        }

        /// <summary>
        /// An unknown tag gives an empty array here, while Unity throws for a tag that is not
        /// defined.
        /// </summary>
        public static GameObject[] FindGameObjectsWithTag(string tag)
        {
            return Engine.LiveObjects().Where(g => g.tag == tag && g.activeInHierarchy).ToArray();
        }
    }
}
