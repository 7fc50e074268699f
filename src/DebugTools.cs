/*
 * An on-device debug panel, kept only on Android, that shows and flips the premium state through
 * AlvitroHelper's debug hooks. The toggle button opens or closes the panel and refreshes its
 * labels. One button flips AuthReturn and passes it to DebugAuthReturnSet. Another calls
 * DebugAuthChange with the opposite of the current IsPremiumAccount. DontDestroyOnLoad keeps the
 * panel across scene loads.
 */
using AlvitroSDK;

using UnityEngine;
using UnityEngine.UI;

public class DebugTools : MonoBehaviour
{
    public Button DebugToolsButton;
    private bool DebugToolsPanelShow = false;
    public GameObject DebugToolsPanel;
    public Text CurrentState;

    public Button AuthReturnButton;
    /// <summary>
    /// Copied once, when the class is first initialized. After that only the button changes it, and
    /// the value is shared by every instance.
    /// </summary>
    private static bool AuthReturn = AlvitroHelper._DebugAuthReturn;
    public Button AuthChangeButton;

    void Awake()
    {
        if(Application.platform != RuntimePlatform.Android)
        {
            // On any other platform, including the editor, the object is disabled before Start can
            // run, so no listeners are added.
            gameObject.SetActive(false);
            return; 
        }
        DontDestroyOnLoad(gameObject);
    }

    private void OnShowPanel()
    {
        CurrentState.text = "Auth : " + AlvitroHelper.IsPremiumAccount.ToString();

        AuthReturnButton.GetComponentInChildren<Text>().text = "Auth Return :" + AuthReturn.ToString();

        bool premium = AlvitroHelper.IsPremiumAccount;
        AuthChangeButton.GetComponentInChildren<Text>().text = "Auth Change :" + premium.ToString() + "->" + (!premium).ToString();
    }

    // Start is called before the first frame update
    void Start()
    {
        DebugToolsButton.onClick.AddListener(() =>
        {
            // The toggle is decided by the local flag, not by the panel's active state.
            DebugToolsPanel.SetActive(!DebugToolsPanelShow);
            DebugToolsPanelShow = !DebugToolsPanelShow;
            OnShowPanel();
        }
        );


        AuthReturnButton.GetComponentInChildren<Text>().text = "Auth Return :" + AuthReturn.ToString();
        AuthReturnButton.onClick.AddListener(() =>
        {
            AuthReturn = !AuthReturn;
            AuthReturnOnClick(AuthReturn);
            AuthReturnButton.GetComponentInChildren<Text>().text = "Auth Return :" + AuthReturn.ToString();
        }
        );

        bool premium = AlvitroHelper.IsPremiumAccount;
        AuthChangeButton.GetComponentInChildren<Text>().text = "Auth Change :" + premium.ToString() + "->" + (!premium).ToString();
        AuthChangeButton.onClick.AddListener(() =>
        {
            bool current = AlvitroHelper.IsPremiumAccount;
            AuthChange(!current);
            // The label is built from the value read before the change, so it shows the next flip.
            // Example: if current is false, AuthChange(true) runs and the label reads
            // "true->false".
            AuthChangeButton.GetComponentInChildren<Text>().text = "Auth Change :" + (!current).ToString() + "->" + current.ToString();
            CurrentState.text = "Auth : " + AlvitroHelper.IsPremiumAccount.ToString();
        }
        );

        CurrentState.text = "Auth : " + AlvitroHelper.IsPremiumAccount.ToString();
    }

    public static void AuthReturnOnClick(bool authReturn)
    {
        AlvitroHelper.DebugAuthReturnSet( authReturn);
    }

    public static void AuthChange(bool  authValue)
    {
        AlvitroHelper.DebugAuthChange(authValue);
    }
}
