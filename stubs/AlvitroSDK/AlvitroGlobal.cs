// Stand-in for the AlvitroSDK sign-in, ads and purchase SDK: its global object, made by the SDK's
// own "AlvitroInit" scene, which then hands back to the game's first scene.
using UnityEngine;
using UnityEngine.SceneManagement;

namespace AlvitroSDK
{
    public class AlvitroGlobal : MonoBehaviour
    {
        public const string SceneName = "AlvitroInit";

        public static AlvitroGlobal _alvitroGlobal;

        public static void ShowSDKUI(bool show) { }

        // The SDK's scene joins the build after the game's own scenes.
        [RuntimeInitializeOnLoadMethod(RuntimeInitializeLoadType.BeforeSceneLoad)]
        static void RegisterScene() {
            EngineHost.AddScene(SceneName, () => new GameObject("AlvitroGlobal").AddComponent<AlvitroGlobal>());
        }

        void Awake() {
            _alvitroGlobal = this;
            DontDestroyOnLoad(gameObject);
        }

        void Start() {
            SceneManager.LoadScene(0);
        }
    }
}
