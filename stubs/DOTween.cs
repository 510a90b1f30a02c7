// Stand-in for DOTween (DG.Tweening): tweens advanced each frame by Host.onUpdate, with real eases.
using System;
using System.Collections.Generic;
using DG.Tweening.Core;
using UnityEngine;

namespace DG.Tweening.Core
{
    public delegate T DOGetter<out T>();
    public delegate void DOSetter<in T>(T pNewValue);
}

namespace DG.Tweening
{
    public delegate void TweenCallback();

    public enum Ease
    {
        Unset, Linear,
        InSine, OutSine, InOutSine,
        InQuad, OutQuad, InOutQuad,
        InCubic, OutCubic, InOutCubic,
        InBack, OutBack, InOutBack,
        InBounce, OutBounce, InOutBounce
    }

    public enum LoopType { Restart, Yoyo }

    public enum RotateMode { Fast, FastBeyond360 }

    public abstract class Tween
    {
        internal object target;
        internal float duration;
        internal float delayLeft;
        internal float elapsed;         // time inside the current loop
        internal int loops = 1;         // -1 = infinite
        internal int loopIndex;
        internal LoopType loopType;
        internal Ease ease = Ease.OutQuad;
        internal bool unscaled;
        internal bool active = true;
        internal bool playing = true;
        internal bool started;
        internal Action startup;        // captures start values on the first update after the delay
        internal Action<float> apply;   // sets the value for an eased position (0 = start, 1 = end)
        internal TweenCallback onComplete, onUpdate, onKill;

        // Advances by dt; returns true when the tween finished this step.
        internal bool Advance(float dt)
        {
            if (delayLeft > 0f)
            {
                delayLeft -= dt;
                if (delayLeft > 0f) return false;
                dt = -delayLeft;
                delayLeft = 0f;
            }
            if (!started)
            {
                started = true;
                startup?.Invoke();
            }
            elapsed += dt;
            bool done = false;
            if (duration <= 0f)
            {
                elapsed = 0f;
                loopIndex = loops < 0 ? 0 : Math.Max(loops - 1, 0);
                done = loops >= 0;
                ApplyAt(1f);
            }
            else
            {
                while (elapsed >= duration)
                {
                    if (loops >= 0 && loopIndex >= loops - 1)
                    {
                        done = true;
                        break;
                    }
                    elapsed -= duration;
                    loopIndex++;
                }
                ApplyAt(done ? 1f : elapsed / duration);
            }
            onUpdate?.Invoke();
            return done;
        }

        internal void ApplyAt(float t)
        {
            if (loopType == LoopType.Yoyo && loopIndex % 2 == 1) t = 1f - t;
            apply?.Invoke(Easing.Evaluate(ease, t));
        }

        internal void GoToEnd()
        {
            if (!started)
            {
                started = true;
                startup?.Invoke();
            }
            if (loops > 0) loopIndex = loops - 1;
            elapsed = duration;
            ApplyAt(1f);
        }
    }

    public class Tweener : Tween
    {
    }

