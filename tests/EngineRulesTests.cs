// Rules of the game's own plumbing that every screen rests on: the notification centre, the scene manager, the
// localization texts and the lazy singletons. In-process: the test drives the frame loop with Engine.Tick.
using System;
using System.Collections.Generic;
using System.Threading;
using BaseClasses;
using Managers;
using UnityEngine;
using Xunit;
using static SPConstants;

/// <summary>
/// Tests share the process-wide NotificationCenter, SceneManager and singleton instances and
/// advance frames with Engine.Tick. So tests that add observers, scene objects or a canvas take
/// them away again, in finally blocks or at their end, leaving the next test the state it would
/// have found.
/// </summary>
public class EngineRulesTests
{
    // EmojiSent is a notification type no game code posts or observes, so these tests see only their own traffic
    const NotificationType Type = NotificationType.EmojiSent;

    /// <summary>
    /// The post runs on a second thread that is joined before any tick, so the still-empty list
    /// then shows that posting only queues the notification. The first tick delivers it, and the
    /// second tick adds nothing, so one post is delivered once.
    /// </summary>
    [Fact]
    public void NotificationIsDeliveredInTheNextFrameOnTheMainThreadOnceToEachObserver()
    {
        var nc = NotificationCenter.instance;
        UnityEngine.Object a = new UnityEngine.Object(), b = new UnityEngine.Object(), sender = new UnityEngine.Object();
        var calls = new List<string>();
        // handlerThread starts at -1, which no managed thread id takes, so the thread assert
        // cannot pass unless the handler ran.
        int mainThread = Thread.CurrentThread.ManagedThreadId, handlerThread = -1;
        UnityEngine.Object gotSender = null;
        // One delivery records the data, the handler's thread and the sender, so a single
        // notification checks all three.
        nc.AddObserver(a, Type, n => { calls.Add("a:" + n.Data); handlerThread = Thread.CurrentThread.ManagedThreadId; gotSender = n.Sender; });
        nc.AddObserver(a, Type, n => calls.Add("a again"));   // one action per observer: the second is ignored
        nc.AddObserver(b, Type, n => calls.Add("b:" + n.Data));
        try
        {
            var socketThread = new Thread(() => nc.PostNotification(sender, Type, "x"));   // as WSAPI posts from the socket's thread
            socketThread.Start();
            socketThread.Join();
            Assert.Empty(calls);
            Engine.Tick(0.02f);
            // Expects a's entry before b's, matching the order of the AddObserver calls.
            Assert.Equal(new[] { "a:x", "b:x" }, calls);
            Assert.Equal(mainThread, handlerThread);
            Assert.Same(sender, gotSender);
            Engine.Tick(0.02f);
            Assert.Equal(2, calls.Count);
        }
        finally
        {
            // Removal in finally runs even when an assert fails, so leftover observers cannot
            // receive later tests' EmojiSent posts.
            nc.RemoveObserver(a, Type);
            nc.RemoveObserver(b, Type);
        }
    }

    /// <summary>
    /// The post is queued before two things change: one observer is removed before the tick, and
    /// another removes itself during delivery. Delivery must honour the first removal and still
    /// reach the observer registered after the self-removing one.
    /// </summary>
    [Fact]
    public void RemovedObserverGetsNothingAndOneLeavingInsideItsHandlerDoesNotStopTheOthers()
    {
        var nc = NotificationCenter.instance;
        UnityEngine.Object leaving = new UnityEngine.Object(), removed = new UnityEngine.Object(), staying = new UnityEngine.Object();
        var calls = new List<string>();
        // PushNotificationManager.ProfileReceived unsubscribes inside its own handler
        nc.AddObserver(leaving, Type, n => { calls.Add("leaving"); nc.RemoveObserver(leaving, Type); });
        nc.AddObserver(removed, Type, n => calls.Add("removed"));
        nc.AddObserver(staying, Type, n => calls.Add("staying"));
        try
        {
            nc.PostNotification(null, Type);
            nc.RemoveObserver(removed, Type);   // removed after the post, before the frame delivers it
            Engine.Tick(0.02f);
            Assert.Equal(new[] { "leaving", "staying" }, calls);

            // The second round shows the self-removal took effect: only the staying observer
            // answers.
            nc.PostNotification(null, Type);
            Engine.Tick(0.02f);
            Assert.Equal(new[] { "leaving", "staying", "staying" }, calls);
        }
        finally
        {
            // Removes all three although two are already gone, so cleanup does not depend on how
            // far the test got.
            nc.RemoveObserver(leaving, Type);
            nc.RemoveObserver(removed, Type);
            nc.RemoveObserver(staying, Type);
        }
    }

