// Stand-in for the Unity player loop: steps frames, runs behaviours and coroutines, and is driven by the host and tests.
using System;
using System.Collections;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Reflection;
using System.Threading;

namespace UnityEngine
{
    public static class Engine
    {
        internal static readonly List<GameObject> Objects = new List<GameObject>();
        internal static readonly List<MonoBehaviour> Behaviours = new List<MonoBehaviour>();
        private static readonly List<Coroutine> _coroutines = new List<Coroutine>();
        private static readonly List<KeyValuePair<Object, float>> _destroys = new List<KeyValuePair<Object, float>>();
        private static readonly ConcurrentQueue<Action> _posted = new ConcurrentQueue<Action>();
        private static readonly List<string> _output = new List<string>();
        private static readonly Stopwatch _clock = Stopwatch.StartNew();

        internal static float FrameTime;
        internal static float DeltaTime;
        internal static int FrameCount;

        // Application.persistentDataPath (PlayerPrefs live here); a Resources folder searched first;
        // Application.systemLanguage.
        public static string DataPath;
        public static string ResourcesOverride;
        public static SystemLanguage Language = LanguageOf(CultureInfo.CurrentUICulture.Name);

        // Raised at the start of each frame on the main thread.
        public static event Action BeforeFrame;

        // Set by Application.Quit().
        public static bool Quit { get; internal set; }

        // Lines printed so far.
        public static List<string> Output
        {
            get { return _output; }
        }

        internal static float Now
        {
            get { return (float)_clock.Elapsed.TotalSeconds; }
        }

        // Prints a line to the console and keeps it in Output.
        public static void Log(string line)
        {
            lock (_output)
            {
                _output.Add(line);
                Console.Out.WriteLine(line);
            }
        }

        // Runs the action on the main thread at the start of the next frame (any thread may call).
        public static void Post(Action action)
        {
            _posted.Enqueue(action);
        }

        // One frame: posted work, BeforeFrame, Start, Update, coroutines, LateUpdate, 2D triggers,
        // deferred destroys.
        public static void Step()
        {
            float now = Now;
            DeltaTime = FrameCount == 0 ? 0 : Math.Min(now - FrameTime, 1f / 3);
            FrameTime = now;
            FrameCount++;
            Action action;
            for (int n = _posted.Count; n > 0 && _posted.TryDequeue(out action); n--)
            {
                Safe(action);
            }
            if (BeforeFrame != null)
            {
                Safe(BeforeFrame);
            }
            StartBehaviours();
            CallAll(h => h.Update);
            RunCoroutines();
            CallAll(h => h.LateUpdate);
            // 2D triggers are checked once per frame after LateUpdate; Unity steps physics in its
            // fixed-timestep loop before Update, a stage this loop does not have.
            Physics2D.Step();
            ProcessDestroys();
        }

        // Steps paced to Application.targetFrameRate for this many real seconds.
        public static void RunFor(float seconds)
        {
            float end = Now + seconds;
            while (!Quit && Now < end)
            {
                Step();
                Pace(end);
            }
        }

        // Steps paced to Application.targetFrameRate until Application.Quit().
        public static void Run()
        {
            // Quit only ends this loop and calls no OnApplicationQuit or OnDestroy, which Unity
            // sends to live behaviours when the player quits.
            while (!Quit)
            {
                Step();
                Pace(float.MaxValue);
            }
        }

        private static void CallAll(Func<MonoBehaviour.Hooks, MethodInfo> hook)
        {
            foreach (var b in Behaviours.ToArray())
            {
                if (b._started && hook(b.hooks) != null && b.isActiveAndEnabled)
                {
                    Call(b, hook(b.hooks));
                }
            }
        }

        private static void Pace(float end)
        {
            // Unity with targetFrameRate -1 does not pace to 60: by default it runs unlimited on
            // desktop with vSync off and at 30 on mobile.
            int rate = Application.targetFrameRate > 0 ? Application.targetFrameRate : 60;
            float wait = Math.Min(FrameTime + 1f / rate, end) - Now;
            if (wait > 0)
            {
                Thread.Sleep(TimeSpan.FromSeconds(wait));
            }
        }

        // OnApplicationFocus(focus) on every behaviour of an active object.
        public static void SendFocus(bool focus)
        {
            foreach (var b in Behaviours.ToArray())
            {
                if (b._awoken && b.hooks.OnApplicationFocus != null && !b._destroyed && b.gameObject.activeInHierarchy)
                {
                    Call(b, b.hooks.OnApplicationFocus, focus);
                }
            }
        }

