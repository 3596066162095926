// Stand-in for the phone's touch screen and display: runs device commands against the FairyGUI tree and prints the screen.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using UnityEngine;

namespace FairyGUI
{
    public static class Device
    {
        private static readonly ConcurrentQueue<string> _lines = new ConcurrentQueue<string>();
        private static readonly Stopwatch _clock = Stopwatch.StartNew();
        private static double _resumeAt;
        private static bool _attached;
        private static GObject _held;
        private static Vector2 _heldAt;

        public static void Execute(string line)
        {
            line = line.Trim();
            if (line.Length == 0 || line.StartsWith("#"))
                return;
            string[] words = line.Split(' ', 3, StringSplitOptions.RemoveEmptyEntries);
            string cmd = words[0];
            string arg = words.Length > 1 ? words[1] : string.Empty;
            string rest = words.Length > 2 ? words[2] : string.Empty;
            try
            {
                switch (cmd)
                {
                    case "wait": Engine.RunFor(float.Parse(arg, CultureInfo.InvariantCulture)); return;
                    case "focus": Engine.SendFocus(arg == "1"); return;
                    case "quit": Application.Quit(); return;
                    case "show":
                        foreach (string l in Show().Split('\n'))
                        {
                            if (l.Length > 0)
                                Engine.Log(l.TrimEnd('\r'));
                        }
                        return;
                    case "click": case "type": case "down": case "up": case "drag": case "page":
                        break;
                    default: Engine.Log("error: unknown command " + line); return;
                }
                GObject obj = Find(arg);
                if (obj == null)
                {
                    Engine.Log("error: no " + arg);
                    return;
                }
                Vector2 centre = obj.TransformPoint(obj.size / 2, null);
                switch (cmd)
                {
                    case "click": Click(obj, centre); break;
                    case "type": obj.text = rest; break;
                    case "down": Touch(obj, centre, true); break;
                    case "up":
                        Touch(obj, _held == obj ? _heldAt : centre, false);
                        break;
                    case "drag":
                        string[] d = rest.Split(' ', StringSplitOptions.RemoveEmptyEntries);
                        Touch(obj, centre, true);
                        Vector2 to = centre + new Vector2(float.Parse(d[0], CultureInfo.InvariantCulture), float.Parse(d[1], CultureInfo.InvariantCulture));
                        if (Touchable(obj))
                            Fire(obj, o => o.onTouchMove, to);
                        _heldAt = to;
                        break;
                    case "page":
                        GList list = obj.asList;
                        if (list == null)
                        {
                            Engine.Log("error: " + arg + " is not a list");
                            return;
                        }
                        list.scrollPane.currentPageX = int.Parse(rest, CultureInfo.InvariantCulture);
                        list.scrollPane.onScrollEnd.Call();
                        break;
                }
            }
            catch (Exception e)
            {
                Engine.Log("error: " + e);
            }
        }

        // A touch lands only on an enabled, touchable object under enabled, touchable parents.
        private static bool Touchable(GObject obj)
        {
            for (GObject o = obj; o != null; o = o.parent)
            {
                if (!o.enabled || !o.touchable)
                    return false;
            }
            return true;
        }

        private static void Touch(GObject obj, Vector2 at, bool begin)
        {
            _held = begin ? obj : null;
            _heldAt = at;
            if (Touchable(obj))
                Fire(obj, begin ? o => o.onTouchBegin : o => o.onTouchEnd, at);
        }

        // Touch and release: touch events, the button sound, then onClick bubbling up with a list's onClickItem.
        private static void Click(GObject obj, Vector2 at)
        {
            if (!Touchable(obj))
                return;
            GRoot.inst.touchTarget = obj;
            Fire(obj, o => o.onTouchBegin, at);
            Fire(obj, o => o.onTouchEnd, at);
            if (UIConfig.buttonSound != null)
                GRoot.inst.PlayOneShotSound(UIConfig.buttonSound);
            var ie = new InputEvent { x = at.x, y = at.y };
            List<GObject> chain = Chain(obj);
            for (int i = 0; i < chain.Count; i++)
            {
                chain[i].onClick.Fire(null, ie);
                if (i + 1 < chain.Count && chain[i + 1] is GList list)
                    list.onClickItem.Fire(chain[i], ie);
            }
            if (obj is GTextField)
            {
                Match link = Regex.Match(obj.text, "(?:href=[\"']?|\\[url=)([^\"'\\]> ]+)");
                if (link.Success)
                    obj.onClickLink.Fire(link.Groups[1].Value, ie);
            }
        }

        private static List<GObject> Chain(GObject obj)
        {
            var chain = new List<GObject>();
            for (GObject o = obj; o != null; o = o.parent)
                chain.Add(o);
            return chain;
        }

