// Stand-in for Unity's UI Image (UnityEngine.UI): holds the sprite and colour it would draw.
namespace UnityEngine.UI
{
    public class Image : MonoBehaviour
    {
        public Sprite sprite { get; set; }
        public Color color { get; set; } = Color.white;
    }
}
