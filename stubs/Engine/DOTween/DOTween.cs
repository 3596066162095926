// Stand-in for DOTween's entry point: DOTween.To for floats and colors, Init, defaultEaseType, and its enums and delegates.
using UnityEngine;

namespace DG.Tweening
{
    public delegate T DOGetter<out T>();

    public delegate void DOSetter<in T>(T value);

    public delegate void TweenCallback();

    // Every tween here is linear.
    public enum Ease
    {
        Linear
    }

    public enum LoopType
    {
        Restart,
        Yoyo
    }

    public enum RotateMode
    {
        Fast
    }

    public static class DOTween
    {
        /// <summary>
        /// No tween reads this field. In DOTween the default is Ease.OutQuad, and new tweens take
        /// it.
        /// </summary>
        public static Ease defaultEaseType = Ease.Linear;

        public static void Init()
        {
            TweenRunner.Ensure();
        }

        public static Tweener To(DOGetter<float> getter, DOSetter<float> setter, float endValue, float duration)
        {
            float start = 0;
            return TweenRunner.Add(new Tweener(null, duration, () => start = getter(), t => setter(start + (endValue - start) * t)));
        }

        public static Tweener To(DOGetter<Color> getter, DOSetter<Color> setter, Color endValue, float duration)
        {
            var start = Color.white;
            return TweenRunner.Add(new Tweener(null, duration, () => start = getter(), t => setter(Color.LerpUnclamped(start, endValue, t))));
        }
    }
}
