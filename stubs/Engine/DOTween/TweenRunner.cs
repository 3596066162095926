// Stand-in for DOTween's updater: a behaviour on a hidden GameObject that updates every tween each frame.
using System.Collections.Generic;
using UnityEngine;

namespace DG.Tweening
{
    internal sealed class TweenRunner : MonoBehaviour
    {
        private static TweenRunner _instance;
        private static readonly List<Tweener> _tweens = new List<Tweener>();

        // The runner, made again (with no tweens) when the world was reset.
        internal static void Ensure()
        {
            if (_instance == null)
            {
                _tweens.Clear();
                // Unlike DOTween, which marks its [DOTween] object DontDestroyOnLoad, this one is
                // not kept across scene loads.
                var go = new GameObject("[DOTween]");
                go.hideFlags = HideFlags.HideInHierarchy;
                _instance = go.AddComponent<TweenRunner>();
            }
        }

        internal static Tweener Add(Tweener tween)
        {
            Ensure();
            _tweens.Add(tween);
            return tween;
        }

        internal static void Kill(Object target)
        {
            foreach (var tween in _tweens)
            {
                if (ReferenceEquals(tween._target, target))
                    tween.Kill();
            }
        }

        private void Update()
        {
            foreach (var tween in _tweens.ToArray())
            {
                bool running;
                try
                {
                    running = tween.Update();
                }
                catch (System.Exception e)
                {
                    Engine.LogException(e);
                    running = false;
                }
                if (!running)
                {
                    tween.killed = true;
                    _tweens.Remove(tween);
                }
            }
        }
    }
}
