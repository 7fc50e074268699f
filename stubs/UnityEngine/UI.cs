// Stand-in for the Unity UI (UnityEngine.UI, UnityEngine.Events): widgets hold what they would
// show; UnityEvent calls its listeners.
namespace UnityEngine.UI
{
    // The UI event system calls onClick when the button is clicked.
    public class Button : MonoBehaviour
    {
        public Events.UnityEvent onClick { get; } = new Events.UnityEvent();
    }

    public class Text : MonoBehaviour
    {
        public string text { get; set; } = "";
    }

    public class Image : MonoBehaviour
    {
        public Sprite sprite { get; set; }
    }
}

namespace UnityEngine.Events
{
    public delegate void UnityAction();

    public class UnityEvent
    {
        UnityAction m_listeners;
        public void AddListener(UnityAction call) => m_listeners += call;
        public void Invoke() => m_listeners?.Invoke();
    }
}
