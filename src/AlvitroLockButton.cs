/*
 * Shows a lock button to accounts that are not premium and hides it for premium ones. Start
 * subscribes DealLock to AlvitroHelper.AuthEvent, makes a click call AlvitroHelper.Auth, and sets
 * the button's visibility from the current IsPremiumAccount. Each later auth event re-applies the
 * same rule, and OnDestroy unsubscribes.
 */
using AlvitroSDK;
using UnityEngine;
using UnityEngine.UI;

public class AlvitroLockButton : MonoBehaviour
{
    public Button lockButton;
    // Start is called before the first frame update
    void Start()
    {
        if(lockButton!=null)
        {
            // The handler is subscribed only when lockButton is assigned.
            AlvitroHelper.AuthEvent += new AlvitroHelper.OnAuthEventHandler(DealLock);
            lockButton.onClick.AddListener(
                () =>
                {
                    LockOnClick();
                }
                );

            if (AlvitroHelper.IsPremiumAccount)
            {
                lockButton.gameObject.SetActive(false);
            }
            else
            {
                lockButton.gameObject.SetActive(true);
            }

        }
    }

    private void LockOnClick()
    {
        AlvitroHelper.Auth();
    }

    private void DealLock(bool IsPremiumAccount)
    {
        if (lockButton != null)
        {
            if(IsPremiumAccount)
            {
                lockButton.gameObject.SetActive(false);
            }
            else
            {
                lockButton.gameObject.SetActive(true);
            }
        }
    }

    private void OnDestroy()
    {
        // A new delegate for the same method on the same instance compares equal, so this removes
        // the one added in Start. If none was added, nothing happens.
        AlvitroHelper.AuthEvent -= new AlvitroHelper.OnAuthEventHandler(DealLock);
    }
}