        // For tests: destroys every GameObject now, drops coroutines, posted work, output and
        // loaded assets, clears Quit and reloads PlayerPrefs from DataPath.
        public static void Reset()
        {
            foreach (var go in Objects.ToArray())
            {
                if (!go._destroyed && go.transform.parent == null)
                {
                    DestroyNow(go);
                }
            }
            Objects.Clear();
            Behaviours.Clear();
            _coroutines.Clear();
            _destroys.Clear();
            Physics2D.Colliders.Clear();
            Action action;
            while (_posted.TryDequeue(out action))
            {
            }
            Quit = false;
            Application.targetFrameRate = -1;
            PlayerPrefs.Reload();
            Resources.Clear();
            Social.Reset();
            lock (_output)
            {
                _output.Clear();
            }
        }

        // The active GameObjects as a tree: name and position; tagged siblings folded to `Tag xN`.
        public static void PrintWorld(TextWriter w)
        {
            var roots = Objects.FindAll(go => !go._destroyed && go.transform.parent == null);
            PrintLevel(w, roots.ConvertAll(go => go.transform), 0);
        }

        private static void PrintLevel(TextWriter w, List<Transform> level, int depth)
        {
            var shown = level.FindAll(t => t.gameObject.activeSelf && (t.gameObject.hideFlags & HideFlags.HideInHierarchy) == 0);
            var printedTags = new HashSet<string>();
            string indent = new string(' ', depth * 2);
            foreach (var t in shown)
            {
                var go = t.gameObject;
                int count = go.tag == "Untagged" ? 1 : shown.FindAll(o => o.gameObject.tag == go.tag).Count;
                if (count > 1)
                {
                    if (printedTags.Add(go.tag))
                    {
                        w.WriteLine(indent + go.tag + " x" + count);
                    }
                    continue;
                }
                var p = t.position;
                w.WriteLine(indent + go.name + " (" + Round(p.x) + ", " + Round(p.y) + ")");
                PrintLevel(w, t.children, depth + 1);
            }
        }

        private static string Round(float v)
        {
            return (Math.Round(v, 2) + 0.0).ToString("0.##", CultureInfo.InvariantCulture);
        }

        internal static SystemLanguage LanguageOf(string culture)
        {
            culture = culture.ToLowerInvariant();
            if (culture.StartsWith("zh"))
            {
                return culture.Contains("tw") || culture.Contains("hk") || culture.Contains("hant") ? SystemLanguage.ChineseTraditional : SystemLanguage.ChineseSimplified;
            }
            // Other languages by the English name of the culture's language: de-DE is German.
            SystemLanguage language;
            return Enum.TryParse(new CultureInfo(culture.Split('-')[0]).EnglishName, out language) ? language : SystemLanguage.Unknown;
        }

        // ---- lifecycle ----

        internal static void Awake(MonoBehaviour b)
        {
            if (b._awoken || b._destroyed)
            {
                return;
            }
            b._awoken = true;
            if (b.hooks.Awake != null)
            {
                Call(b, b.hooks.Awake);
            }
        }

        private static void StartBehaviours()
        {
            for (bool again = true; again;)
            {
                again = false;
                foreach (var b in Behaviours.ToArray())
                {
                    if (!b._started && b._awoken && b.isActiveAndEnabled)
                    {
                        b._started = true;
                        again = true;
                        if (b.hooks.Start != null)
                        {
                            var routine = Call(b, b.hooks.Start) as IEnumerator;
                            if (routine != null)
                            {
                                StartCoroutine(b, routine);
                            }
                        }
                    }
                }
            }
        }

        internal static object Call(MonoBehaviour b, MethodInfo m, params object[] args)
        {
            try
            {
                return m.Invoke(b, args.Length == 0 ? null : args);
            }
            catch (Exception e)
            {
                LogException(e);
                return null;
            }
        }

        internal static void Safe(Action action)
        {
            try
            {
                action();
            }
            catch (Exception e)
            {
                LogException(e);
            }
        }

