// Stand-in for FairyGUI's GObject: a named UI object with its own GameObject, geometry, relations and touch events.
using System.Collections.Generic;
using DG.Tweening;
using UnityEngine;

namespace FairyGUI
{
    public enum RelationType
    {
        Left_Left,
        Top_Top,
        Size
    }

    public class DisplayObject
    {
        public GameObject gameObject;
    }

    public class GObject : EventDispatcher
    {
        public string name = string.Empty;
        public object data;
        public bool touchable = true;
        public bool enabled = true;
        public float alpha = 1;
        public float rotation;
        public GComponent parent;
        public DisplayObject displayObject = new DisplayObject();
        public EventListener onClick;
        public EventListener onTouchBegin;
        public EventListener onTouchMove;
        public EventListener onTouchEnd;
        public EventListener onClickLink;

        internal PackageItem packageItem;
        protected string _text = string.Empty;
        protected string _icon;
        private bool _visible = true;
        private float _x, _y, _width = 100, _height = 100;
        private Vector2 _pivot;
        private bool _pivotAsAnchor;
        private bool _disposed;
        private List<KeyValuePair<GObject, RelationType>> _dependants;

        public GObject()
        {
            onClick = new EventListener(this, "onClick");
            onTouchBegin = new EventListener(this, "onTouchBegin");
            onTouchMove = new EventListener(this, "onTouchMove");
            onTouchEnd = new EventListener(this, "onTouchEnd");
            onClickLink = new EventListener(this, "onClickLink");
            var go = new GameObject(GetType().Name);
            go.hideFlags = HideFlags.HideInHierarchy;
            displayObject.gameObject = go;
        }

        internal string ownText
        {
            get { return _text; }
        }

        internal string ownIcon
        {
            get { return _icon; }
        }

        internal bool isDisposed
        {
            get { return _disposed; }
        }

        public virtual string text
        {
            get { return _text; }
            set { _text = value ?? string.Empty; }
        }

        public virtual string icon
        {
            get { return _icon; }
            set { _icon = value; }
        }

        public bool visible
        {
            get { return _visible; }
            set { _visible = value; }
        }

        public float x
        {
            get { return _x; }
            set { SetXY(value, _y); }
        }

        public float y
        {
            get { return _y; }
            set { SetXY(_x, value); }
        }

        public Vector2 xy
        {
            get { return new Vector2(_x, _y); }
            set { SetXY(value.x, value.y); }
        }

        public float width
        {
            get { return _width; }
            set { SetSize(value, _height); }
        }

        /// <summary>
        /// There is no setter here, unlike FairyGUI, where height can be set; change it through
        /// SetSize or size.
        /// </summary>
        public float height
        {
            get { return _height; }
        }

        public Vector2 size
        {
            get { return new Vector2(_width, _height); }
            set { SetSize(value.x, value.y); }
        }

        private void SetXY(float xv, float yv)
        {
            float dx = xv - _x, dy = yv - _y;
            _x = xv;
            _y = yv;
            ForDependants((o, t) =>
            {
                if (t == RelationType.Left_Left && dx != 0)
                    o.x += dx;
                else if (t == RelationType.Top_Top && dy != 0)
                    o.y += dy;
            });
        }

        public void SetSize(float wv, float hv)
        {
            float dw = wv - _width, dh = hv - _height;
            _width = wv;
            _height = hv;
            ForDependants((o, t) =>
            {
                if (t == RelationType.Size && (dw != 0 || dh != 0))
                    o.SetSize(o.width + dw, o.height + dh);
            });
        }

        public void SetPivot(float xv, float yv, bool asAnchor = false)
        {
            _pivot = new Vector2(xv, yv);
            _pivotAsAnchor = asAnchor;
        }

        // The relation lives on the target: its moves and resizes carry over to this object.
        public void AddRelation(GObject target, RelationType relationType)
        {
            if (target._dependants == null)
                target._dependants = new List<KeyValuePair<GObject, RelationType>>();
            target._dependants.RemoveAll(p => p.Key._disposed);
            target._dependants.Add(new KeyValuePair<GObject, RelationType>(this, relationType));
        }

        private void ForDependants(System.Action<GObject, RelationType> apply)
        {
            if (_dependants == null)
                return;
            _dependants.RemoveAll(p => p.Key._disposed);
            foreach (var p in _dependants.ToArray())
                apply(p.Key, p.Value);
        }

        // Top-left corner in GRoot coordinates (translation only).
        internal Vector2 GlobalOrigin()
        {
            Vector2 p = Vector2.zero;
            for (GObject o = this; o != null; o = o.parent)
            {
                p += o.xy;
                if (o._pivotAsAnchor)
                    p -= new Vector2(o._pivot.x * o._width, o._pivot.y * o._height);
            }
            return p;
        }

        /// <summary>
        /// Scale and rotation are ignored here, unlike FairyGUI. A null targetSpace gives GRoot
        /// coordinates, as it does there.
        /// </summary>
        public Vector2 TransformPoint(Vector2 pt, GObject targetSpace)
        {
            Vector2 p = pt + GlobalOrigin();
            return targetSpace == null ? p : p - targetSpace.GlobalOrigin();
        }

        public Rect TransformRect(Rect rect, GObject targetSpace)
        {
            Vector2 p = TransformPoint(new Vector2(rect.x, rect.y), targetSpace);
            return new Rect(p.x, p.y, rect.width, rect.height);
        }

        public Tweener TweenFade(float endValue, float duration)
        {
            return DOTween.To(() => alpha, v => alpha = v, endValue, duration);
        }

        public void RemoveFromParent()
        {
            if (parent != null)
                parent.RemoveChild(this);
        }

        public virtual void Dispose()
        {
            if (_disposed)
                return;
            _disposed = true;
            RemoveFromParent();
            _dependants = null;
            Object.Destroy(displayObject.gameObject);
        }

        public GComponent asCom
        {
            get { return this as GComponent; }
        }

        public GList asList
        {
            get { return this as GList; }
        }

        public GLoader asLoader
        {
            get { return this as GLoader; }
        }

        public GTextField asTextField
        {
            get { return this as GTextField; }
        }

        public GGraph asGraph
        {
            get { return this as GGraph; }
        }

        public GImage asImage
        {
            get { return this as GImage; }
        }

        public GProgressBar asProgress
        {
            get { return this as GProgressBar; }
        }
    }
}
