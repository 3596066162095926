// Stand-in for DOTween's Tween and Tweener: a linear change over real time with loops and callbacks.
using System;
using UnityEngine;

namespace DG.Tweening
{
    public class Tween
    {
        internal bool killed;

        // Stops the tween; with complete it first jumps to the end and calls OnComplete.
        public void Kill(bool complete = false)
        {
            if (killed)
            {
                return;
            }
            if (complete)
            {
                ((Tweener)this).Finish();
            }
            killed = true;
        }
    }

    public class Tweener : Tween
    {
        internal readonly UnityEngine.Object _target;
        private readonly bool _hasTarget;
        private readonly float _duration;
        private readonly Action _startup;
        private readonly Action<float> _apply;
        private TweenCallback _onComplete;
        private TweenCallback _onUpdate;
        private int _loops = 1;
        private LoopType _loopType;
        private float _startTime = -1;

        internal Tweener(UnityEngine.Object target, float duration, Action startup, Action<float> apply)
        {
            _target = target;
            _hasTarget = !ReferenceEquals(target, null);
            _duration = duration;
            _startup = startup;
            _apply = apply;
        }

        public Tweener OnComplete(TweenCallback action)
        {
            _onComplete = action;
            return this;
        }

        public Tweener OnUpdate(TweenCallback action)
        {
            _onUpdate = action;
            return this;
        }

        // loops -1: forever.
        public Tweener SetLoops(int loops, LoopType loopType = LoopType.Restart)
        {
            _loops = loops;
            _loopType = loopType;
            return this;
        }

        // One update: false once the tween is over. A destroyed target ends it quietly.
        internal bool Update()
        {
            if (killed || (_hasTarget && _target == null))
            {
                return false;
            }
            // Real time, so Time.timeScale has no effect here. DOTween tweens follow scaled time
            // by default unless SetUpdate(true) is called.
            float now = Time.realtimeSinceStartup;
            if (_startTime < 0)
            {
                _startTime = now;
                _startup();
            }
            float elapsed = now - _startTime;
            if (_loops > 0 && elapsed >= _duration * _loops)
            {
                Finish();
                killed = true;
                return false;
            }
            int loop = _duration > 0 ? (int)(elapsed / _duration) : 0;
            float t = _duration > 0 ? elapsed / _duration - loop : 1;
            _apply(_loopType == LoopType.Yoyo && loop % 2 == 1 ? 1 - t : t);
            if (_onUpdate != null)
            {
                _onUpdate();
            }
            return true;
        }

        internal void Finish()
        {
            if (_startTime < 0)
            {
                _startup();
            }
            _apply(_loopType == LoopType.Yoyo && _loops > 0 && _loops % 2 == 0 ? 0 : 1);
            if (_onUpdate != null)
            {
                _onUpdate();
            }
            if (_onComplete != null)
            {
                _onComplete();
            }
        }
    }
}
