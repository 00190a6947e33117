// Stand-in for LeanTween (Dented Pixel's tweening library): tweens that run on the stand-in player loop with delays, easing, ping-pong loops and completion callbacks.
using System;
using System.Collections.Generic;
using UnityEngine;

public class LTDescr
{
    private readonly UnityEngine.Object _owner;
    private readonly Action _begin;
    private readonly Action<float> _apply;
    private readonly float _time;
    private float _delay;
    private float _passed;
    private bool _begun;
    private bool _backward;
    private bool _pingPong;
    private Func<float, float> _ease = t => t;
    private Action _onComplete;

    internal LTDescr(GameObject gameObject, UnityEngine.Object owner, float time, Action begin, Action<float> apply)
    {
        this.gameObject = gameObject;
        _owner = owner;
        _time = time;
        _begin = begin;
        _apply = apply;
    }

    internal GameObject gameObject { get; }
    internal bool cancelled { get; set; }

    public LTDescr setDelay(float delay)
    {
        _delay = delay;
        return this;
    }

    public LTDescr setEaseInOutQuad()
    {
        _ease = t => t < 0.5f ? 2f * t * t : 1f - (2f - 2f * t) * (2f - 2f * t) / 2f;
        return this;
    }

    /// <summary>Goes back and forth for ever.</summary>
    public LTDescr setLoopPingPong()
    {
        _pingPong = true;
        return this;
    }

    public LTDescr setOnComplete(Action onComplete)
    {
        _onComplete = onComplete;
        return this;
    }

    /// <summary>One frame of the tween; true once it is over (finished, cancelled or its object destroyed).</summary>
    internal bool Step(float deltaTime)
    {
        if (cancelled || _owner == null)
        {
            return true;
        }

        if (_delay > 0f)
        {
            _delay -= deltaTime;
            if (_delay > 0f)
            {
                return false;
            }

            deltaTime = -_delay;
        }

        if (!_begun)
        {
            _begun = true;
            _begin?.Invoke();
        }

        _passed += deltaTime;
        float ratio = _time > 0f ? Mathf.Clamp01(_passed / _time) : 1f;
        _apply(_ease(_backward ? 1f - ratio : ratio));
        if (ratio < 1f)
        {
            return false;
        }

        if (_pingPong)
        {
            _backward = !_backward;
            _passed = _time > 0f ? _passed - _time : 0f;
            return false;
        }

        _onComplete?.Invoke();
        return true;
    }
}

public static class LeanTween
{
    private static readonly List<LTDescr> _tweens = new List<LTDescr>();

    static LeanTween()
    {
        Engine.Resetting += _tweens.Clear;
    }

    public static LTDescr value(GameObject gameObject, Action<float> callOnUpdate, float from, float to, float time)
    {
        return Add(gameObject, gameObject, time, null, r => callOnUpdate(from + (to - from) * r));
    }

    /// <summary>Fades from the alpha the group has when the tween begins (after its delay).</summary>
    public static LTDescr alphaCanvas(CanvasGroup canvasGroup, float to, float time)
    {
        float from = 0f;
        return Add(canvasGroup.gameObject, canvasGroup, time, () => from = canvasGroup.alpha, r => canvasGroup.alpha = from + (to - from) * r);
    }

    public static LTDescr moveLocal(GameObject gameObject, Vector3 to, float time)
    {
        Transform transform = gameObject.transform;
        Vector3 from = Vector3.zero;
        return Add(gameObject, gameObject, time, () => from = transform.localPosition, r => transform.localPosition = from + (to - from) * r);
    }

    public static LTDescr moveLocalY(GameObject gameObject, float to, float time)
    {
        Transform transform = gameObject.transform;
        float from = 0f;
        return Add(gameObject, gameObject, time, () => from = transform.localPosition.y, r =>
        {
            Vector3 position = transform.localPosition;
            position.y = from + (to - from) * r;
            transform.localPosition = position;
        });
    }

    /// <summary>Stops the object's tweens without calling their completion callbacks.</summary>
    public static void cancel(GameObject gameObject)
    {
        foreach (LTDescr tween in _tweens.FindAll(t => t.gameObject == gameObject))
        {
            tween.cancelled = true;
            _tweens.Remove(tween);
        }
    }

    private static LTDescr Add(GameObject gameObject, UnityEngine.Object owner, float time, Action begin, Action<float> apply)
    {
        var tween = new LTDescr(gameObject, owner, time, begin, apply);
        _tweens.Add(tween);
        Engine.AddProcess(() =>
        {
            bool over = tween.Step(Time.deltaTime);
            if (over)
            {
                _tweens.Remove(tween);
            }

            return over;
        });
        return tween;
    }
}

public static class LeanTest
{
    public static bool testsFinished;

    public static string formatB(string str) => "<b>" + str + "</b>";

    public static void overview()
    {
        // Only says whether the tests finished; LeanTween's own overview also reports how many
        // tests passed and failed.
        Debug.Log(formatB("Final Report:") + (testsFinished ? " the tests finished." : " the tests did not finish."));
    }
}
