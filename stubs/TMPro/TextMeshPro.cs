// Stand-in for TextMeshPro (TMPro): a component holding its text and font sizes; nothing is drawn.
using UnityEngine;

namespace TMPro
{
    public class TextMeshPro : MonoBehaviour
    {
        public string text = "";
        public float fontSize = 36f;
        public float fontSizeMax = 72f;
    }
}
