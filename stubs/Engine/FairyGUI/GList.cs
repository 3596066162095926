// Stand-in for FairyGUI's GList and ScrollPane: items made from the list's default item, rendered through itemRenderer.
using System.Collections.Generic;

namespace FairyGUI
{
    public class GList : GComponent
    {
        internal PackageItem defaultItem;
        public ListItemRenderer itemRenderer;
        public EventListener onClickItem;
        public readonly ScrollPane scrollPane;
        private readonly List<GObject> _pool = new List<GObject>();

        public GList()
        {
            onClickItem = new EventListener(this, "onClickItem");
            scrollPane = new ScrollPane(this);
        }

        /// <summary>
        /// Does nothing here, so every item stays a real child. In FairyGUI, a virtual list builds
        /// only the items in view and reuses them.
        /// </summary>
        public void SetVirtual()
        {
        }

        // Every item is made and rendered: extra ones go back to the pool, missing ones come from it.
        public int numItems
        {
            get { return numChildren; }
            set
            {
                while (numChildren > value)
                {
                    GObject item = GetChildAt(numChildren - 1);
                    RemoveChild(item);
                    _pool.Add(item);
                }
                while (numChildren < value)
                    AddItemFromPool();
                if (itemRenderer != null)
                {
                    for (int i = 0; i < value; i++)
                        itemRenderer(i, GetChildAt(i));
                }
            }
        }

        public GObject AddItemFromPool(string url = null)
        {
            PackageItem pi = url != null ? UIPackage.GetItemByURL(url) : defaultItem;
            if (pi == null)
                return null;
            GObject item = _pool.Find(o => o.packageItem == pi);
            if (item != null)
                _pool.Remove(item);
            else
                item = UIPackage.Build(pi);
            return AddChild(item);
        }

        public override void Dispose()
        {
            foreach (GObject o in _pool)
                o.Dispose();
            _pool.Clear();
            base.Dispose();
        }
    }

    public class ScrollPane : EventDispatcher
    {
        public float percY;
        public int currentPageX;
        public EventListener onScrollEnd;
        private readonly GList _owner;

        public ScrollPane(GList owner)
        {
            _owner = owner;
            onScrollEnd = new EventListener(this, "onScrollEnd");
        }

        // At the bottom when scrolled all the way or when the items fit the list's height.
        public bool isBottomMost
        {
            get
            {
                float h = 0;
                for (int i = 0; i < _owner.numChildren; i++)
                    h += _owner.GetChildAt(i).height;
                return percY >= 1 || h <= _owner.height;
            }
        }

        /// <summary>
        /// The ani argument is ignored: percY jumps to 1, unlike FairyGUI, which scrolls the
        /// content and can animate the scroll.
        /// </summary>
        public void ScrollBottom(bool ani = false)
        {
            percY = 1;
        }
    }
}
