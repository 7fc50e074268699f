// Stand-in for the Unity engine's UI event system (UnityEngine.EventSystems) and layer masks:
// there are no UI raycasters here, so a UI raycast finds nothing.
using System.Collections.Generic;

namespace UnityEngine
{
    public struct LayerMask
    {
        public int value;
        public static implicit operator int(LayerMask mask) => mask.value;
        public static implicit operator LayerMask(int value) => new LayerMask { value = value };
        static readonly string[] s_names = { "Default", "TransparentFX", "Ignore Raycast", "", "Water", "UI" };
        public static int NameToLayer(string layerName) => System.Array.IndexOf(s_names, layerName);
    }
}

namespace UnityEngine.EventSystems
{
    public class EventSystem : Behaviour
    {
        public static EventSystem current => Object.FindObjectOfType<EventSystem>();
        public void RaycastAll(PointerEventData eventData, List<RaycastResult> raycastResults) => raycastResults.Clear();
    }

    public class PointerEventData
    {
        public Vector2 position { get; set; }
        public PointerEventData(EventSystem eventSystem) { }
    }

    public struct RaycastResult { }
}

namespace UnityEngine.Profiling
{
    public static class Profiler { }
}
