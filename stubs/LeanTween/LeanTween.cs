// Stand-in for LeanTween (tweening plug-in): no in-between frames are drawn; each tween sets its end value and
// calls its completion once its delay and time have passed on the frame clock (Time.time), in the frame loop.
using System;
using System.Collections.Generic;
using UnityEngine;

public enum LeanTweenType
{
    linear,
    easeOutQuad,
    easeInCubic,
    easeOutCubic,
    easeInBack,
    easeOutBack
}

public static class LeanTween
{
    static readonly List<LTDescr> tweens = new List<LTDescr>();
    static int lastId;

    static LeanTween()
    {
        Engine.AddTicker(Update);
    }

    public static LTDescr move(GameObject gameObject, Vector3 to, float time)
    {
        return Add(gameObject, time, () => gameObject.transform.position = to);
    }

    public static LTDescr moveX(GameObject gameObject, float to, float time)
    {
        return Add(gameObject, time, () => { var p = gameObject.transform.position; gameObject.transform.position = new Vector3(to, p.y, p.z); });
    }

    public static LTDescr moveY(GameObject gameObject, float to, float time)
    {
        return Add(gameObject, time, () => { var p = gameObject.transform.position; gameObject.transform.position = new Vector3(p.x, to, p.z); });
    }

    public static LTDescr moveY(RectTransform rectTransform, float to, float time)
    {
        return Add(rectTransform, time, () => rectTransform.anchoredPosition = new Vector2(rectTransform.anchoredPosition.x, to));
    }

    public static LTDescr moveLocalX(GameObject gameObject, float to, float time)
    {
        return Add(gameObject, time, () => { var p = gameObject.transform.localPosition; gameObject.transform.localPosition = new Vector3(to, p.y, p.z); });
    }

    public static LTDescr moveLocalY(GameObject gameObject, float to, float time)
    {
        return Add(gameObject, time, () => { var p = gameObject.transform.localPosition; gameObject.transform.localPosition = new Vector3(p.x, to, p.z); });
    }

    public static LTDescr scale(GameObject gameObject, Vector3 to, float time)
    {
        return Add(gameObject, time, () => gameObject.transform.localScale = to);
    }

    public static LTDescr scaleX(GameObject gameObject, float to, float time)
    {
        return Add(gameObject, time, () => { var s = gameObject.transform.localScale; gameObject.transform.localScale = new Vector3(to, s.y, s.z); });
    }

    public static LTDescr scaleY(GameObject gameObject, float to, float time)
    {
        return Add(gameObject, time, () => { var s = gameObject.transform.localScale; gameObject.transform.localScale = new Vector3(s.x, to, s.z); });
    }

    public static LTDescr rotateZ(GameObject gameObject, float to, float time)
    {
        return Add(gameObject, time, () => { var e = gameObject.transform.localEulerAngles; gameObject.transform.localEulerAngles = new Vector3(e.x, e.y, to); });
    }

    public static LTDescr alphaCanvas(CanvasGroup canvasGroup, float to, float time)
    {
        return Add(canvasGroup, time, () => canvasGroup.alpha = to);
    }

    public static LTDescr delayedCall(float delayTime, Action callback)
    {
        return Add(null, delayTime, null).setOnComplete(callback);
    }

    // takes a double so that an anonymous method without parameters ("delegate { }") with a float delay is not
    // ambiguous between this and the Action overload: the float one is the better match
    public static LTDescr delayedCall(double delayTime, Action<object> callback)
    {
        return Add(null, (float)delayTime, null).setOnComplete(callback);
    }

    public static LTDescr delayedCall(GameObject gameObject, float delayTime, Action callback)
    {
        return Add(gameObject, delayTime, null).setOnComplete(callback);
    }

    public static LTSeq sequence()
    {
        return new LTSeq();
    }

    /// <summary>Cancels the tween with this id (its completion is not called).</summary>
    public static void cancel(int id)
    {
        tweens.RemoveAll(t => t.id == id);
    }

    /// <summary>Cancels every tween on this object.</summary>
    public static void cancel(GameObject gameObject)
    {
        if (ReferenceEquals(gameObject, null)) return;
        tweens.RemoveAll(t => t.target is GameObject go ? ReferenceEquals(go, gameObject) : t.target is Component c && ReferenceEquals(c.gameObject, gameObject));
    }

    static LTDescr Add(UnityEngine.Object target, float time, Action apply)
    {
        var tween = new LTDescr(++lastId, target, time, apply);
        tweens.Add(tween);
        return tween;
    }

    static void Update(float deltaTime)
    {
        foreach (var tween in tweens.ToArray())
        {
            if (!tweens.Contains(tween)) continue;
            bool hasTarget = !ReferenceEquals(tween.target, null);
            if (hasTarget && tween.target == null)
            {
                tweens.Remove(tween);
                continue;
            }
            if (Time.time - tween.startTime < tween.delay + tween.time) continue;
            tweens.Remove(tween);
            tween.Finish();
        }
    }
}

/// <summary>One tween: the fluent setters return it; id names it for LeanTween.cancel.</summary>
public class LTDescr
{
    readonly Action apply;
    Action onComplete;
    Action<object> onCompleteObject;
    object onCompleteParam;
    internal readonly UnityEngine.Object target;
    internal readonly float startTime;
    internal readonly float time;
    internal float delay;

    internal LTDescr(int id, UnityEngine.Object target, float time, Action apply)
    {
        this.id = id;
        this.target = target;
        this.time = time;
        this.apply = apply;
        startTime = Time.time;
    }

    public int id { get; }

    public LTDescr setDelay(float delay) { this.delay = delay; return this; }
    /// <summary>
    /// setEase and each of the ease setters below return the tween unchanged and ignore their
    /// argument. In LeanTween they pick the easing curve, but here only the end value is set, so
    /// the curve has no effect.
    /// </summary>
    public LTDescr setEase(LeanTweenType easeType) { return this; }
    public LTDescr setEaseInQuad() { return this; }
    public LTDescr setEaseOutQuad() { return this; }
    public LTDescr setEaseInBack() { return this; }
    public LTDescr setEaseOutBack() { return this; }
    public LTDescr setEaseOutCirc() { return this; }
    public LTDescr setEaseOutBounce() { return this; }
    public LTDescr setOnComplete(Action onComplete) { this.onComplete = onComplete; return this; }
    public LTDescr setOnComplete(Action<object> onComplete) { onCompleteObject = onComplete; return this; }
    public LTDescr setOnCompleteParam(object onCompleteParam) { this.onCompleteParam = onCompleteParam; return this; }

    internal void Finish()
    {
        if (apply != null) Engine.Guard(apply);
        if (onComplete != null) Engine.Guard(onComplete);
        if (onCompleteObject != null) Engine.Guard(() => onCompleteObject(onCompleteParam));
    }
}

/// <summary>A sequence: each appended tween starts when the parts before it have ended; an appended action runs then.</summary>
public class LTSeq
{
    float length;

    public LTSeq append(LTDescr tween)
    {
        tween.setDelay(length + tween.delay);
        length = tween.delay + tween.time;
        return this;
    }

    public LTSeq append(Action callback)
    {
        LeanTween.delayedCall(length, callback);
        return this;
    }
}