        // The event runs on the object, then on each parent up to the root.
        private static void Fire(GObject obj, Func<GObject, EventListener> listener, Vector2 at)
        {
            var ie = new InputEvent { x = at.x, y = at.y };
            foreach (GObject o in Chain(obj))
                listener(o).Fire(null, ie);
        }

        // PATH: names and child indexes joined by '/', searched depth-first among visible objects, top-most first.
        public static GObject Find(string path)
        {
            return Search(GRoot.inst, path.Split('/'), 0);
        }

        private static GObject Search(GComponent scope, string[] segs, int i)
        {
            if (scope == null)
                return null;
            string seg = segs[i];
            if (int.TryParse(seg, NumberStyles.None, CultureInfo.InvariantCulture, out int index))
            {
                GObject c = index < scope.numChildren ? scope.GetChildAt(index) : null;
                if (c == null || !c.visible)
                    return null;
                return i == segs.Length - 1 ? c : Search(c.asCom, segs, i + 1);
            }
            for (int k = scope.numChildren - 1; k >= 0; k--)
            {
                GObject c = scope.GetChildAt(k);
                if (!c.visible)
                    continue;
                if (c.name == seg)
                {
                    GObject r = i == segs.Length - 1 ? c : Search(c.asCom, segs, i + 1);
                    if (r != null)
                        return r;
                }
                GObject deeper = Search(c.asCom, segs, i);
                if (deeper != null)
                    return deeper;
            }
            return null;
        }

        public static string Show()
        {
            var sb = new StringBuilder();
            GRoot root = GRoot.inst;
            sb.Append("GRoot").Append(root.modalWaiting ? " [waiting]" : string.Empty).Append('\n');
            for (int i = 0; i < root.numChildren; i++)
                ShowObject(sb, root.GetChildAt(i), 1);
            var world = new StringWriter();
            Engine.PrintWorld(world);
            sb.Append(world.ToString());
            return sb.ToString();
        }

        private static void ShowObject(StringBuilder sb, GObject obj, int depth)
        {
            if (!obj.visible)
                return;
            sb.Append(' ', depth * 2).Append(obj.name);
            if (obj.ownText.Length > 0)
                sb.Append(" \"").Append(obj.ownText.Replace("\n", "\\n")).Append('"');
            if (!string.IsNullOrEmpty(obj.ownIcon))
            {
                sb.Append(" url=").Append(obj.ownIcon);
                PackageItem item = obj is GLoader loader ? loader.contentItem : UIPackage.GetItemByURL(obj.ownIcon);
                if (item != null)
                    sb.Append(" (").Append(item.name).Append(')');
                else if (obj is GLoader l && l.texture != null)
                    sb.Append(" (").Append(l.texture.nativeTexture.width).Append('x').Append(l.texture.nativeTexture.height).Append(')');
                else if (obj is GLoader f && f.loadFailed)
                    sb.Append(" (failed)");
            }
            if (obj is GProgressBar bar)
                sb.Append(" value=").Append(bar.value.ToString(CultureInfo.InvariantCulture)).Append('/').Append(bar.max.ToString(CultureInfo.InvariantCulture));
            GComponent com = obj.asCom;
            if (com != null)
            {
                foreach (Controller c in com.controllers)
                    sb.Append(' ').Append(c.name).Append('=').Append(c.selectedIndex);
            }
            if (!obj.enabled)
                sb.Append(" [disabled]");
            sb.Append('\n');
            if (com != null)
            {
                for (int i = 0; i < com.numChildren; i++)
                    ShowObject(sb, com.GetChildAt(i), depth + 1);
            }
        }

        // Lines are read on a thread and run at the start of frames; `wait` holds the later ones back.
        public static void Attach(TextReader input)
        {
            if (!_attached)
            {
                _attached = true;
                Engine.BeforeFrame += Pump;
            }
            var reader = new Thread(() =>
            {
                string line;
                while ((line = input.ReadLine()) != null)
                    _lines.Enqueue(line);
                _lines.Enqueue(null);
            });
            reader.IsBackground = true;
            reader.Start();
        }

        private static void Pump()
        {
            while (!Engine.Quit && _clock.Elapsed.TotalSeconds >= _resumeAt && _lines.TryDequeue(out string line))
            {
                if (line == null)
                {
                    Application.Quit();
                    return;
                }
                string[] words = line.Trim().Split(' ', StringSplitOptions.RemoveEmptyEntries);
                if (words.Length == 2 && words[0] == "wait" && double.TryParse(words[1], NumberStyles.Float, CultureInfo.InvariantCulture, out double seconds))
                    _resumeAt = _clock.Elapsed.TotalSeconds + seconds;
                else
                    Execute(line);
            }
        }

        public static void Reset()
        {
            GRoot.Reset();
            UIPackage.RemoveAllPackages();
            Timers.Reset();
            UIConfig.buttonSound = null;
            UIObjectFactory.loaderType = null;
            _held = null;
        }
    }
}