    public static class Easing
    {
        public static float Evaluate(Ease ease, float t)
        {
            const float s = 1.70158f;
            switch (ease)
            {
                case Ease.Linear: return t;
                case Ease.InSine: return 1f - (float)Math.Cos(t * Math.PI / 2);
                case Ease.OutSine: return (float)Math.Sin(t * Math.PI / 2);
                case Ease.InOutSine: return -0.5f * ((float)Math.Cos(Math.PI * t) - 1f);
                case Ease.InQuad: return t * t;
                // Unset always gives OutQuad here; DOTween resolves Unset to
                // DOTween.defaultEaseType, which is OutQuad until changed, and this stub has no
                // such setting.
                case Ease.Unset:
                case Ease.OutQuad: return t * (2f - t);
                case Ease.InOutQuad: return t < 0.5f ? 2f * t * t : -1f + (4f - 2f * t) * t;
                case Ease.InCubic: return t * t * t;
                case Ease.OutCubic: { float u = t - 1f; return u * u * u + 1f; }
                case Ease.InOutCubic: return t < 0.5f ? 4f * t * t * t : (t - 1f) * (2f * t - 2f) * (2f * t - 2f) + 1f;
                case Ease.InBack: return t * t * ((s + 1f) * t - s);
                case Ease.OutBack: { float u = t - 1f; return u * u * ((s + 1f) * u + s) + 1f; }
                case Ease.InOutBack:
                {
                    const float s2 = s * 1.525f;
                    if (t < 0.5f) { float u = 2f * t; return 0.5f * (u * u * ((s2 + 1f) * u - s2)); }
                    float v = 2f * t - 2f;
                    return 0.5f * (v * v * ((s2 + 1f) * v + s2) + 2f);
                }
                case Ease.InBounce: return 1f - Bounce(1f - t);
                case Ease.OutBounce: return Bounce(t);
                case Ease.InOutBounce: return t < 0.5f ? (1f - Bounce(1f - 2f * t)) * 0.5f : Bounce(2f * t - 1f) * 0.5f + 0.5f;
            }
            return t;
        }

        static float Bounce(float t)
        {
            if (t < 1f / 2.75f) return 7.5625f * t * t;
            if (t < 2f / 2.75f) { t -= 1.5f / 2.75f; return 7.5625f * t * t + 0.75f; }
            if (t < 2.5f / 2.75f) { t -= 2.25f / 2.75f; return 7.5625f * t * t + 0.9375f; }
            t -= 2.625f / 2.75f;
            return 7.5625f * t * t + 0.984375f;
        }
    }

    public static class DOTween
    {
        static readonly List<Tween> tweens = new List<Tween>();
        static bool hooked;

        // Stand-in-only: number of live tweens.
        public static int ActiveTweenCount => tweens.Count;

        public static Tweener To(DOGetter<float> getter, DOSetter<float> setter, float endValue, float duration)
        {
            float start = 0f;
            var t = new Tweener { duration = duration };
            t.startup = () => start = getter();
            t.apply = p => setter(start + (endValue - start) * p);
            return Add(t);
        }

        internal static T Add<T>(T t) where T : Tween
        {
            if (!hooked)
            {
                hooked = true;
                Host.onUpdate += Update;
                Host.onReset += Clear;
            }
            tweens.Add(t);
            return t;
        }

        static void Clear()
        {
            foreach (var t in tweens) t.active = false;
            tweens.Clear();
            Host.onUpdate -= Update;
            Host.onReset -= Clear;
            hooked = false;
        }

        static void Update()
        {
            foreach (var t in tweens.ToArray())
            {
                if (!t.active || !t.playing) continue;
                if (t.target is UnityEngine.Object o && o == null)
                {
                    Remove(t);
                    continue;
                }
                if (t.Advance(t.unscaled ? Time.unscaledDeltaTime : Time.deltaTime) && t.active)
                {
                    t.onComplete?.Invoke();
                    Kill(t);
                }
            }
        }

        static void Remove(Tween t)
        {
            t.active = false;
            tweens.Remove(t);
        }

        internal static void Kill(Tween t)
        {
            if (!t.active) return;
            Remove(t);
            t.onKill?.Invoke();
        }

        internal static void Complete(Tween t)
        {
            if (!t.active) return;
            t.GoToEnd();
            t.onComplete?.Invoke();
            Kill(t);
        }

        public static int Kill(object target, bool complete = false)
        {
            int n = 0;
            foreach (var t in tweens.ToArray())
            {
                if (!ReferenceEquals(t.target, target) || !t.active) continue;
                if (complete) Complete(t); else Kill(t);
                n++;
            }
            return n;
        }
    }

