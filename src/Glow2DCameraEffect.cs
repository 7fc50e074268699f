using System;
using UnityEngine;
using UnityStandardAssets.ImageEffects;

/// <summary>
/// The image effect on a Glow2DObject's offscreen camera: it hands the camera's render callbacks
/// to the object and holds the blur settings the renderer's blur pass uses.
/// </summary>
public class Glow2DCameraEffect : PostEffectsBase {

    public enum BlurType {
        StandardGauss = 0,
        SgxGauss = 1
    }

    public Shader blurShader;
    public Shader accumShader;
    public int downsample = 1;
    public float blurSize = 3f;
    public int blurIterations = 2;
    public BlurType blurType;
    public float accumulation;

    public Action onPreCull;
    public Action onPreRender;
    public Action onPostRender;

    private void OnPreCull() {
        if (onPreCull != null) onPreCull();
    }

    private void OnPreRender() {
        if (onPreRender != null) onPreRender();
    }

    private void OnPostRender() {
        if (onPostRender != null) onPostRender();
    }
}
