using System;
using UnityEngine;

namespace Mage.Effects
{
    /// <summary>
    /// One screen fade: its mode, length and colour, and whether it marks FadingView in AppState
    /// while it runs.
    /// </summary>
    [Serializable]
    public class FadingParams
    {
        public CyreDorFadingMode mode = CyreDorFadingMode.In;
        public float duration = 0.5f;
        public Color color = Color.black;
        public bool isAutoSetUIViewMode = true;

        public FadingParams ShallowCopy()
        {
            return (FadingParams)MemberwiseClone();
        }
    }
}
