// Stand-in for FairyGUI's Timers: callbacks after an interval, repeated N times (0 = forever), and coroutines on a behaviour of its own.
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace FairyGUI
{
    public class Timers
    {
        private static Timers _inst;
        private TimersEngine _engine;
        internal readonly List<Entry> entries = new List<Entry>();

        internal class Entry
        {
            public float interval;
            public int repeat;
            public TimerCallback callback;
            public object param;
            public float due;
        }

        public static Timers inst
        {
            get
            {
                if (_inst == null)
                    _inst = new Timers();
                return _inst;
            }
        }

        internal static void Reset()
        {
            if (_inst != null)
                _inst.entries.Clear();
        }

        // The behaviour is made again when the engine has destroyed it.
        private TimersEngine Runner
        {
            get
            {
                if (_engine == null)
                {
                    var go = new GameObject("Timers");
                    go.hideFlags = HideFlags.HideInHierarchy;
                    _engine = go.AddComponent<TimersEngine>();
                }
                return _engine;
            }
        }

        // Adding a callback already waiting updates it instead.
        public void Add(float interval, int repeat, TimerCallback callback, object callbackParam = null)
        {
            Entry e = entries.Find(t => t.callback == callback);
            if (e == null)
            {
                e = new Entry { callback = callback };
                entries.Add(e);
            }
            e.interval = interval;
            e.repeat = repeat;
            e.param = callbackParam;
            // Due times here follow Time.time, which the time scale slows or stops; FairyGUI's own
            // Timers instead adds unscaled frame deltas to each entry's elapsed time.
            e.due = Time.time + interval;
            _ = Runner;
        }

        public Coroutine StartCoroutine(IEnumerator routine)
        {
            return Runner.StartCoroutine(routine);
        }

        internal void Update()
        {
            float now = Time.time;
            foreach (Entry e in entries.ToArray())
            {
                if (!entries.Contains(e) || now < e.due)
                    continue;
                if (e.repeat > 0 && --e.repeat == 0)
                    entries.Remove(e);
                else
                    e.due = now + e.interval;
                // Callback errors are always caught and logged here. FairyGUI's Timers catches
                // them only when Timers.catchCallbackExceptions is set, and otherwise lets them
                // propagate.
                try
                {
                    e.callback(e.param);
                }
                catch (Exception ex)
                {
                    Engine.Log("error: FairyGUI: timer callback error > " + ex);
                }
            }
        }
    }

    public class TimersEngine : MonoBehaviour
    {
        private void Update()
        {
            Timers.inst.Update();
        }
    }
}
