/*
 * Renders glow around 2D content by capturing it with a private orthographic camera that carries a
 * Glow2DCameraEffect, then showing that capture on a quad mesh on this object. Start builds the
 * camera, mesh and material and hands OnPreCull, OnPreRender and OnPostRender to the effect as
 * hooks. The pre-cull hook copies the glow settings into the material and effect. It also
 * collapses the quad, fits the camera and plane to the chosen size mode, resizes the render
 * texture and flattens this object's z scale. The post-render hook undoes those changes in
 * reverse, so the two calls must always come in pairs.
 */
using UnityEngine;
using UnityStandardAssets.ImageEffects;

public class Glow2DObject : MonoBehaviour {
    public enum SizeMode { Static, FitChildren, Screen }
    public SizeMode sizeMode = SizeMode.Screen;
    public Rect staticRect;
    public float PixelsPerUnit = 1.0f;
    public Color GlowColor = Color.white;
    [Range(0,1)] public float Additivity = 1.0f;
    public float AlphaScale = 1.0f;
    public Shader GlowShader;
    [Range(0, 2)] public int downsample = 1;
    [Range(0, 10)] public float blurSize = 3.0f;
    [Range(1, 4)] public int blurIterations = 2;
    public Glow2DCameraEffect.BlurType blurType;
    [Range(0.0f, 0.99f)] public float accumulation = 0;

