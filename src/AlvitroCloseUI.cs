/*
 * Hides its own game object when a fade-out animation ends. On start it searches the animator
 * controller's clips for one named "fadeOut", sets the animator's "fadeFlag" bool, and adds an
 * event at that clip's last moment that calls closeSDKUI. closeSDKUI deactivates the object and
 * logs the time. OnDestroy strips the added events from the clips that were kept at start.
 */
using UnityEngine;

public class AlvitroCloseUI : MonoBehaviour
{
    private Animator pAnimator;
    private RuntimeAnimatorController pRuntimeAnimatorController;
    private AnimationClip[] pClips;

    void Start()
    {
        pAnimator= GetComponent<Animator>();
        // Without an Animator nothing is set up and the object stays active. pClips also stays
        // null, so OnDestroy skips its clean-up.
        if (pAnimator)
        {
            pRuntimeAnimatorController=pAnimator.runtimeAnimatorController;
            pClips = pRuntimeAnimatorController.animationClips;
            int pSize = pClips.Length;
            for (int i = 0; i < pSize; i++)
            {
                if (pClips[i].name.Equals("fadeOut"))
                {
                    pAnimator.SetBool("fadeFlag", true);
                    AnimationEvent ends = new AnimationEvent();
                    // Unity finds the receiver by this method name on the animated object's
                    // components, so renaming closeSDKUI silently stops the hide.
                    ends.functionName = "closeSDKUI";
                    ends.time = pClips[i].length;//设置动画时间的末尾
                    pClips[i].AddEvent(ends);
                }
            }
        }

    }

    void closeSDKUI()
    {
        gameObject.SetActive(false);
        Debug.Log(System.DateTime.Now.ToLongTimeString() + " : closeSDKUI");
    }

    public void OnDestroy()
    {
        if (pClips != null)
        {
            int pSize = pClips.Length;
            for (int i = 0; i < pSize; i++)
            {
                // Clips are shared assets, so the added events are removed here or they would pile
                // up each time the object starts; the clip's own events stay.
                pClips[i].events = System.Array.FindAll(pClips[i].events, e => e.functionName != "closeSDKUI");
            }
        }
    }



}
