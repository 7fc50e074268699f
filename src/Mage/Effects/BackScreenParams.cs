using System;
using UnityEngine;

namespace Mage.Effects
{
    /// <summary>
    /// The dimmer behind a popup.
    /// </summary>
    [Serializable]
    public class BackScreenParams
    {
        public Color color = new Color(0f, 0f, 0f, 0.5f);
    }
}
