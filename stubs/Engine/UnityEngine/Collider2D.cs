// Stand-in for Unity's 2D colliders: circles (radius scaled by localScale.x) and boxes, with a trigger flag.
namespace UnityEngine
{
    public class Collider2D : Behaviour
    {
        public bool isTrigger { get; set; }

        /// <summary>
        /// Position alone here; Unity's Collider2D also adds its offset, which this stub lacks.
        /// </summary>
        internal Vector2 Center
        {
            get { return transform.position; }
        }
    }

    public class CircleCollider2D : Collider2D
    {
        public float radius { get; set; } = 0.5f;

        internal float WorldRadius
        {
            get { return radius * Mathf.Abs(transform.localScale.x); }
        }
    }

    public class BoxCollider2D : Collider2D
    {
        public Vector2 size { get; set; } = Vector2.one;

        internal Vector2 HalfSize
        {
            get
            {
                var s = transform.localScale;
                return new Vector2(size.x * Mathf.Abs(s.x), size.y * Mathf.Abs(s.y)) / 2;
            }
        }
    }
}
