// Stand-in for UnityEngine.SpriteRenderer: a named sprite, a tint color and a sorting order (nothing is drawn).
namespace UnityEngine
{
    public class SpriteRenderer : Component
    {
        public Sprite sprite { get; set; }

        public Color color { get; set; } = Color.white;

        public int sortingOrder { get; set; }
    }
}
