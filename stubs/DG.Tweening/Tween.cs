// Stand-in for DOTween's tweens (Demigiant's tweening engine for Unity), which no registry serves:
// a Tween runs once its frame comes (after an optional delay), maps its time through its ease
// and loops, and fires OnUpdate every frame and OnComplete once at its end, never inside the call
// that made it. Tweeners move one value through a getter and a setter; Sequences run tweens,
// intervals and callbacks on one timeline. The frame loop drives them (TweenManager). Called
// members only.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace DG.Tweening.Core
{
    public delegate T DOGetter<out T>();
    public delegate void DOSetter<in T>(T value);
}

namespace DG.Tweening
{
    using DG.Tweening.Core;

    public delegate void TweenCallback();

    // OutQuad is the default ease of tweeners (Unset means it), Linear that of sequences.
    public enum Ease
    {
        Unset,
        Linear,
        InQuad,
        OutQuad,
        OutSine,
        InCubic,
        OutCubic,
        OutBack
    }

    public abstract class Tween
    {
        internal object target;
        internal float duration;
        internal float delay;
        internal int loops = 1;
        internal Ease ease;
        internal bool autoKill = true;
        internal bool isRelative;
        internal TweenCallback onComplete;
        internal TweenCallback onUpdate;
        internal Sequence parent;

        internal bool active = true;
        internal bool playing = true;
        internal bool started;
        internal bool complete;
        private float _delayLeft;
        private float _elapsed;
        private int _completedLoops;

        internal Tween()
        {
            TweenManager.Add(this);
        }

        internal abstract Ease DefaultEase { get; }

        // Captures the start values, on the tween's first frame.
        internal abstract void Startup();

        // Shows the tween at a time within one loop (0..duration).
        internal abstract void Render(float time);

        // Puts back what the tween changed in its loop, before it loops again.
        internal virtual void RewindLoop()
        {
            Render(0f);
        }

        internal float FullDuration
        {
            get { return loops < 0 ? duration : duration * loops; }
        }

        internal float EasedFraction(float time)
        {
            float f = duration > 0f ? time / duration : 1f;
            return Easing.Evaluate(ease == Ease.Unset ? DefaultEase : ease, f);
        }

        internal void SetDelay(float d)
        {
            delay = d;
            _delayLeft = d;
        }

        // Moves forward to a time since the start (delay left out); true once every loop is done.
        internal bool Goto(float elapsed)
        {
            if (!started)
            {
                started = true;
                Startup();
            }
            bool done = loops >= 0 && (duration <= 0f || elapsed >= duration * loops);
            int loop;
            float time;
            if (done)
            {
                loop = Math.Max(0, loops - 1);
                time = duration;
            }
            else if (duration <= 0f)
            {
                loop = 0;
                time = 0f;
            }
            else
            {
                loop = (int)(elapsed / duration);
                time = elapsed - loop * duration;
            }
            while (_completedLoops < loop)
            {
                Render(duration);
                RewindLoop();
                _completedLoops++;
            }
            Render(time);
            return done;
        }

        // Back to the start, as before the first frame (start values kept).
        internal void Rewind()
        {
            if (started)
            {
                RewindLoop();
            }
            _elapsed = 0f;
            _completedLoops = 0;
            _delayLeft = delay;
            complete = false;
        }

        // One frame of a tween that runs on its own (not inside a sequence).
        internal void Advance(float dt)
        {
            var unityTarget = target as UnityEngine.Object;
            if (!ReferenceEquals(unityTarget, null) && UnityEngine.Object.IsNull(unityTarget))
            {
                // Like DOTween's safe mode: a tween whose target was destroyed is dropped.
                Kill();
                return;
            }
            if (!active || !playing || complete)
            {
                return;
            }
            if (_delayLeft > 0f)
            {
                _delayLeft -= dt;
                if (_delayLeft > 0f)
                {
                    return;
                }
                dt = -_delayLeft;
                _delayLeft = 0f;
            }
            _elapsed += dt;
            bool done;
            try
            {
                done = Goto(_elapsed);
            }
            catch (Exception e)
            {
                Debug.LogWarning("DOTween: a tween's target or setter failed, so the tween was killed: " + e);
                Kill();
                return;
            }
            Call(onUpdate);
            if (done)
            {
                complete = true;
                playing = false;
                Call(onComplete);
                if (autoKill)
                {
                    Kill();
                }
            }
        }

        internal void Kill()
        {
            active = false;
            playing = false;
            TweenManager.Remove(this);
            var seq = this as Sequence;
            if (seq != null)
            {
                seq.KillChildren();
            }
        }

        // Callbacks that throw are logged and the tweens go on, as DOTween's safe mode does.
        internal static void Call(TweenCallback callback)
        {
            if (callback == null)
            {
                return;
            }
            try
            {
                callback();
            }
            catch (Exception e)
            {
                Debug.LogException(e);
            }
        }
    }

    public abstract class Tweener : Tween
    {
        internal override Ease DefaultEase
        {
            get { return Ease.OutQuad; }
        }

        // Turns the tween around: from the given value to the current one, jumping there now.
        internal abstract void MakeFrom();
    }

