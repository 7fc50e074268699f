using UnityEngine;

public class AntialiasUpdater : MonoBehaviour
{
    /// <summary>
    /// The renderer field is never assigned within this class.
    /// </summary>
    public ContourDrawable drawable;
    private Renderer drawable_renderer;
}