    GameObject cam_obj;
    Transform cam_tfm;
    Camera cam;
    Glow2DCameraEffect glow2d;
    RenderTexture dest_rt;
    Material material;
    Mesh mesh;
    MeshFilter mesh_filter;
    MeshRenderer mesh_renderer;
    /// <summary>
    /// Plane corners in local space, ordered bottom-left, top-left, top-right, bottom-right to
    /// match the uv array and triangle indices built in Start.
    /// </summary>
    Vector3[] plane_vertices = new Vector3[4];
    /// <summary>
    /// All four corners are at the local origin, giving a zero-area quad that draws nothing.
    /// </summary>
    Vector3[] hidden_vertices = new Vector3[4];
    /// <summary>
    /// Holds the real local scale between the pre-cull and post-render hooks, while the z component
    /// is temporarily zero.
    /// </summary>
    Vector3 save_scale = Vector3.one;
    public Shader BlurShader;
    public Shader AccumShader;
    void Start() {
        cam_obj = new GameObject("RenderCamera");
        cam_tfm = cam_obj.transform;
        cam_tfm.SetParent(transform, false);
        cam = cam_obj.AddComponent<Camera>();
        cam.orthographic = true;
        // The clip range spans only one unit either side of the camera's depth, so only content
        // near this object's plane is captured.
        cam.nearClipPlane = -1.0f;
        cam.farClipPlane = 1.0f;
        cam.backgroundColor = Color.clear;
        cam.clearFlags = CameraClearFlags.SolidColor;
        glow2d = cam_obj.AddComponent<Glow2DCameraEffect>();
        if (BlurShader)
            glow2d.blurShader = BlurShader;
        if (AccumShader)
            glow2d.accumShader = AccumShader;
        glow2d.onPreCull = OnPreCull;
        glow2d.onPreRender = OnPreRender;
        glow2d.onPostRender = OnPostRender;
        mesh_filter = this.gameObject.GetComponent<MeshFilter>();
        if(!mesh_filter)
            mesh_filter = this.gameObject.AddComponent<MeshFilter>();
        mesh_renderer = this.gameObject.GetComponent<MeshRenderer>();
        if(!mesh_renderer)
            mesh_renderer = this.gameObject.AddComponent<MeshRenderer>();
        // Both a new material and the renderer's own material are destroyed in OnDestroy.
        material = GlowShader ? new Material(GlowShader) :
            mesh_renderer.material;
        mesh_renderer.sharedMaterial = material;
        // The mesh starts collapsed and first shows the plane after the first post-render hook.
        CalcHiddenVertices();
        mesh = new Mesh();
        mesh.vertices = hidden_vertices;
        mesh.uv = new Vector2[] {
            new Vector2(0, 0), new Vector2(0, 1),
            new Vector2(1, 1), new Vector2(1, 0)
        };
        mesh.triangles = new int[] { 0, 1, 2, 0, 2, 3 };
        mesh_filter.sharedMesh = mesh;
    }
    void OnDestroy() {
        if (dest_rt)
            Destroy(dest_rt);
        if (material)
            Destroy(material);
        if (mesh)
            Destroy(mesh);
    }
    void CalcHiddenVertices() {
        Vector3 v = Vector3.zero;
        hidden_vertices[0] = v;
        hidden_vertices[1] = v;
        hidden_vertices[2] = v;
        hidden_vertices[3] = v;
    }
    void UpdateRect() {
        if(sizeMode == SizeMode.Static) {
            plane_vertices[0] = RectVertex(0, 0);
            plane_vertices[1] = RectVertex(0, 1);
            plane_vertices[2] = RectVertex(1, 1);
            plane_vertices[3] = RectVertex(1, 0);
            cam_tfm.localScale = Vector3.one;
            cam_tfm.rotation = transform.rotation;
            cam_tfm.position = ToGlobalVertex(RectVertex(0.5f, 0.5f));
            cam.orthographicSize = GlobalHeight();
        } else if(sizeMode == SizeMode.FitChildren) {
            Bounds bounds = new Bounds();
            bool initialized = false;
            // A default Bounds is zero-sized at the world origin, so with no active, enabled child
            // renderers the capture area is just the margin around the origin.
            IterChildren(transform, ref bounds, ref initialized);
            Vector3 extents = bounds.extents;
            // Pads each side for blur spread, e.g. blurSize 3 and 2 iterations give radius 9, so
            // (9+1)*4/100 = 0.4 units at 100 pixels per unit.
            float margin = (CalcBlurRadius() + 1) * 4.0f / PixelsPerUnit;
            extents.x += margin;
            extents.y += margin;
            bounds.extents = extents;
            float z = transform.position.z;
            plane_vertices[0] =
                ToLocalVertex(new Vector3(bounds.min.x, bounds.min.y, z));
            plane_vertices[1] =
                ToLocalVertex(new Vector3(bounds.min.x, bounds.max.y, z));
            plane_vertices[2] =
                ToLocalVertex(new Vector3(bounds.max.x, bounds.max.y, z));
            plane_vertices[3] =
                ToLocalVertex(new Vector3(bounds.max.x, bounds.min.y, z));
            cam_tfm.localScale = Vector3.one;
            cam_tfm.rotation = Quaternion.identity;
            // Camera sits at the centre of the world-space box with no rotation, so the capture is
            // axis-aligned in the world regardless of this object's rotation.
            cam_tfm.position = new Vector3(bounds.center.x, bounds.center.y, z);
            // orthographicSize is half the visible height, which is what extents.y holds.
            cam.orthographicSize = bounds.extents.y;
        } else {
            // Matches the main camera's full view at this object's depth, so the capture lines up
            // with the screen.
            Camera target_cam = Camera.main;
            float z = transform.position.z;
            plane_vertices[0] = ToLocalVertex(ProjectVertex(target_cam, 0, 0, z));
            plane_vertices[1] = ToLocalVertex(ProjectVertex(target_cam, 0, 1, z));
            plane_vertices[2] = ToLocalVertex(ProjectVertex(target_cam, 1, 1, z));
            plane_vertices[3] = ToLocalVertex(ProjectVertex(target_cam, 1, 0, z));
            cam_tfm.localScale = Vector3.one;
            cam_tfm.rotation = target_cam.transform.rotation;
            cam_tfm.position = ProjectVertex(target_cam, 0.5f, 0.5f, z);
            cam.orthographicSize = target_cam.orthographicSize;
        }
    }
    /// <summary>
    /// Depth-first walk over descendants only, so this object's own quad is never included. An
    /// inactive child skips its whole subtree, but a disabled renderer still lets its children be
    /// visited.
    /// </summary>
    void IterChildren(Transform tfm, ref Bounds bounds, ref bool initialized) {
        for(int n = tfm.childCount, i = 0; i < n; i++ ) {
            Transform child = tfm.GetChild(i);
            if (child.gameObject.activeSelf) {
                Renderer rend = child.GetComponent<Renderer>();
                if(rend && rend.enabled) {
                    if(initialized) {
                        bounds.Encapsulate(rend.bounds);
                    }
                    else {
                        bounds = rend.bounds;
                        initialized = true;
                    }
                }
                IterChildren(child, ref bounds, ref initialized);
            }
        }
    }
    float CalcBlurRadius() {
        // For example, blurSize 3 with 2 iterations gives 3*(1+2) = 9.
        return blurSize * (1 + blurIterations);
    }
    /// <summary>
    /// x and y are fractions from 0 to 1 across staticRect, giving a local-space point on z 0.
    /// </summary>
    Vector3 RectVertex(float x, float y) {
        x = Mathf.Lerp(staticRect.xMin, staticRect.xMax, x);
        y = Mathf.Lerp(staticRect.yMin, staticRect.yMax, y);
        return new Vector3(x, y, 0);
    }
    Vector3 ProjectVertex(Camera cam, float x, float y, float z) {
        // Viewport (0,0) is the bottom-left of the view and (1,1) the top-right. Depth is then
        // overwritten with this object's z.
        Vector3 v = cam.ViewportToWorldPoint(new Vector3(x, y, 0.0f));
        v.z = z;
        return v;
    }
    Vector3 ToLocalVertex(Vector3 v) {
       return transform.InverseTransformPoint(v);
    }
    Vector3 ToGlobalVertex(Vector3 v) {
       return transform.TransformPoint(v);
    }
    /// <summary>
    /// Half the world-space distance from corner 0 to corner 3, so this object's scale is included.
    /// GlowHeight does the same with corners 0 and 1.
    /// </summary>
    float GlobalWidth() {
        return (ToGlobalVertex(plane_vertices[3]) -
            ToGlobalVertex(plane_vertices[0])).magnitude * 0.5f;
    }
    float GlobalHeight() {
        return (ToGlobalVertex(plane_vertices[1]) -
            ToGlobalVertex(plane_vertices[0])).magnitude * 0.5f;
    }
    void UpdateTexSize() {
        int w, h;
        if(sizeMode == SizeMode.Static) {
            // Static mode uses the rect's local size, e.g. a 4 by 2 rect at 100 pixels per unit
            // gives a 400 by 200 texture.
            w = Mathf.RoundToInt(staticRect.width * PixelsPerUnit);
            h = Mathf.RoundToInt(staticRect.height * PixelsPerUnit);
        } else if(sizeMode == SizeMode.FitChildren) {
            w = Mathf.RoundToInt(GlobalWidth() * 2 * PixelsPerUnit);
            h = Mathf.RoundToInt(GlobalHeight() * 2 * PixelsPerUnit);
        } else {
            Camera target_cam = Camera.main;
            w = target_cam.pixelWidth;
            h = target_cam.pixelHeight;
        }
        // The texture is only reallocated when the size changes, and the old one is destroyed
        // first.
        if(dest_rt == null || dest_rt.width != w || dest_rt.height != h) {
            if(dest_rt)
                Destroy(dest_rt);
            dest_rt = new RenderTexture(w, h, 0);
        }
        if(dest_rt) {
            cam_obj.SetActive(true);
            cam.targetTexture = dest_rt;
            if(material)
                material.mainTexture = dest_rt;
        }
        else {
            cam_obj.SetActive(false);
            cam.targetTexture = null;
            if(material)
                material.mainTexture = null;
        }
        mesh_renderer.sharedMaterial = material;
    }
    void OnPreCull() {
        material.color = GlowColor;
        if(material.HasProperty("_Additivity"))
            material.SetFloat("_Additivity", Additivity);
        if(material.HasProperty("_AlphaScale"))
            material.SetFloat("_AlphaScale", AlphaScale);
        glow2d.downsample = downsample;
        glow2d.blurSize = blurSize;
        glow2d.blurIterations = blurIterations;
        glow2d.blurType = blurType;
        glow2d.accumulation = accumulation;
        // Unparenting lets UpdateRect place the camera in world space and keeps the z-scale
        // flattening below from affecting it.
        cam_tfm.parent = null;
        // Collapses the quad and empties its bounds so the capture camera does not render the
        // previous glow back into itself.
        mesh.vertices = hidden_vertices;
        mesh.bounds = new Bounds();
        UpdateRect();
        UpdateTexSize();

        save_scale = transform.localScale;
        // Zero z scale flattens all children onto this object's plane, inside the camera's narrow
        // clip range.
        transform.localScale = new Vector3(save_scale.x, save_scale.y, 0);
    }
    void OnPreRender() {}
    /// <summary>
    /// Restores the scale before reparenting so the camera's zeroed local pose is not distorted. It
    /// then re-shows the plane and recomputes bounds so the quad is not culled.
    /// </summary>
    void OnPostRender() {
        transform.localScale = save_scale;
        cam_tfm.SetParent(transform, false);
        cam_tfm.localPosition = Vector3.zero;
        cam_tfm.localRotation = Quaternion.identity;
        cam_tfm.localScale = Vector3.one;
        mesh.vertices = plane_vertices;
        mesh.RecalculateBounds();
    }
}
