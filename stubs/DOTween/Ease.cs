// Stand-in for the DOTween tweening library (ease curves), written from the game's callers.
using System;

namespace DG.Tweening
{
    /// <summary>Easing curves; each In/Out/InOut triple follows the standard (Penner) curve.</summary>
    public enum Ease
    {
        Unset, Linear,
        InSine, OutSine, InOutSine, InQuad, OutQuad, InOutQuad, InCubic, OutCubic, InOutCubic,
        InQuart, OutQuart, InOutQuart, InQuint, OutQuint, InOutQuint, InExpo, OutExpo, InOutExpo,
        InBounce, OutBounce, InOutBounce
    }

    internal static class Eases
    {
        /// <summary>Eased position (0..1) of linear position t; Unset is the default OutQuad.</summary>
        internal static float Evaluate(Ease ease, float t)
        {
            if (ease == Ease.Unset) ease = Ease.OutQuad;
            if (ease == Ease.Linear) return t;
            int family = ((int)ease - 2) / 3, kind = ((int)ease - 2) % 3;
            if (kind == 0) return In(family, t);
            if (kind == 1) return 1 - In(family, 1 - t);
            return t < 0.5f ? In(family, 2 * t) / 2 : 1 - In(family, 2 - 2 * t) / 2;
        }

        static float In(int family, float t)
        {
            switch (family)
            {
                case 0: return 1 - MathF.Cos(t * MathF.PI / 2);
                case 5: return t <= 0 ? 0 : MathF.Pow(2, 10 * (t - 1));
                case 6: return 1 - OutBounce(1 - t);
                default: return MathF.Pow(t, family + 1); // Quad, Cubic, Quart, Quint
            }
        }

        static float OutBounce(float t)
        {
            const float k = 7.5625f, d = 2.75f;
            if (t < 1 / d) return k * t * t;
            if (t < 2 / d) { t -= 1.5f / d; return k * t * t + 0.75f; }
            if (t < 2.5f / d) { t -= 2.25f / d; return k * t * t + 0.9375f; }
            t -= 2.625f / d; return k * t * t + 0.984375f;
        }
    }
}
