// Stand-in for UnityEngine.Events.UnityEventBase, UnityEvent and UnityEvent<T0> (Unity engine): listeners added
// in code, called in the order they were added. Listeners added or removed during an Invoke take effect on the
// next one. No persistent (inspector) listeners: scenes are not written.
using System;
using System.Collections.Generic;

namespace UnityEngine.Events
{
    [Serializable]
    public abstract class UnityEventBase
    {
        readonly List<Delegate> calls = new List<Delegate>();

        protected void Add(Delegate call)
        {
            if (call != null) calls.Add(call);
        }

        protected void Remove(Delegate call)
        {
            calls.RemoveAll(c => c.Equals(call));
        }

        protected Delegate[] Calls()
        {
            return calls.ToArray();
        }

        public void RemoveAllListeners()
        {
            calls.Clear();
        }
    }

    [Serializable]
    public class UnityEvent : UnityEventBase
    {
        public void AddListener(UnityAction call) { Add(call); }

        public void RemoveListener(UnityAction call) { Remove(call); }

        public void Invoke()
        {
            foreach (UnityAction call in Calls()) call();
        }
    }

    [Serializable]
    public class UnityEvent<T0> : UnityEventBase
    {


        public void Invoke(T0 arg0)
        {
            foreach (UnityAction<T0> call in Calls()) call(arg0);
        }
    }
}
