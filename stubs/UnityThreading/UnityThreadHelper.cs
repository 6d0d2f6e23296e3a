// Stand-in for UnityThreadHelper and UnityThreading.Dispatcher (threading plug-in): work dispatched from any
// thread waits in a thread-safe queue that the frame loop runs on the main thread, once per frame.
using System;
using System.Collections.Concurrent;
using UnityEngine;

public static class UnityThreadHelper
{
    static readonly UnityThreading.Dispatcher dispatcher;

    static UnityThreadHelper()
    {
        dispatcher = new UnityThreading.Dispatcher();
    }

    /// <summary>The main thread's dispatcher.</summary>
    public static UnityThreading.Dispatcher Dispatcher { get { return dispatcher; } }

    /// <summary>Makes sure the dispatcher runs in the frame loop (it does from the first use on).</summary>
    public static void EnsureHelper() { }
}

namespace UnityThreading
{
    public class Dispatcher
    {
        readonly ConcurrentQueue<Action> queue = new ConcurrentQueue<Action>();

        internal Dispatcher()
        {
            Engine.AddTicker(Drain);
        }

        /// <summary>Queues the action to run on the main thread in the next frame.</summary>
        public void Dispatch(Action action)
        {
            if (action != null) queue.Enqueue(action);
        }

        // runs what was queued before this frame; work queued meanwhile waits for the next frame
        void Drain(float deltaTime)
        {
            for (int n = queue.Count; n > 0 && queue.TryDequeue(out var action); n--) Engine.Guard(action);
        }
    }
}
