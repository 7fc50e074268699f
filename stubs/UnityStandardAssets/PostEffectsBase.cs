// Stand-in for Unity's Standard Assets image effects (UnityStandardAssets.ImageEffects): the base
// of camera image effects; the effects themselves are the renderer's work.
using UnityEngine;

namespace UnityStandardAssets.ImageEffects
{
    public class PostEffectsBase : MonoBehaviour
    {
    }
}
