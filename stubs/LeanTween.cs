// Stand-in for the LeanTween tween library: tweens that move their values frame by frame, delayed calls,
// pausing, and LeanAudio (silent). The frame loop in Engine calls Update once a frame.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Only three ease types here; LeanTween itself has many more.
/// </summary>
public enum LeanTweenType { linear, easeOutSine, easeOutCirc }

public class LTDescr
{
    internal GameObject owner;
    internal Func<Vector3> get;
    internal Action<Vector3> set;
    internal Vector3 from, to;
    internal float duration, delay, elapsed;
    internal int pingPong, repeat = 1, leg;
    internal LeanTweenType ease;
    internal Action onComplete;
    internal bool paused, started;

    public LTDescr setOnComplete(Action action) { onComplete = action; return this; }
    public LTDescr setLoopPingPong(int loops) { pingPong = loops; return this; }
    public LTDescr setEase(LeanTweenType type) { ease = type; return this; }
    public LTDescr setRepeat(int times) { repeat = times; return this; }
    public LTDescr setDelay(float seconds) { delay = seconds; return this; }

    /// <summary>Moves the tween on; true once it has ended.</summary>
    internal bool Update(float dt)
    {
        if (!ReferenceEquals(owner, null) && owner.destroyed)
            return true;
        if (paused || (elapsed += dt) < delay)
            return false;
        if (!started && get != null)
            from = get();
        started = true;
        var t = duration > 0 ? Mathf.Clamp((elapsed - delay) / duration, 0, 1) : 1;
        var e = ease == LeanTweenType.easeOutSine ? (float)Math.Sin(t * Math.PI / 2)
            : ease == LeanTweenType.easeOutCirc ? (float)Math.Sqrt(1 - (t - 1) * (t - 1)) : t;
        if (leg % 2 == 1)
            e = 1 - e;
        set?.Invoke(from + (to - from) * e);
        if (t < 1)
            return false;
        elapsed = delay;
        // A ping-pong goes there and back once for each loop.
        if (++leg < 2 * pingPong)
            return false;
        leg = 0;
        if (onComplete != null)
            Engine.Run(onComplete);
        return --repeat <= 0;
    }
}

public static class LeanTween
{
    internal static readonly List<LTDescr> tweens = new List<LTDescr>();

    internal static void Update(float dt)
    {
        foreach (var tween in tweens.ToList())
            if (tweens.Contains(tween) && tween.Update(dt))
                tweens.Remove(tween);
    }

    static LTDescr Add(GameObject owner, Func<Vector3> get, Action<Vector3> set, Vector3 to, float time)
    {
        var tween = new LTDescr { owner = owner, get = get, set = set, to = to, duration = time };
        tweens.Add(tween);
        return tween;
    }

    static LTDescr Alpha(GameObject owner, Func<Color> get, Action<Color> set, float to, float time) =>
        Add(owner, () => new Vector3(get().a, 0, 0), v => { var c = get(); c.a = v.x; set(c); }, new Vector3(to, 0, 0), time);

    /// <summary>The alpha of the RectTransform's Image.</summary>
    public static LTDescr alpha(RectTransform rt, float to, float time)
    {
        var image = rt.GetComponent<Image>();
        return Alpha(rt.gameObject, () => image.color, c => image.color = c, to, time);
    }

    /// <summary>The alpha of the object's SpriteRenderer.</summary>
    public static LTDescr alpha(GameObject go, float to, float time)
    {
        var sprite = go.GetComponent<SpriteRenderer>();
        return Alpha(go, () => sprite.color, c => sprite.color = c, to, time);
    }

    public static LTDescr alphaText(RectTransform rt, float to, float time)
    {
        var text = rt.GetComponent<Text>();
        return Alpha(rt.gameObject, () => text.color, c => text.color = c, to, time);
    }

    public static LTDescr scale(GameObject go, Vector3 to, float time) =>
        Add(go, () => go.transform.localScale, v => go.transform.localScale = v, to, time);

    public static LTDescr scale(RectTransform rt, Vector3 to, float time) => scale(rt.gameObject, to, time);

    public static LTDescr delayedCall(float delay, Action callback) =>
        Add(null, null, null, Vector3.zero, delay).setOnComplete(callback);

    public static LTDescr delayedCall(float delay, Action<object> callback) => delayedCall(delay, () => callback(null));

    /// <summary>One object's tweens.</summary>
    public static void pause(GameObject go) => tweens.Where(t => t.owner == go).ToList().ForEach(t => t.paused = true);
    public static void resume(GameObject go) => tweens.Where(t => t.owner == go).ToList().ForEach(t => t.paused = false);

    /// <summary>Every tween and delayed call.</summary>
    public static void pauseAll() => tweens.ForEach(t => t.paused = true);
    public static void resumeAll() => tweens.ForEach(t => t.paused = false);
}

/// <summary>Silent: a played clip makes no sound.</summary>
public static class LeanAudio
{
    public static void play(AudioClip clip) { }
    public static void play(AudioClip clip, Vector3 position, float volume) { }
}