    public static class TweenSettingsExtensions
    {
        public static T SetEase<T>(this T t, Ease ease) where T : Tween { t.ease = ease; return t; }
        public static T SetUpdate<T>(this T t, bool isIndependentUpdate) where T : Tween { t.unscaled = isIndependentUpdate; return t; }
        public static T SetDelay<T>(this T t, float delay) where T : Tween { t.delayLeft = delay; return t; }
        public static T SetLoops<T>(this T t, int loops, LoopType loopType = LoopType.Restart) where T : Tween
        {
            t.loops = loops == 0 ? 1 : loops;
            t.loopType = loopType;
            return t;
        }
        public static T OnComplete<T>(this T t, TweenCallback action) where T : Tween { t.onComplete = action; return t; }
        public static T OnUpdate<T>(this T t, TweenCallback action) where T : Tween { t.onUpdate = action; return t; }
        public static T OnKill<T>(this T t, TweenCallback action) where T : Tween { t.onKill = action; return t; }
    }

    public static class TweenExtensions
    {
        public static void Kill(this Tween t, bool complete = false)
        {
            if (complete) DOTween.Complete(t); else DOTween.Kill(t);
        }
        public static void Complete(this Tween t) { DOTween.Complete(t); }
        public static T Pause<T>(this T t) where T : Tween { t.playing = false; return t; }
        public static T Play<T>(this T t) where T : Tween { t.playing = true; return t; }
        public static bool IsActive(this Tween t) { return t != null && t.active; }
        public static bool IsPlaying(this Tween t) { return t.active && t.playing; }
    }

    public static class ShortcutExtensions
    {
        static Tweener Make(object target, float duration, Action startup, Action<float> apply)
        {
            return DOTween.Add(new Tweener { target = target, duration = duration, startup = startup, apply = apply });
        }

        static Vector3 Lerp(Vector3 a, Vector3 b, float p) { return a + (b - a) * p; }

        static float Snap(float v, bool snapping) { return snapping ? (float)Math.Round(v) : v; }

        static Vector3 Snap(Vector3 v, bool snapping)
        {
            return snapping ? new Vector3(Snap(v.x, true), Snap(v.y, true), Snap(v.z, true)) : v;
        }

        public static Tweener DOMove(this Transform tr, Vector3 endValue, float duration, bool snapping = false)
        {
            Vector3 s = default;
            return Make(tr, duration, () => s = tr.position, p => tr.position = Snap(Lerp(s, endValue, p), snapping));
        }

        public static Tweener DOMoveX(this Transform tr, float endValue, float duration, bool snapping = false) => MoveAxis(tr, 0, endValue, duration, snapping);
        public static Tweener DOMoveY(this Transform tr, float endValue, float duration, bool snapping = false) => MoveAxis(tr, 1, endValue, duration, snapping);
        public static Tweener DOMoveZ(this Transform tr, float endValue, float duration, bool snapping = false) => MoveAxis(tr, 2, endValue, duration, snapping);

        static Tweener MoveAxis(Transform tr, int axis, float endValue, float duration, bool snapping)
        {
            float s = 0f;
            return Make(tr, duration, () => s = tr.position[axis], p =>
            {
                Vector3 v = tr.position;
                v[axis] = Snap(s + (endValue - s) * p, snapping);
                tr.position = v;
            });
        }

        public static Tweener DOLocalMove(this Transform tr, Vector3 endValue, float duration, bool snapping = false)
        {
            Vector3 s = default;
            return Make(tr, duration, () => s = tr.localPosition, p => tr.localPosition = Snap(Lerp(s, endValue, p), snapping));
        }

        public static Tweener DOScale(this Transform tr, Vector3 endValue, float duration)
        {
            Vector3 s = default;
            return Make(tr, duration, () => s = tr.localScale, p => tr.localScale = Lerp(s, endValue, p));
        }

        public static Tweener DOScale(this Transform tr, float endValue, float duration)
        {
            return tr.DOScale(new Vector3(endValue, endValue, endValue), duration);
        }

        public static Tweener DOScaleY(this Transform tr, float endValue, float duration)
        {
            float s = 0f;
            return Make(tr, duration, () => s = tr.localScale.y, p =>
            {
                Vector3 v = tr.localScale;
                v.y = s + (endValue - s) * p;
                tr.localScale = v;
            });
        }