    // A tweener on one value: evaluate gives the value at an eased fraction from the start and end
    // values (a plain lerp, or an oscillation around the start for punches and shakes).
    internal sealed class ValueTweener<T> : Tweener
    {
        private readonly DOGetter<T> _getter;
        private readonly DOSetter<T> _setter;
        private readonly Func<T, T, float, T> _evaluate;
        private readonly Func<T, T, T> _add;
        private T _start;
        private T _end;
        private bool _isFrom;

        internal ValueTweener(object target, DOGetter<T> getter, DOSetter<T> setter, T end, float duration,
            Func<T, T, float, T> evaluate, Func<T, T, T> add)
        {
            this.target = target;
            this.duration = duration;
            _getter = getter;
            _setter = setter;
            _end = end;
            _evaluate = evaluate;
            _add = add;
        }

        internal override void Startup()
        {
            if (_isFrom)
            {
                return;
            }
            _start = _getter();
            if (isRelative && _add != null)
            {
                _end = _add(_start, _end);
            }
        }

        internal override void MakeFrom()
        {
            if (started || _isFrom)
            {
                return;
            }
            T current = _getter();
            _start = isRelative && _add != null ? _add(current, _end) : _end;
            _end = current;
            _isFrom = true;
            _setter(_start);
        }

        internal override void Render(float time)
        {
            _setter(_evaluate(_start, _end, EasedFraction(time)));
        }
    }

    public sealed class Sequence : Tween
    {
        private sealed class Item
        {
            internal Tween tween;
            internal TweenCallback callback;
            internal float start;
            internal bool done;
        }

        private readonly List<Item> _items = new List<Item>();
        private float _lastInsert;

        internal Sequence()
        {
        }

        internal override Ease DefaultEase
        {
            get { return Ease.Linear; }
        }

        public Sequence Append(Tween t)
        {
            return Insert(duration, t);
        }

        public Sequence Join(Tween t)
        {
            return Insert(_lastInsert, t);
        }

        public Sequence AppendInterval(float interval)
        {
            duration += interval;
            return this;
        }

        public Sequence AppendCallback(TweenCallback callback)
        {
            _items.Add(new Item { callback = callback, start = duration });
            return this;
        }

        private Sequence Insert(float at, Tween t)
        {
            if (t == null || !t.active || t.parent != null || t == this)
            {
                return this;
            }
            // A nested tween is run by the sequence: its delay becomes an offset in the sequence
            // and infinite loops count once.
            TweenManager.Remove(t);
            t.parent = this;
            at += t.delay;
            t.SetDelay(0f);
            if (t.loops < 0)
            {
                t.loops = 1;
            }
            _lastInsert = at;
            _items.Add(new Item { tween = t, start = at });
            duration = Math.Max(duration, at + t.FullDuration);
            return this;
        }

        internal override void Startup()
        {
        }

        // Moves the children forward to the sequence's eased time, in the order they were added,
        // so that a later tween on the same value starts from where the earlier one ended.
        internal override void Render(float time)
        {
            float now = duration > 0f ? EasedFraction(time) * duration : 0f;
            foreach (Item item in _items)
            {
                if (item.done || now < item.start)
                {
                    continue;
                }
                if (item.tween == null)
                {
                    item.done = true;
                    Call(item.callback);
                    continue;
                }
                Tween t = item.tween;
                var unityTarget = t.target as UnityEngine.Object;
                if (!ReferenceEquals(unityTarget, null) && UnityEngine.Object.IsNull(unityTarget))
                {
                    item.done = true;
                    continue;
                }
                // At the sequence's end every child is at its own end, whatever the rounding.
                float local = time >= duration ? t.FullDuration : Math.Min(now - item.start, t.FullDuration);
                bool finished = t.Goto(local);
                Call(t.onUpdate);
                if (finished)
                {
                    item.done = true;
                    t.complete = true;
                    Call(t.onComplete);
                }
            }
        }

        // Puts the children back to their start values, the last first, for the next loop.
        internal override void RewindLoop()
        {
            for (int i = _items.Count - 1; i >= 0; i--)
            {
                Item item = _items[i];
                item.done = false;
                if (item.tween != null)
                {
                    item.tween.Rewind();
                }
            }
        }

        internal void KillChildren()
        {
            foreach (Item item in _items)
            {
                if (item.tween != null)
                {
                    item.tween.Kill();
                }
            }
        }
    }

    internal static class Easing
    {
        private const float BackOvershoot = 1.70158f;

        internal static float Evaluate(Ease ease, float f)
        {
            if (f <= 0f)
            {
                return 0f;
            }
            if (f >= 1f)
            {
                return 1f;
            }
            switch (ease)
            {
                case Ease.InQuad:
                    return f * f;
                case Ease.OutQuad:
                    return f * (2f - f);
                case Ease.OutSine:
                    return (float)Math.Sin(f * Math.PI / 2);
                case Ease.InCubic:
                    return f * f * f;
                case Ease.OutCubic:
                    f -= 1f;
                    return f * f * f + 1f;
                case Ease.OutBack:
                    f -= 1f;
                    return f * f * ((BackOvershoot + 1f) * f + BackOvershoot) + 1f;
                default:
                    return f;
            }
        }
    }
}
