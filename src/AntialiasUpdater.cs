using UnityEngine;

public class AntialiasUpdater : MonoBehaviour
{
    public ContourDrawable drawable;
    private Renderer drawable_renderer;

    void Start()
    {
        drawable_renderer = GetComponent<Renderer>();
    }

    /// <summary>
    /// The antialias width depends on how many screen pixels the picture covers, so it is
    /// refreshed every frame as the camera or the picture moves and scales.
    /// </summary>
    void LateUpdate()
    {
        if (drawable != null && drawable_renderer != null) {
            drawable.UpdateAA(drawable_renderer.sharedMaterial);
        }
    }
}
