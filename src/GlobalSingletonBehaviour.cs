using UnityEngine;

/// <summary>
/// One instance for the whole run: found in the scene or created on first use on an object that
/// survives scene loads. Subclasses hook DoAwake and DoDestroy.
/// </summary>
public class GlobalSingletonBehaviour<T> : MonoBehaviour where T : GlobalSingletonBehaviour<T> {

    private static T _instance;

    public static T instance {
        get {
            if (_instance == null) {
                _instance = FindObjectOfType<T>();
                if (_instance == null) {
                    new GameObject(AppConfig.prefixAutoGlobalSingleton + typeof(T).Name).AddComponent<T>();
                }
            }
            return _instance;
        }
    }

    /// <summary>
    /// Destroys the instance; the next access creates a new one.
    /// </summary>
    public static void Release(bool immediate) {
        if (_instance == null) {
            return;
        }
        var go = _instance.gameObject;
        _instance = null;
        if (immediate) {
            DestroyImmediate(go);
        } else {
            Destroy(go);
        }
    }

    protected virtual void DoAwake() { }

    protected virtual void DoDestroy() { }

    private void Awake() {
        // A second instance, e.g. from a scene loaded again, removes itself.
        if (_instance != null && _instance != this) {
            Destroy(gameObject);
            return;
        }
        _instance = (T)this;
        DontDestroyOnLoad(gameObject);
        DoAwake();
    }

    private void OnDestroy() {
        if (_instance == this) {
            _instance = null;
        }
        if (_instance == null || _instance == this) {
            DoDestroy();
        }
    }
}
