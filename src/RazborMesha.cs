/*
 * Runs in edit mode and offers context-menu commands on the object. One copies a mesh's arrays
 * into public fields for inspection. Others paint vertex colors as a radial or a left-to-right
 * red-to-blue gradient, rebuild the renderer's materials, or mirror the bind poses on X. Update
 * draws a red diamond around one highlighted vertex, or around all of them, from the vert array
 * that "start" fills.
 */
using UnityEngine;

[ExecuteInEditMode]
public class RazborMesha : MonoBehaviour
{
    public Vector2[] uv;
    public Vector2[] uv1;
    public Vector3[] vert;
    public int[] tria;
    public Color[] colors;
    public Matrix4x4[] bp;
    public BoneWeight[] bw;

    public bool saveMesh = false;
    public string path;

    public Matrix4x4 debugM;

    public int HighlightIndex = -1;
    public float debugSize = 3;

    public bool debugAll;

    [ContextMenu("start")]
    void StartRazbor()
    {
        Mesh m;
        var mf = GetComponent<MeshFilter>();
        // A MeshFilter's mesh is preferred; the SkinnedMeshRenderer's mesh is used only when no
        // MeshFilter exists.
        if (!mf)
        {
            var skin = GetComponent<SkinnedMeshRenderer>();
            if (!skin)
                return;
            m = skin.sharedMesh;
        }
        else
            m = mf.sharedMesh;
        if (!m) return;
        uv = m.uv;
        vert = m.vertices;
        uv1 = m.uv2;
        tria = m.triangles;
        colors = m.colors;
        bp = m.bindposes;
        bw = m.boneWeights;
    }

    [ContextMenu("rad")]
    void RadianGradient()
    {
        Color c1 = Color.red;
        Color c2 = Color.blue;

        // This writes into the shared mesh asset, so every object using that mesh changes.
        var m = gameObject.GetComponent<MeshFilter>().sharedMesh;
        m.RecalculateBounds();

        var verts = m.vertices;
        Color[] newColors = new Color[verts.Length];
        // Only X and Y count. The bounds' XY half-diagonal reaches the corners, so q runs from 0
        // at the center to 1 at a corner. Example: extents (3,4) give maxDist 5, and a vertex 2.5
        // from the center gets q 0.5, halfway between red and blue.
        var maxDist = ((Vector2)m.bounds.extents).magnitude;

        var center = m.bounds.center;

        for (int i = 0; i < newColors.Length; i++ )
        {
            var q = ((Vector2)(verts[i] - center)).magnitude / maxDist;
            newColors[i] = Color.Lerp(c1, c2, q);
        }
        

        m.colors = newColors;
    }

    [ContextMenu("line")]
    void LineGradient()
    {
        Color c1 = Color.red;
        Color c2 = Color.blue;

        var m = gameObject.GetComponent<MeshFilter>().sharedMesh;
        m.RecalculateBounds();

        var verts = m.vertices;
        Color[] newColors = new Color[verts.Length];
        var size = m.bounds.size.x;
        var min = m.bounds.min.x;

        for (int i = 0; i < newColors.Length; i++)
        {
            // Example: bounds min x -2, size 4 and vertex x 1 give q 0.75, mostly blue.
            var q = (verts[i].x - min) / size;
            newColors[i] = Color.Lerp(c1, c2, q);
        }


        m.colors = newColors;
    }

    void Update()
    {
        if (debugAll)
        {
            // This draws every vertex copied by the "start" command, so that command has to run
            // first.
            for (int i = 0; i < vert.Length; i++)
            {
                drawVertex(i);
            }
        }
        else
            DrawDebug();
    }

    void DrawDebug()
    {
        if (vert!=null && vert.Length>0 && HighlightIndex >= 0 && HighlightIndex < vert.Length)
            drawVertex(HighlightIndex);
    }

    void drawVertex(int n)
    {
        // Only position and lossy scale in X and Y are applied; rotation and Z are ignored. The
        // marker therefore sits on the vertex only for unrotated, flat meshes.
        Vector3 o = transform.position +
                    new Vector3(transform.lossyScale.x * vert[n].x, transform.lossyScale.y * vert[n].y, 0);
        Vector3 ra = o + Vector3.up * debugSize;
        Vector3 rb = o + Vector3.right * debugSize;
        Vector3 rc = o + Vector3.down * debugSize;
        Vector3 rd = o + Vector3.left * debugSize;

        Debug.DrawLine(ra, rb, Color.red);
        Debug.DrawLine(rb, rc, Color.red);
        Debug.DrawLine(rc, rd, Color.red);
        Debug.DrawLine(rd, ra, Color.red);
    }

    [ContextMenu("fix mats")]
    public void FixMaterials()
    {
        var renderer = GetComponent<Renderer>();

        Material[] mats = renderer.materials;
        for (int i=0; i<mats.Length; i++)
        {
            // Each new material starts from its shader's defaults and copies only _GradientColor
            // and the main color, so any other property values are lost.
            Material fix = new Material(mats[i].shader);

            if (fix.HasProperty("_GradientColor"))
            {
                fix.SetTexture("_GradientColor", mats[i].GetTexture("_GradientColor"));
            }
            if (fix.HasProperty("_Color"))
            {
                fix.color = mats[i].color;
            }

            mats[i] = fix;
        }

        renderer.materials = mats;
    }

    [ContextMenu("matr")]
    void MirrorBindPoses()
    {
		SkinnedMeshRenderer skin = GetComponent<SkinnedMeshRenderer>();
        var mesh = skin.sharedMesh;

        // Scale(-1,1,1) is its own inverse. Multiplying on the right flips X on the input before
        // each bind pose is applied; for example, (2,0,0) becomes (-2,0,0).
        Matrix4x4 mirror = Matrix4x4.Scale(new Vector3(-1, 1, 1)).inverse;

        Matrix4x4[] mats = mesh.bindposes;
        for (int i = 0; i < mats.Length; i++)
        {
            mats[i] = mats[i] * mirror;
        }


        mesh.bindposes = mats;
    }

    void debugMatrix(Matrix4x4 m)
    {
        // Each printed line is one matrix row, m00 to m03 first.
        Debug.Log(string.Format("{0} {1} {2} {3}\n{4} {5} {6} {7}\n{8} {9} {10} {11}\n{12} {13} {14} {15}",
									m.m00, m.m01, m.m02, m.m03,
									m.m10, m.m11, m.m12, m.m13,
									m.m20, m.m21, m.m22, m.m23,
									m.m30, m.m31, m.m32, m.m33));
    }
}
