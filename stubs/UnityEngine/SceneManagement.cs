// Stand-in for the Unity engine's scene management (UnityEngine.SceneManagement): scenes are
// registered by the host in build order; LoadScene swaps them at the start of the next frame.
using System;

namespace UnityEngine.SceneManagement
{
    public enum LoadSceneMode { Single = 0, Additive = 1 }

    public struct Scene
    {
        readonly int m_handle;
        internal Scene(int handle) { m_handle = handle; }

        public string name => EngineHost.SceneName(m_handle);
        public int buildIndex => m_handle;

        public override bool Equals(object o) => o is Scene s && s.m_handle == m_handle;
        public override int GetHashCode() => m_handle;
    }

    public static class SceneManager
    {
        public static event Action<Scene, LoadSceneMode> sceneLoaded;

        public static Scene GetActiveScene() => new Scene(EngineHost.CurrentSceneHandle);

        public static void LoadScene(int sceneBuildIndex) => EngineHost.RequestScene(sceneBuildIndex);
        public static void LoadScene(string sceneName) {
            int index = EngineHost.SceneIndex(sceneName);
            if (index < 0) Debug.LogError("Scene '" + sceneName + "' couldn't be loaded because it has not been added to the build settings.");
            else EngineHost.RequestScene(index);
        }

        internal static void RaiseSceneLoaded(Scene scene) => sceneLoaded?.Invoke(scene, LoadSceneMode.Single);
        internal static void Reset() => sceneLoaded = null;
    }
}
