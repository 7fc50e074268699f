/*
 * Squashes and stretches a GUI widget after it is pressed, or entered with the button held. Update
 * decides from the MouseEmulator and SpriteGUIController singletons whether to trigger. It then
 * writes NormalizationScale on every frame, with the scale read in Start times ExtraScale as the
 * base. ReactionStarted and ReactionEnded each hold only for the frame they happen on.
 */
using UnityEngine;

public class WidgetWobbleReaction : MonoBehaviour
{
    public float Duration = 0.5f;
    public int Cycles = 5;
    public float PowerDecay = 1f;
    public float Amplitude = 0.125f;
    public Vector2 ExtraScale = Vector2.one;
    public float RefractoryTime = 0.5f;

    private SpriteGUIWidget widget;
    private bool is_reacting;
    private float start_time;

    public bool IsReacting { get { return is_reacting; } }

    public bool ReactionStarted { get; private set; }
    public bool ReactionEnded { get; private set; }

    private Vector2 initial_scale = Vector2.one;

    /// <summary>
    /// Ready when idle, or when the reaction began this frame.
    /// </summary>
    public bool IsReady { get { return !IsReacting || ReactionStarted; } }

    // Use this for initialization
    void Start()
    {
        widget = GetComponent<SpriteGUIWidget>();
        if (widget != null)
        {
            initial_scale = widget.NormalizationScale;
        }
    }

    // Update is called once per frame
    void Update()
    {
        if (widget == null)
            return;

        MouseEmulator me = MonoBehaviourSingleton<MouseEmulator>.Instance;
        var wum = MonoBehaviourSingleton<SpriteGUIController>.Instance.WidgetUnderMouse;
        var pw = MonoBehaviourSingleton<SpriteGUIController>.Instance.PrevWidgetUnderMouse;
        var cw = MonoBehaviourSingleton<SpriteGUIController>.Instance.ClickedWidget;

        ReactionStarted = false;

        if (wum == widget)
        {
            bool cond = me.GetButtonDown(0);
            if (ReactToClickOnly)
            {
                // A held button reacts again only when it comes back onto the widget it pressed.
                cond = cond || (me.GetButton(0) && cw == widget && pw != widget);
            }
            else
            {
                // Otherwise any held button entering the widget triggers the reaction.
                cond = cond || (me.GetButton(0) && pw != widget);
            }
            if (cond)
            {
                TriggerReaction();
            }
        }

        ReactionEnded = false;

        Vector2 scale = Vector2.Scale(initial_scale, ExtraScale);
        if (is_reacting)
        {
            float time = Time.time;
            float t = (time - start_time) / Duration;
            if (t < 1)
            {
                // The phase starts at π/2, so the wobble begins at full Amplitude, and it ends at
                // (Cycles + 1)π, where the sine is zero. Amplitude 0.125 at t = 0 scales x by
                // 1.125 and y by 0.875.
                float a = (0.5f + t * (Cycles + 0.5f)) * Mathf.PI;
                float pt = Mathf.Pow(t, PowerDecay);
                float s = Amplitude * (1 - pt) * Mathf.Sin(a);

                scale.x *= 1 + s;
                scale.y *= 1 - s;
            }
            else
            {
                ReactionEnded = true;
                is_reacting = false;
            }
        }

        widget.NormalizationScale = scale;
    }

    public void TriggerReaction()
    {
        // A trigger is ignored while Locked or until RefractoryTime*Duration seconds have passed
        // since the last start, for example 0.5 * 0.5 = 0.25 s.
        if (Time.time - start_time > RefractoryTime * Duration && !Locked)
        {
            ReactionStarted = true;
            is_reacting = true;
            start_time = Time.time;
        }
    }

    public bool Locked;
    public bool ReactToClickOnly;
}
