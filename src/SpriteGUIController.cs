using UnityEngine;

/// <summary>
/// Runs the SpriteGUI: it lays out the tree from root_widget again after a widget changes, and
/// finds each frame the widget under the pointer through GUICamera (the main camera when not set),
/// the nearest whose collision test passes, and the widget the button went down on. Its state is
/// taken once a frame, on first use, so scripts that update before it read this frame's.
/// </summary>
[MonoBehaviourSingleton(AutoCreate = true)]
public class SpriteGUIController : MonoBehaviourSingleton<SpriteGUIController> {

    /// <summary>
    /// The top of the widget tree; the widget on this object when not set.
    /// </summary>
    public SpriteGUIWidget root_widget;
    public Camera GUICamera;

    public SpriteGUIWidget WidgetUnderMouse { get { Refresh(); return _underMouse; } }
    public SpriteGUIWidget PrevWidgetUnderMouse { get { Refresh(); return _prevUnderMouse; } }
    public SpriteGUIWidget ClickedWidget { get { Refresh(); return _clicked; } }

    private bool _dirty;
    private SpriteGUIWidget _emulated;
    private int _emulatedFrames;
    private SpriteGUIWidget _underMouse, _prevUnderMouse, _clicked;
    private int _frame = -1;

    public void SetDirty() {
        _dirty = true;
    }

    /// <summary>
    /// Takes the widget as the one under the pointer for the given frames, as a scripted press.
    /// </summary>
    public void EmulateMouseCollision(SpriteGUIWidget widget, int frames) {
        _emulated = widget;
        _emulatedFrames = frames;
        _underMouse = widget;
    }

    private void Awake() {
        if (root_widget == null) {
            root_widget = GetComponent<SpriteGUIWidget>();
        }
    }

    private void Update() {
        Refresh();
    }

    private void Refresh() {
        if (_frame == Time.frameCount) {
            return;
        }
        _frame = Time.frameCount;
        if (_dirty && root_widget != null) {
            _dirty = false;
            root_widget.UpdateLayout();
        }
        _prevUnderMouse = _underMouse;
        if (_emulatedFrames > 0) {
            _emulatedFrames--;
            _underMouse = _emulated;
        } else {
            _underMouse = FindUnderPointer();
        }
        var pointer = MouseEmulator.Instance;
        if (pointer.GetButtonDown(0)) {
            _clicked = _underMouse;
        } else if (!pointer.GetButton(0)) {
            _clicked = null;
        }
    }

    private SpriteGUIWidget FindUnderPointer() {
        var cam = GUICamera != null ? GUICamera : Camera.main;
        if (cam == null || root_widget == null) {
            return null;
        }
        var main = Camera.main;
        var pointer = MouseEmulator.Instance.GetPos();
        var screen = main != null ? main.WorldToScreenPoint(pointer) : InputMT.mousePosition;
        var ray = cam.ScreenPointToRay(screen);
        SpriteGUIWidget best = null;
        float bestDistance = float.MaxValue;
        foreach (var widget in root_widget.GetComponentsInChildren<SpriteGUIWidget>()) {
            if (!widget.DetectCollision(ray, cam.farClipPlane)) {
                continue;
            }
            float distance = Vector3.Dot(widget.transform.position - ray.origin, ray.direction);
            if (distance < bestDistance) {
                best = widget;
                bestDistance = distance;
            }
        }
        return best;
    }
}
