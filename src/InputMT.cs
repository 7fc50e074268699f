using UnityEngine;

/// <summary>
/// The game's pointer input. Each frame it finds the collider under the pointer through the
/// cameras and sends the touched object OnMouseDownMT on a press, OnMouseExitMT when the pointer
/// leaves it while pressed, and OnMouseUpAsButtonMT on a release over it. AppState starts it.
/// </summary>
public class InputMT : MonoBehaviour {

    public static Vector3 mousePosition {
        get { return Input.mousePosition; }
    }

    public static bool GetMouseButtonDown(int button) {
        return Input.GetMouseButtonDown(button);
    }

    public static bool GetMouseButton(int button) {
        return Input.GetMouseButton(button);
    }

    /// <summary>
    /// A pointer without pressure presses fully.
    /// </summary>
    public static float touchPressure {
        get { return 1f; }
    }

    /// <summary>
    /// A pointer without a pen stands upright: π/2.
    /// </summary>
    public static float touchAltitude {
        get { return Mathf.PI / 2f; }
    }

    private GameObject _pressed;
    private bool _isOverPressed;

    /// <summary>
    /// The object of the nearest collider under the pointer, through the front camera first.
    /// </summary>
    private static GameObject ObjectUnderPointer() {
        var cameras = Camera.allCameras;
        for (int i = cameras.Length - 1; i >= 0; i--) {
            RaycastHit hit;
            if (Physics.Raycast(cameras[i].ScreenPointToRay(mousePosition), out hit, Mathf.Infinity, cameras[i].cullingMask)) {
                return hit.collider.gameObject;
            }
        }
        return null;
    }

    private void Update() {
        if (Input.GetMouseButtonDown(0)) {
            _pressed = ObjectUnderPointer();
            _isOverPressed = _pressed != null;
            if (_pressed != null) {
                _pressed.SendMessage("OnMouseDownMT", SendMessageOptions.DontRequireReceiver);
            }
        } else if (_pressed != null && _isOverPressed && Input.GetMouseButton(0) && ObjectUnderPointer() != _pressed) {
            _isOverPressed = false;
            _pressed.SendMessage("OnMouseExitMT", SendMessageOptions.DontRequireReceiver);
        }
        if (Input.GetMouseButtonUp(0)) {
            if (_pressed != null && ObjectUnderPointer() == _pressed) {
                _pressed.SendMessage("OnMouseUpAsButtonMT", SendMessageOptions.DontRequireReceiver);
            }
            _pressed = null;
        }
    }
}
