// Stand-in for UnityEngine.ScriptableObject (Unity engine): a data object outside the scene. CreateInstance calls
// its Awake and OnEnable, and Destroy its OnDisable and OnDestroy, found by name (public or not) as Unity does.
using System;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    public class ScriptableObject : Object
    {
        public static T CreateInstance<T>() where T : ScriptableObject { return (T)CreateInstance(typeof(T)); }

        public static ScriptableObject CreateInstance(Type type)
        {
            var instance = (ScriptableObject)Activator.CreateInstance(type, true);
            instance.Call("Awake");
            instance.Call("OnEnable");
            return instance;
        }

        // called by Engine when the object is destroyed
        internal void Destroyed()
        {
            Call("OnDisable");
            Call("OnDestroy");
            destroyed = true;
        }

        void Call(string method)
        {
            MethodInfo m = null;
            for (var t = GetType(); t != null && m == null && t != typeof(ScriptableObject); t = t.BaseType)
                m = t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)
                    .FirstOrDefault(x => x.Name == method && x.GetParameters().Length == 0 && !x.IsGenericMethod);
            if (m == null) return;
            try { m.Invoke(this, null); }
            catch (TargetInvocationException e) { Debug.LogException(e.InnerException); }
        }
    }
}