        // Euler tween: Fast takes each axis the short way round, FastBeyond360 goes the full difference.
        static Vector3 EulerDelta(Vector3 from, Vector3 to, RotateMode mode)
        {
            Vector3 d = to - from;
            if (mode == RotateMode.Fast)
            {
                d.x = Wrap180(d.x);
                d.y = Wrap180(d.y);
                d.z = Wrap180(d.z);
            }
            return d;
        }

        static float Wrap180(float a)
        {
            a %= 360f;
            if (a > 180f) a -= 360f;
            if (a < -180f) a += 360f;
            return a;
        }

        public static Tweener DORotate(this Transform tr, Vector3 endValue, float duration, RotateMode mode = RotateMode.Fast)
        {
            Vector3 s = default, d = default;
            return Make(tr, duration,
                () => { s = tr.rotation.eulerAngles; d = EulerDelta(s, endValue, mode); },
                p => tr.rotation = Quaternion.Euler(s + d * p));
        }

        public static Tweener DOLocalRotate(this Transform tr, Vector3 endValue, float duration, RotateMode mode = RotateMode.Fast)
        {
            Vector3 s = default, d = default;
            return Make(tr, duration,
                () => { s = tr.localRotation.eulerAngles; d = EulerDelta(s, endValue, mode); },
                p => tr.localRotation = Quaternion.Euler(s + d * p));
        }

        public static Tweener DORotateQuaternion(this Transform tr, Quaternion endValue, float duration)
        {
            Quaternion s = Quaternion.identity;
            return Make(tr, duration, () => s = tr.rotation, p => tr.rotation = Slerp(s, endValue, p));
        }

        public static Tweener DOLookAt(this Transform tr, Vector3 towards, float duration)
        {
            Quaternion s = Quaternion.identity, e = Quaternion.identity;
            return Make(tr, duration,
                () =>
                {
                    s = tr.rotation;
                    Vector3 dir = towards - tr.position;
                    e = dir.sqrMagnitude > 1e-10f ? Quaternion.LookRotation(dir, Vector3.up) : s;
                },
                p => tr.rotation = Slerp(s, e, p));
        }

        public static Tweener DOAnchorPos(this RectTransform tr, Vector2 endValue, float duration, bool snapping = false)
        {
            Vector2 s = default;
            return Make(tr, duration, () => s = tr.anchoredPosition, p =>
            {
                Vector2 v = s + (endValue - s) * p;
                tr.anchoredPosition = snapping ? new Vector2(Snap(v.x, true), Snap(v.y, true)) : v;
            });
        }

        public static Tweener DOFade(this CanvasGroup target, float endValue, float duration)
        {
            float s = 0f;
            return Make(target, duration, () => s = target.alpha, p => target.alpha = s + (endValue - s) * p);
        }

        public static int DOKill(this Component target, bool complete = false)
        {
            return DOTween.Kill(target, complete);
        }

        // Spherical interpolation along the shorter arc; p may leave [0,1] for overshooting eases.
        static Quaternion Slerp(Quaternion a, Quaternion b, float p)
        {
            double dot = a.x * b.x + a.y * b.y + a.z * b.z + a.w * b.w;
            if (dot < 0)
            {
                dot = -dot;
                b = new Quaternion(-b.x, -b.y, -b.z, -b.w);
            }
            double wa, wb;
            if (dot > 0.9995)
            {
                wa = 1 - p;
                wb = p;
            }
            else
            {
                double theta = Math.Acos(dot);
                double sin = Math.Sin(theta);
                wa = Math.Sin((1 - p) * theta) / sin;
                wb = Math.Sin(p * theta) / sin;
            }
            double x = wa * a.x + wb * b.x, y = wa * a.y + wb * b.y, z = wa * a.z + wb * b.z, w = wa * a.w + wb * b.w;
            double len = Math.Sqrt(x * x + y * y + z * z + w * w);
            return new Quaternion((float)(x / len), (float)(y / len), (float)(z / len), (float)(w / len));
        }
    }
}
