using System.Collections.Generic;
using UnityEngine;

namespace Beldero.Anim
{
    /// <summary>
    /// Swaps its renderer's main texture for textures[activeTextureIndex] each frame, so an
    /// animation that drives the index plays a flip-book.
    /// </summary>
    public class BnAnimReplaceTextures : MonoBehaviour
    {
        public float activeTextureIndex;
        public List<Texture> textures = new List<Texture>();

        private void LateUpdate()
        {
            int index = (int)activeTextureIndex;
            var rndr = GetComponent<Renderer>();
            if (rndr != null && index >= 0 && index < textures.Count)
            {
                rndr.material.mainTexture = textures[index];
            }
        }
    }
}
