// Stand-in for UnityEngine.Camera: an orthographic view mapping world points to 1920x1080 screen pixels (y up).
namespace UnityEngine
{
    public class Camera : Behaviour
    {
        public bool orthographic { get; set; }

        // Half the view height in world units.
        public float orthographicSize { get; } = 5;

        public Vector3 WorldToScreenPoint(Vector3 position)
        {
            var d = position - transform.position;
            float pixels = Screen.height / (2 * orthographicSize);
            return new Vector3(Screen.width / 2f + d.x * pixels, Screen.height / 2f + d.y * pixels, d.z);
        }
    }
}
