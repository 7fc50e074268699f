using UnityEngine;

/// <summary>
/// Turns its object about z so that its up axis points at the pointer, as eyes follow a finger.
/// Drawing switches it off.
/// </summary>
public class Looker : MonoBehaviour {

    private void LateUpdate() {
        var emulator = MouseEmulator.Instance;
        if (emulator == null) {
            return;
        }
        var to = emulator.GetPos() - transform.position;
        if (to.x == 0f && to.y == 0f) {
            return;
        }
        transform.rotation = Quaternion.Euler(0f, 0f, Mathf.Atan2(-to.x, to.y) * Mathf.Rad2Deg);
    }
}
