// Stand-in for UnityEngine.Physics2D and LayerMask: trigger enters between overlapping circles and boxes, and circle queries.
using System.Collections.Generic;
using System.Runtime.CompilerServices;

namespace UnityEngine
{
    public static class Physics2D
    {
        internal static readonly List<Collider2D> Colliders = new List<Collider2D>();
        private static HashSet<long> _touching = new HashSet<long>();
        private static readonly ConditionalWeakTable<Collider2D, object> _ids = new ConditionalWeakTable<Collider2D, object>();
        private static int _nextId;

        // The colliders in the circle whose object's layer is in the mask.
        public static Collider2D[] OverlapCircleAll(Vector2 point, float radius, int layerMask = -1, float minDepth = float.NegativeInfinity, float maxDepth = float.PositiveInfinity)
        {
            var found = new List<Collider2D>();
            foreach (var c in Colliders)
            {
                if (Live(c) && (layerMask & (1 << c.gameObject.layer)) != 0 && Distance(c, point) < radius)
                {
                    found.Add(c);
                }
            }
            return found.ToArray();
        }

        // Each frame: pairs of live colliders, one a trigger, that start to overlap send
        // OnTriggerEnter2D(other) to the behaviours of both objects.
        internal static void Step()
        {
            var live = Colliders.FindAll(Live);
            var receivers = live.FindAll(Receives);
            var touching = new HashSet<long>();
            var enters = new List<KeyValuePair<Collider2D, Collider2D>>();
            foreach (var a in receivers)
            {
                foreach (var b in live)
                {
                    if (a.gameObject == b.gameObject || !(a.isTrigger || b.isTrigger) || !Overlap(a, b))
                    {
                        continue;
                    }
                    long ia = Id(a), ib = Id(b);
                    long key = ia < ib ? ia << 32 | ib : ib << 32 | ia;
                    if (touching.Add(key) && !_touching.Contains(key))
                    {
                        enters.Add(new KeyValuePair<Collider2D, Collider2D>(a, b));
                    }
                }
            }
            _touching = touching;
            foreach (var pair in enters)
            {
                Send(pair.Key, pair.Value);
                Send(pair.Value, pair.Key);
            }
        }

        private static void Send(Collider2D self, Collider2D other)
        {
            foreach (var c in self.gameObject.components.ToArray())
            {
                var b = c as MonoBehaviour;
                if (b != null && b._awoken && !b._destroyed && b.hooks.OnTriggerEnter2D != null)
                {
                    Engine.Call(b, b.hooks.OnTriggerEnter2D, other);
                }
            }
        }

        private static bool Live(Collider2D c)
        {
            return c.isActiveAndEnabled;
        }

        private static bool Receives(Collider2D c)
        {
            foreach (var comp in c.gameObject.components)
            {
                var b = comp as MonoBehaviour;
                if (b != null && b.hooks.OnTriggerEnter2D != null)
                {
                    return true;
                }
            }
            return false;
        }

        private static long Id(Collider2D c)
        {
            return (int)_ids.GetValue(c, k => ++_nextId);
        }

        // How far a point lies outside the collider (0 inside a box; negative inside a circle).
        private static float Distance(Collider2D c, Vector2 p)
        {
            var circle = c as CircleCollider2D;
            if (circle != null)
            {
                return (p - c.Center).magnitude - circle.WorldRadius;
            }
            var half = ((BoxCollider2D)c).HalfSize;
            var d = p - c.Center;
            var outside = new Vector2(Mathf.Max(Mathf.Abs(d.x) - half.x, 0), Mathf.Max(Mathf.Abs(d.y) - half.y, 0));
            return outside.magnitude;
        }

        private static bool Overlap(Collider2D a, Collider2D b)
        {
            if (a is CircleCollider2D)
            {
                return Distance(b, a.Center) < ((CircleCollider2D)a).WorldRadius;
            }
            if (b is CircleCollider2D)
            {
                return Distance(a, b.Center) < ((CircleCollider2D)b).WorldRadius;
            }
            // Boxes are compared axis-aligned here, ignoring rotation. Unity's box colliders turn
            // with their transform.
            var d = a.Center - b.Center;
            var h = ((BoxCollider2D)a).HalfSize + ((BoxCollider2D)b).HalfSize;
            return Mathf.Abs(d.x) < h.x && Mathf.Abs(d.y) < h.y;
        }
    }

    public struct LayerMask
    {
        // Built-in layers and the user layers of ProjectSettings.json; -1 if unknown.
        public static int NameToLayer(string layerName)
        {
            return ProjectSettings.Layer(layerName);
        }
    }
}
