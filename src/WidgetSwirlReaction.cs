/*
 * Spins a GUI widget, or cycles its textures, for Duration seconds after it is pressed, slowing
 * down as the reaction runs. Update polls the MouseEmulator and SpriteGUIController singletons to
 * trigger the reaction, then advances it. ReactionEnded is true only on the frame the reaction
 * finishes.
 */
using UnityEngine;

public class WidgetSwirlReaction : MonoBehaviour
{
    public float Duration = 0.5f;
    public float PowerDecay = 1f;
    public float Speed = 2000;
    public float RefractoryTime = 1f;

    private SpriteGUIWidget widget;
    private bool is_reacting;
    private float start_time;

    public bool IsReacting { get { return is_reacting; } }

    public bool ReactionEnded { get; private set; }

    // Use this for initialization
    void Start()
    {
        widget = GetComponent<SpriteGUIWidget>();
    }

    // Update is called once per frame
    void Update()
    {
        if (widget == null)
            return;

        MouseEmulator me = MonoBehaviourSingleton<MouseEmulator>.Instance;
        var wum = MonoBehaviourSingleton<SpriteGUIController>.Instance.WidgetUnderMouse;
        var cw = MonoBehaviourSingleton<SpriteGUIController>.Instance.ClickedWidget;

        if (wum == widget)
        {
            // Pressing on the widget, or holding a press that began on it, triggers the reaction;
            // while the button is held, each frame restarts the timer.
            if (me.GetButtonDown(0) || (me.GetButton(0) && cw == widget))
            {
                TriggerReaction();
            }
        }

        ReactionEnded = false;

        if (is_reacting)
        {
            float time = Time.time;
            float t = (time - start_time) / Duration;
            if (t < 1)
            {
                // The step falls from Speed to zero. With PowerDecay 1, halfway through gives
                // Speed*0.5 per second, counted in degrees when rotating.
                float pt = Mathf.Pow(t, PowerDecay);
                float step = Speed * (1-pt) * Time.deltaTime;
                if (rotateTextures)
                {
                    if (textures.Length > 0)
                    {
                        // In texture mode the step moves a 0-to-1 cycle position, and that
                        // position picks the texture index.
                        texture_t = (texture_t + step) % 1;
                        int i = Mathf.FloorToInt(texture_t * textures.Length);
                        GetComponent<Renderer>().material.mainTexture = textures[i];
                    }
                }
                else
                {
                    Vector3 angles = transform.localEulerAngles;
                    angles.z += step;
                    transform.localEulerAngles = angles;
                }
            }
            else
            {
                ReactionEnded = true;
                is_reacting = false;
            }
        }
    }

    public void TriggerReaction()
    {
        is_reacting = true;
        start_time = Time.time;
    }

    public bool rotateTextures;
    public Texture[] textures;
    private float texture_t;
}
