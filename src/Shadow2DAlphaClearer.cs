using UnityEngine;

/// <summary>
/// On a shadow slice camera: after it renders, a full-screen quad with AlphaClearMaterial resets
/// the alpha the slice left, so the next slice blends over a clean frame.
/// </summary>
public class Shadow2DAlphaClearer : MonoBehaviour {

    public Material AlphaClearMaterial;

    private void OnPostRender() {
        if (AlphaClearMaterial == null) {
            return;
        }
        AlphaClearMaterial.SetPass(0);
        GL.PushMatrix();
        GL.LoadOrtho();
        GL.Begin(GL.QUADS);
        GL.Vertex3(0, 0, 0);
        GL.Vertex3(0, 1, 0);
        GL.Vertex3(1, 1, 0);
        GL.Vertex3(1, 0, 0);
        GL.End();
        GL.PopMatrix();
    }
}
