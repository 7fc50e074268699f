using System.Linq;
using UnityEngine;

/// <summary>
/// One instance per scene, found on first use as MonoBehaviourSingletonAttribute on T says; null
/// when the scene has none and AutoCreate is off.
/// </summary>
public class MonoBehaviourSingleton<T> : MonoBehaviour where T : MonoBehaviour {

    private static T _instance;

    public static T Instance {
        get {
            var settings = (MonoBehaviourSingletonAttribute)System.Attribute.GetCustomAttribute(typeof(T), typeof(MonoBehaviourSingletonAttribute))
                ?? new MonoBehaviourSingletonAttribute();
            if (_instance == null || (settings.OnlyActive && !_instance.gameObject.activeInHierarchy)) {
                _instance = settings.OnlyActive
                    ? FindObjectOfType<T>()
                    : Resources.FindObjectsOfTypeAll<T>().FirstOrDefault();
                if (_instance == null && settings.AutoCreate) {
                    _instance = new GameObject(typeof(T).Name).AddComponent<T>();
                }
            }
            return _instance;
        }
    }
}
