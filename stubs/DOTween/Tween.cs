// Stand-in for the DOTween tweening library (tweens, sequences, the DOTween class), written from the game's callers.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace DG.Tweening
{
    public delegate void TweenCallback();
    public enum LoopType { Restart, Yoyo }
    public enum RotateMode { Fast, LocalAxisAdd }
    public enum LogBehaviour { ErrorsOnly }

    /// <summary>A timed animation: delay, then loops of duration, each eased; advanced by TweenManager.</summary>
    public abstract class Tween
    {
        internal object target;
        internal float delay, duration, elapsed, seqAt, seqLast = -1;
        internal int loops = 1;
        internal LoopType loopType;
        internal Ease ease = Ease.OutQuad;
        internal bool relative, started, killed, inSequence;
        internal TweenCallback onComplete;

        internal abstract void Startup();
        internal abstract void Apply(float easedPosition);

        internal float Full => loops < 0 ? float.PositiveInfinity : delay + duration * loops;
        internal bool Dead => target is UnityEngine.Object o && o == null;

        /// <summary>Duration of all loops, without the delay.</summary>
        public float Duration() => loops < 0 ? float.PositiveInfinity : duration * loops;

        /// <summary>Sets the target to time t (counted from before the delay); starts it on first reach.</summary>
        internal void Goto(float t)
        {
            if (Dead) return;
            if (t < delay) { if (!started) return; t = delay; }
            if (!started) { started = true; Startup(); }
            float d = t - delay, p = 1;
            int loop = loops < 0 ? 0 : loops - 1;
            if (duration > 0 && (loops < 0 || d < duration * loops)) { loop = (int)(d / duration); p = d / duration - loop; }
            if (loopType == LoopType.Yoyo && loop % 2 == 1) p = 1 - p;
            Apply(Eases.Evaluate(ease, p));
        }
    }

    /// <summary>A tween of one value through a getter and a setter.</summary>
    public class Tweener : Tween
    {
        internal Action startup;
        internal Action<float> apply;
        internal override void Startup() => startup();
        internal override void Apply(float e) => apply(e);
    }

    /// <summary>Tweens placed on a timeline, played as one tween.</summary>
    public sealed class Sequence : Tween
    {
        readonly List<Tween> _children = new List<Tween>();
        float _lastAt;

        internal Sequence() { ease = Ease.Linear; }

        public Sequence Append(Tween t) => Insert(duration, t);
        public Sequence Join(Tween t) => Insert(_lastAt, t);

        public Sequence Insert(float atPosition, Tween t)
        {
            t.inSequence = true;
            t.seqAt = _lastAt = atPosition;
            _children.Add(t);
            duration = Math.Max(duration, atPosition + t.Full);
            return this;
        }

        internal override void Startup() { }

        internal override void Apply(float e)
        {
            float time = e * duration;
            for (int i = _children.Count - 1; i >= 0; i--)
                if (time < _children[i].seqAt && _children[i].started) Set(_children[i], 0);
            foreach (Tween c in _children)
                if (time >= c.seqAt) Set(c, time - c.seqAt);
        }

        static void Set(Tween c, float local)
        {
            local = Math.Min(local, c.Full);
            if (local == c.seqLast) return;
            c.seqLast = local;
            c.Goto(local);
        }
    }

    /// <summary>Advances every running tween once a frame, after LateUpdate, in scaled time.</summary>
    internal static class TweenManager
    {
        internal static readonly List<Tween> Active = new List<Tween>();

        /// <summary>
        /// Tweens advance after LateUpdate in this stub, unlike DOTween, whose default update type
        /// advances them during Update.
        /// </summary>
        static TweenManager() { PlayerLoop.Tweens += Update; }

        internal static T Add<T>(T t) where T : Tween { Active.Add(t); return t; }

        static void Update()
        {
            float dt = Time.deltaTime;
            foreach (Tween t in Active.ToArray())
            {
                if (t.killed || t.inSequence) continue;
                if (t.Dead) { t.killed = true; continue; }
                t.elapsed += dt;
                t.Goto(t.elapsed);
                if (t.elapsed >= t.Full && !t.killed) { t.killed = true; t.onComplete?.Invoke(); }
            }
            Active.RemoveAll(t => t.killed || t.inSequence);
        }
    }

    public static class DOTween
    {
        /// <summary>Settings are accepted and have no effect here.</summary>
        public static void Init(bool? recycleAllByDefault = null, bool? useSafeMode = null, LogBehaviour? logBehaviour = null) { }

        public static Sequence Sequence() => TweenManager.Add(new Sequence());

        public static Tweener To(Func<Vector3> getter, Action<Vector3> setter, Vector3 endValue, float duration) => V(null, getter, setter, endValue, duration);
        public static Tweener To(Func<Color> getter, Action<Color> setter, Color endValue, float duration) => C(null, getter, setter, endValue, duration);

        /// <summary>Kills every running tween on target; returns how many (every caller leaves complete false).</summary>
        public static int Kill(object target, bool complete = false)
        {
            // complete is ignored in this stub, unlike DOTween, which with complete true sends
            // each tween to its end value and fires its OnComplete before killing it.
            int n = 0;
            foreach (Tween t in TweenManager.Active.ToArray())
                if (!t.killed && !t.inSequence && ReferenceEquals(t.target, target)) { n++; t.killed = true; }
            return n;
        }

        internal static Tweener Make<T>(object target, Func<T> get, Action<T> set, T end, float dur, Func<T, T, float, T> lerp, Func<T, T, T> add)
        {
            Tweener t = new Tweener { target = target, duration = dur };
            T from = default, to = end;
            t.startup = () => { from = get(); to = t.relative ? add(from, end) : end; };
            t.apply = e => set(lerp(from, to, e));
            return TweenManager.Add(t);
        }

        internal static Tweener F(object target, Func<float> get, Action<float> set, float end, float dur) =>
            Make(target, get, set, end, dur, (a, b, e) => a + (b - a) * e, (a, b) => a + b);
        internal static Tweener V(object target, Func<Vector3> get, Action<Vector3> set, Vector3 end, float dur) =>
            Make(target, get, set, end, dur, (a, b, e) => a + (b - a) * e, (a, b) => a + b);
        internal static Tweener C(object target, Func<Color> get, Action<Color> set, Color end, float dur) =>
            Make(target, get, set, end, dur, (a, b, e) => new Color(a.r + (b.r - a.r) * e, a.g + (b.g - a.g) * e, a.b + (b.b - a.b) * e, a.a + (b.a - a.a) * e),
                (a, b) => new Color(a.r + b.r, a.g + b.g, a.b + b.b, a.a + b.a));
    }
}