        // Prints an exception as Unity's console does: `error: Type: message` and where it came from.
        internal static void LogException(Exception e)
        {
            while (e is TargetInvocationException && e.InnerException != null)
            {
                e = e.InnerException;
            }
            string where = (e.StackTrace ?? string.Empty).Trim().Split('\n')[0].Trim();
            Log("error: " + e.GetType().Name + ": " + e.Message + (where.Length > 0 ? " " + where : string.Empty));
        }

        // ---- coroutines ----

        internal static Coroutine StartCoroutine(MonoBehaviour owner, IEnumerator routine)
        {
            var c = new Coroutine { owner = owner };
            c.stack.Push(routine);
            Advance(c);
            if (!c.done)
            {
                _coroutines.Add(c);
            }
            return c;
        }

        internal static void StopCoroutines(MonoBehaviour owner)
        {
            foreach (var c in _coroutines)
            {
                if (ReferenceEquals(c.owner, owner))
                {
                    c.done = true;
                }
            }
        }

        private static void RunCoroutines()
        {
            foreach (var c in _coroutines.ToArray())
            {
                if (!c.done && c.owner._destroyed)
                {
                    c.done = true;
                }
                if (!c.done && Ready(c))
                {
                    Advance(c);
                }
            }
            _coroutines.RemoveAll(c => c.done);
        }

        private static bool Ready(Coroutine c)
        {
            if (c.frame >= FrameCount)
            {
                return false;
            }
            if (c.wait is WaitForSeconds)
            {
                return FrameTime >= c.resumeAt;
            }
            if (c.wait is Coroutine)
            {
                return ((Coroutine)c.wait).done;
            }
            if (c.wait is AsyncOperation)
            {
                return ((AsyncOperation)c.wait).isDone;
            }
            return true;
        }

        // Runs the coroutine to its next wait: a nested enumerator runs to its end first.
        private static void Advance(Coroutine c)
        {
            while (!c.done)
            {
                var top = c.stack.Peek();
                bool more;
                try
                {
                    more = top.MoveNext();
                }
                catch (Exception e)
                {
                    LogException(e);
                    c.done = true;
                    return;
                }
                if (!more)
                {
                    c.stack.Pop();
                    c.done = c.stack.Count == 0;
                    continue;
                }
                object y = top.Current;
                if (y is IEnumerator)
                {
                    c.stack.Push((IEnumerator)y);
                    continue;
                }
                if (y is Coroutine && ((Coroutine)y).done)
                {
                    continue;
                }
                c.wait = y;
                c.frame = FrameCount;
                if (y is WaitForSeconds)
                {
                    c.resumeAt = FrameTime + ((WaitForSeconds)y).seconds;
                }
                return;
            }
        }

        // ---- destroy ----

        internal static void ScheduleDestroy(Object obj, float delay)
        {
            _destroys.Add(new KeyValuePair<Object, float>(obj, FrameTime + delay));
        }

        private static void ProcessDestroys()
        {
            if (_destroys.Count == 0)
            {
                return;
            }
            foreach (var pair in _destroys.ToArray())
            {
                if (pair.Value <= FrameTime)
                {
                    _destroys.Remove(pair);
                    DestroyNow(pair.Key);
                }
            }
            Objects.RemoveAll(go => go._destroyed);
            Behaviours.RemoveAll(b => b._destroyed);
            Physics2D.Colliders.RemoveAll(c => c._destroyed);
        }

        internal static void DestroyNow(Object obj)
        {
            if (obj._destroyed)
            {
                return;
            }
            var go = obj as GameObject;
            if (go != null)
            {
                if (go.transform.parent != null)
                {
                    go.transform.parent.children.Remove(go.transform);
                }
                DestroyTree(go);
                return;
            }
            var c = obj as Component;
            if (c != null && !(c is Transform))
            {
                c.gameObject.components.Remove(c);
                DestroyComponent(c);
                return;
            }
            obj._destroyed = true;
        }

        private static void DestroyTree(GameObject go)
        {
            go._destroyed = true;
            foreach (var c in go.components.ToArray())
            {
                DestroyComponent(c);
            }
            foreach (var child in go.transform.children.ToArray())
            {
                DestroyTree(child.gameObject);
            }
        }

        private static void DestroyComponent(Component c)
        {
            c._destroyed = true;
            var b = c as MonoBehaviour;
            if (!(b is null) && b._awoken)
            {
                StopCoroutines(b);
                if (b.hooks.OnDestroy != null)
                {
                    Call(b, b.hooks.OnDestroy);
                }
            }
        }
    }
}
