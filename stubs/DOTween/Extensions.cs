// Stand-in for the DOTween tweening library (shortcut and settings extensions), written from the game's callers.
using UnityEngine;
using UnityEngine.UI;

namespace DG.Tweening
{
    public static class TweenSettingsExtensions
    {
        /// <summary>Loops counts full passes (a Yoyo pass back counts as one); -1 loops for ever.</summary>
        public static T SetLoops<T>(this T t, int loops, LoopType loopType = LoopType.Restart) where T : Tween
        { t.loops = loops == 0 ? 1 : loops; t.loopType = loopType; return t; }
        public static T SetEase<T>(this T t, Ease ease) where T : Tween { t.ease = ease; return t; }
        public static T SetDelay<T>(this T t, float delay) where T : Tween { t.delay = delay; return t; }
        /// <summary>The end value becomes start + end.</summary>
        public static T SetRelative<T>(this T t, bool isRelative = true) where T : Tween { t.relative = isRelative; return t; }
        /// <summary>Called once when all loops are done.</summary>
        public static T OnComplete<T>(this T t, TweenCallback action) where T : Tween { t.onComplete = action; return t; }
    }

    public static class ShortcutExtensions
    {
        /// <summary>
        /// DOMove and DOMoveX take no snapping flag here, unlike DOTween, whose move shortcuts all
        /// accept an optional one that rounds the tweened values to whole numbers; only DOMoveY has
        /// it in this stub.
        /// </summary>
        public static Tweener DOMove(this Transform t, Vector3 endValue, float duration) =>
            DOTween.V(t, () => t.position, v => t.position = v, endValue, duration);
        public static Tweener DOMoveX(this Transform t, float endValue, float duration) =>
            DOTween.F(t, () => t.position.x, x => { Vector3 p = t.position; p.x = x; t.position = p; }, endValue, duration);
        public static Tweener DOMoveY(this Transform t, float endValue, float duration, bool snapping = false) =>
            DOTween.F(t, () => t.position.y, y => { Vector3 p = t.position; p.y = snapping ? Mathf.Round(y) : y; t.position = p; }, endValue, duration);

        /// <summary>Fast: the shortest way to the world euler angles; LocalAxisAdd: adds the angles to the local rotation.</summary>
        public static Tweener DORotate(this Transform t, Vector3 endValue, float duration, RotateMode mode = RotateMode.Fast)
        {
            if (mode == RotateMode.LocalAxisAdd)
                return DOTween.Make(t, () => t.localRotation, q => t.localRotation = q, Quaternion.identity, duration,
                    (from, _, e) => from * Quaternion.Euler(endValue * e), (a, _) => a);
            return DOTween.Make(t, () => t.eulerAngles, v => t.eulerAngles = v, endValue, duration,
                (a, b, e) => a + new Vector3(Wrap(b.x - a.x), Wrap(b.y - a.y), Wrap(b.z - a.z)) * e, (a, b) => a + b);
        }

        static float Wrap(float angle) => ((angle % 360f) + 540f) % 360f - 180f;

        public static Tweener DOScale(this Transform t, Vector3 endValue, float duration) =>
            DOTween.V(t, () => t.localScale, v => t.localScale = v, endValue, duration);
        public static Tweener DOScaleX(this Transform t, float endValue, float duration) =>
            DOTween.F(t, () => t.localScale.x, x => { Vector3 s = t.localScale; s.x = x; t.localScale = s; }, endValue, duration);
        public static Tweener DOScaleY(this Transform t, float endValue, float duration) =>
            DOTween.F(t, () => t.localScale.y, y => { Vector3 s = t.localScale; s.y = y; t.localScale = s; }, endValue, duration);

        /// <summary>Kills the tweens on this component.</summary>
        public static int DOKill(this Component c, bool complete = false) => DOTween.Kill(c, complete);

        public static Tweener DOFade(this SpriteRenderer r, float endValue, float duration) =>
            Fade(r, () => r.color, c => r.color = c, endValue, duration);
        public static Tweener DOFade(this Image i, float endValue, float duration) =>
            Fade(i, () => i.color, c => i.color = c, endValue, duration);
        public static Tweener DOFade(this Text t, float endValue, float duration) =>
            Fade(t, () => t.color, c => t.color = c, endValue, duration);
        public static Tweener DOColor(this Text t, Color endValue, float duration) =>
            DOTween.C(t, () => t.color, c => t.color = c, endValue, duration);

        public static Tweener DOOrthoSize(this Camera c, float endValue, float duration) =>
            DOTween.F(c, () => c.orthographicSize, s => c.orthographicSize = s, endValue, duration);

        static Tweener Fade(object target, System.Func<Color> get, System.Action<Color> set, float end, float duration) =>
            DOTween.F(target, () => get().a, a => { Color c = get(); c.a = a; set(c); }, end, duration);
    }
}
