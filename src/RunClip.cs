/*
 * Toggles an animation on tap: the first tap plays the clip forward, the next plays it backward,
 * and so on.
 */
using UnityEngine;
using Beldero.Utils;

public class RunClip : MonoBehaviour
{

    public AnimationClip animClip;
    public GameObject playGameObject;
    public GameObject closeUIView;
    private bool _isTap;

    AnimBasic _basic;

    void Awake()
    {        
        _basic = AnimBasic.Create(this.playGameObject, animClip.name);        
    }

    void DoTap()
    {
        if (!animClip) return;
                
        // While the clip is playing, a tap only disables the CloseUIView component and is
        // otherwise ignored. A tap while the clip is idle re-enables that component before
        // playing.
        if (_basic.isPlaying)
        {
            if (closeUIView != null) closeUIView.GetComponent<CloseUIView>().enabled = false;
            return;
        }

        if (closeUIView != null) closeUIView.GetComponent<CloseUIView>().enabled = true;

        if (!_isTap)
        {
            _basic  = Anim.PlayWithSound(playGameObject, animClip.name, 1.0f);
            _isTap = true;
        }
        else
        {
            _basic = Anim.PlayWithSound(playGameObject, animClip.name, -1.0f);
            _isTap = false;
        }
    }

    void OnMouseDownMT()
    {
        DoTap();
    }

}
