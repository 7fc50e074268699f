/*
 * Once the first scene has loaded, switches to the "AlvitroInit" scene, unless that scene is
 * already active or AlvitroGlobal._alvitroGlobal is already set.
 */
using AlvitroSDK;
using UnityEngine;
using UnityEngine.SceneManagement;

//    加载SDK场景
public class StartSceneSetting : MonoBehaviour
{
    [RuntimeInitializeOnLoadMethod]
    public static void Initialize()
    {
        if (SceneManager.GetActiveScene().name == "AlvitroInit")
           return;
        if (AlvitroGlobal._alvitroGlobal == null)
        {
            SceneManager.LoadScene("AlvitroInit");
        }        
    }
}
