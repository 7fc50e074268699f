/*
 * Keeps one object alive across scene loads that clears Messenger when disabled.
 */
using UnityEngine;

public sealed class MessengerHelper : MonoBehaviour
{
    private void Awake()
    {
        DontDestroyOnLoad(gameObject);
    }
    public void OnDisable()
    {
        Messenger.Cleanup();
    }
}
