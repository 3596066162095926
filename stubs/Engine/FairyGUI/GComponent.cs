// Stand-in for FairyGUI's GComponent: a container of children and controllers; its text/icon go to its `title`/`icon` child.
using System.Collections.Generic;

namespace FairyGUI
{
    public class GComponent : GObject
    {
        internal readonly List<GObject> children = new List<GObject>();
        internal readonly List<Controller> controllers = new List<Controller>();

        public int numChildren
        {
            get { return children.Count; }
        }

        /// <summary>
        /// FairyGUI's plain GComponent has no text of its own; routing text to a `title` child is
        /// what its GLabel and GButton do.
        /// </summary>
        public override string text
        {
            get { GObject t = GetChild("title"); return t != null ? t.text : _text; }
            set { GObject t = GetChild("title"); if (t != null) t.text = value; else base.text = value; }
        }

        public override string icon
        {
            get { GObject t = GetChild("icon"); return t != null ? t.icon : _icon; }
            set { GObject t = GetChild("icon"); if (t != null) t.icon = value; else base.icon = value; }
        }

        public GObject GetChild(string childName)
        {
            foreach (GObject c in children)
            {
                if (c.name == childName)
                    return c;
            }
            return null;
        }

        public GObject GetChildAt(int index)
        {
            return children[index];
        }

        public Controller GetController(string controllerName)
        {
            return controllers.Find(c => c.name == controllerName);
        }

        public GObject AddChild(GObject child)
        {
            return AddChildAt(child, children.Count);
        }

        /// <summary>
        /// An index outside 0..numChildren is clamped here, unlike FairyGUI, which throws.
        /// </summary>
        public virtual GObject AddChildAt(GObject child, int index)
        {
            if (child.parent != null)
            {
                if (child.parent == this && children.IndexOf(child) < index)
                    index--;
                child.parent.RemoveChild(child);
            }
            index = System.Math.Max(0, System.Math.Min(index, children.Count));
            children.Insert(index, child);
            child.parent = this;
            return child;
        }

        /// <summary>
        /// This stub disposes the object even when it was not a child; FairyGUI disposes only a
        /// child it actually removed.
        /// </summary>
        public virtual GObject RemoveChild(GObject child, bool dispose = false)
        {
            if (children.Remove(child))
                child.parent = null;
            if (dispose)
                child.Dispose();
            return child;
        }

        public void RemoveChildren(int beginIndex, int endIndex, bool dispose)
        {
            if (endIndex < 0 || endIndex >= children.Count)
                endIndex = children.Count - 1;
            for (int i = endIndex; i >= beginIndex; i--)
                RemoveChild(children[i], dispose);
        }

        public override void Dispose()
        {
            if (isDisposed)
                return;
            foreach (GObject c in children.ToArray())
                c.Dispose();
            base.Dispose();
        }
    }

    public class Controller
    {
        public string name;
        internal int pageCount;
        private int _selectedIndex;

        public int selectedIndex
        {
            get { return _selectedIndex; }
            set
            {
                if (value < -1 || (pageCount > 0 && value >= pageCount))
                    throw new System.ArgumentException("Invalid selected index " + value + " for controller " + name);
                _selectedIndex = value;
            }
        }

        public void SetSelectedIndex(int value)
        {
            selectedIndex = value;
        }
    }
}
