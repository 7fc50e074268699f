using UnityEngine;

/// <summary>
/// The pointer the game reads: it follows the real pointer (InputMT) while UserInput is set, and
/// scenarios and hints can move and press it. Its state is taken once a frame, on first use;
/// GetButtonDown is true in the frame a button went down.
/// </summary>
[MonoBehaviourSingleton(AutoCreate = true)]
public class MouseEmulator : MonoBehaviourSingleton<MouseEmulator> {

    private const int buttonCount = 2;

    private bool _userInput = true;
    private Vector3 _pos;
    private readonly bool[] _buttons = new bool[buttonCount];
    private readonly int[] _deltas = new int[buttonCount];
    private int _frame = -1;

    public bool UserInput {
        get { return _userInput; }
        set { Refresh(); _userInput = value; }
    }

    private void Refresh() {
        if (_frame == Time.frameCount) {
            return;
        }
        _frame = Time.frameCount;
        var cam = Camera.main;
        for (int i = 0; i < buttonCount; i++) {
            bool prev = _buttons[i];
            if (_userInput) {
                _buttons[i] = InputMT.GetMouseButton(i);
            }
            _deltas[i] = _buttons[i] == prev ? 0 : (_buttons[i] ? 1 : -1);
        }
        if (_userInput && cam != null) {
            var screen = InputMT.mousePosition;
            _pos = cam.ScreenToWorldPoint(new Vector3(screen.x, screen.y, cam.nearClipPlane));
        }
    }

    /// <summary>
    /// The pointer in world space, on the main camera's near plane.
    /// </summary>
    public Vector3 GetPos() {
        Refresh();
        return _pos;
    }

    public void SetPos(Vector3 world) {
        Refresh();
        _pos = world;
    }

    public bool GetButton(int button) {
        Refresh();
        return _buttons[button];
    }

    public bool GetButtonDown(int button) {
        Refresh();
        return _deltas[button] > 0;
    }

    public void SetButton(int button, bool state) {
        Refresh();
        _buttons[button] = state;
    }

    /// <summary>
    /// Sets this frame's change of a button: 1 pressed, -1 released, 0 none.
    /// </summary>
    public void SetButtonDelta(int button, int delta) {
        Refresh();
        _deltas[button] = delta;
    }
}
