using UnityEngine;
using UnityEngine.UI;

public class PausedGameRestarter : MonoBehaviour {

    /// <summary>
    /// Thirty seconds paused before a restart.
    /// </summary>
    private float RestartTimeWhenPaused = 30;

    public int sceneToLoad;
}
