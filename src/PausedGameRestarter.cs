using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

public class PausedGameRestarter : MonoBehaviour {

    /// <summary>
    /// Thirty seconds paused before a restart.
    /// </summary>
    private float RestartTimeWhenPaused = 30;

    public int sceneToLoad;

    private float _pausedAt = -1f;

    /// <summary>
    /// Going to the background notes the real time; coming back after more than
    /// RestartTimeWhenPaused seconds loads sceneToLoad.
    /// </summary>
    void OnApplicationPause(bool paused) {
        if (paused) {
            _pausedAt = Time.realtimeSinceStartup;
            return;
        }
        if (_pausedAt >= 0f && Time.realtimeSinceStartup - _pausedAt > RestartTimeWhenPaused) {
            SceneManager.LoadScene(sceneToLoad);
        }
        _pausedAt = -1f;
    }
}
