/*
 * Shows lockGameObject only while the account is not premium; alwaysUnlock keeps it hidden
 * regardless. Start subscribes DealLock to AlvitroHelper.AuthEvent and applies it once with the
 * current state, so the object is right before any event fires. OnDestroy unsubscribes.
 */
using AlvitroSDK;
using UnityEngine;

public class AlvitroLockGameObject : MonoBehaviour
{
    public GameObject lockGameObject;

    public bool alwaysUnlock = false;
    // Start is called before the first frame update
    void Start()
    {
        if (lockGameObject != null)
        {
            AlvitroHelper.AuthEvent += new AlvitroHelper.OnAuthEventHandler(DealLock);
            DealLock(AlvitroHelper.IsPremiumAccount);
        }
    }

    private void DealLock(bool IsPremiumAccount)
    {
        if (lockGameObject != null)
        {
            if (alwaysUnlock)
            {
                lockGameObject.SetActive(false);
            }
            else
            {
                if (IsPremiumAccount)
                {
                    lockGameObject.SetActive(false);
                }
                else
                {
                    lockGameObject.SetActive(true);
                }
            }
        }
    }

    private void OnDestroy()
    {
        AlvitroHelper.AuthEvent -= new AlvitroHelper.OnAuthEventHandler(DealLock);
    }
}
