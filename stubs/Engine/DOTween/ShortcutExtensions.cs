// Stand-in for DOTween's shortcut extensions: Transform.DOMove, Transform.DORotate, AudioSource.DOFade and DOKill.
using UnityEngine;

namespace DG.Tweening
{
    public static class ShortcutExtensions
    {
        public static Tweener DOMove(this Transform target, Vector3 endValue, float duration)
        {
            var start = Vector3.zero;
            return TweenRunner.Add(new Tweener(target, duration, () => start = target.position, t => target.position = Vector3.LerpUnclamped(start, endValue, t)));
        }

        // RotateMode.Fast turns each angle the shortest way.
        public static Tweener DORotate(this Transform target, Vector3 endValue, float duration, RotateMode mode = RotateMode.Fast)
        {
            var start = Vector3.zero;
            var change = Vector3.zero;
            return TweenRunner.Add(new Tweener(target, duration, () =>
            {
                start = target.eulerAngles;
                change = new Vector3(Mathf.DeltaAngle(start.x, endValue.x), Mathf.DeltaAngle(start.y, endValue.y), Mathf.DeltaAngle(start.z, endValue.z));
            }, t => target.eulerAngles = start + change * t));
        }

        public static Tweener DOFade(this AudioSource target, float endValue, float duration)
        {
            float start = 0;
            return TweenRunner.Add(new Tweener(target, duration, () => start = target.volume, t => target.volume = start + (endValue - start) * t));
        }

        // Stops the tweens on the target, without their OnComplete.
        public static void DOKill(this Component target)
        {
            // DOTween's DOKill also takes a complete flag and returns how many tweens it killed;
            // this one has neither.
            TweenRunner.Kill(target);
        }
    }
}