    class TestSceneController : BaseSceneController { }

    [Fact]
    public void GoingToASceneReplacesTheSceneUnderCanvas()
    {
        var sm = SceneManager.instance;
        // A Canvas may already exist in the process. ownCanvas remembers whether this test made
        // one, so cleanup destroys only a canvas the test created.
        var canvas = GameObject.Find("Canvas");
        bool ownCanvas = canvas == null;
        if (ownCanvas) canvas = new GameObject("Canvas");
        // An object tagged Scene under the canvas acts as the current scene; the switch must
        // destroy it.
        var old = new GameObject("old-scene") { tag = "Scene" };
        old.transform.SetParent(canvas.transform, false);
        try
        {
            sm.GotoRegisterScene();
            // The checks come only after one tick, since Unity's Destroy takes effect at the end
            // of a frame.
            Engine.Tick(0.02f);

            Assert.Equal("RegisterScene", sm.currentScene);
            // Unity's equality operator reports a destroyed object as null, so this checks that
            // the old scene was destroyed, not merely detached.
            Assert.True(old == null);
            var scenes = GameObject.FindGameObjectsWithTag("Scene");
            Assert.Single(scenes);
            Assert.Equal("RegisterScene", scenes[0].name);
            // The new scene must be parented to the object named Canvas, looked up afresh here.
            Assert.Same(GameObject.Find("Canvas").transform, scenes[0].transform.parent);
            Assert.NotNull(scenes[0].GetComponent<RegisterSceneController>());
        }
        finally
        {
            // Destroys every Scene object, and the test's own canvas if it made one, then ticks
            // once so the destruction is done before another test searches by tag.
            foreach (var s in GameObject.FindGameObjectsWithTag("Scene")) UnityEngine.Object.Destroy(s);
            if (ownCanvas) UnityEngine.Object.Destroy(canvas);
            Engine.Tick(0.02f);
        }
    }

    /// <summary>
    /// Placeholders are {0}-style. With one argument, the result must equal the unformatted text
    /// with {0} replaced by 250. The three-argument text must have no brace left. An unknown key
    /// gives the same message with or without arguments.
    /// </summary>
    [Fact]
    public void LocalizedTextFillsItsPlaceholdersAndAMissingKeySaysSo()
    {
        var lm = LocalizationManager.instance;
        var coins = lm.GetLocalizedValue("kXCoins", 250);
        Assert.Contains("250", coins);
        Assert.Equal(lm.GetLocalizedValue("kXCoins").Replace("{0}", "250"), coins);
        var invitation = lm.GetLocalizedValue("kTableInvitationDesc", "Alice", 500, "Spades");
        Assert.DoesNotContain("{", invitation);
        Assert.Contains("Alice", invitation);
        Assert.Contains("500", invitation);
        Assert.Contains("Spades", invitation);
        Assert.Equal("Localized text not found", lm.GetLocalizedValue("kNoSuchKey"));
        Assert.Equal("Localized text not found", lm.GetLocalizedValue("kNoSuchKey", 1));
    }

    /// <summary>
    /// Two separate singleton types, so the placed case and the made-on-first-use case each start
    /// without an instance.
    /// </summary>
    class PlacedManager : Singleton<PlacedManager> { }
    class LazyManager : Singleton<LazyManager> { }

    [Fact]
    public void SingletonIsTheOnePlacedInTheSceneOrOneMadeOnFirstUse()
    {
        // A component added by hand before any call to instance must be the one instance returns,
        // and FindObjectsOfType must still see only one.
        var placed = new GameObject("placed").AddComponent<PlacedManager>();
        Assert.Same(placed, PlacedManager.instance);
        Assert.Single(UnityEngine.Object.FindObjectsOfType(typeof(PlacedManager)));

        // No LazyManager is placed, so the first call to instance creates one and the second must
        // return that same object.
        var lazy = LazyManager.instance;
        Assert.NotNull(lazy);
        Assert.Same(lazy, LazyManager.instance);
        Assert.Single(UnityEngine.Object.FindObjectsOfType(typeof(LazyManager)));
        // The created instance sits on a new GameObject whose name starts with "(singleton)".
        Assert.StartsWith("(singleton)", lazy.gameObject.name);
        UnityEngine.Object.Destroy(placed.gameObject);
        // Both GameObjects are destroyed and a tick completes it, so later tests find no instance
        // of either type.
        UnityEngine.Object.Destroy(lazy.gameObject);
        Engine.Tick(0.02f);
    }
}
