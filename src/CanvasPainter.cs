/*
 * Keeps an unbounded canvas as a grid of square texture tiles that are created on demand, each
 * with pooled textures, an optional pixel buffer and a quad mesh placed under Parent. A stroke is
 * Begin, then any number of Paint, PaintAction or TileAction calls, then End. Each call maps a
 * pixel rectangle or a key to tiles, creates missing tiles unless erasing or disallowed, runs a
 * per-tile callback, and queues each touched tile once in DirtyTiles. End passes every queued tile
 * to the subclass's UpdateTile and empties the queue. Subclasses do the drawing through the On*
 * hooks and choose texture kinds through the use_* flags, which are read only when a tile is
 * created.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using Beldero.Utils;

public abstract class CanvasPainter
{
    public CanvasPainterBrush Brush;
    /// <summary>
    /// Default set of tile keys that may be created, used when a call passes no set of its own; a
    /// key counts only when mapped to true, and null lets any tile be created. Tiles that already
    /// exist are painted whether or not they are listed.
    /// </summary>
    public Dictionary<Vector2i, bool> AllowedTiles;

    /// <summary>
    /// Set by subclasses before any tile exists: use_render picks RenderTexture over Texture2D,
    /// use_back adds a second texture of the same kind, and use_pixmap adds a CPU pixel buffer
    /// instead of a per-tile TexturePainter.
    /// </summary>
    protected bool use_render;
    protected bool use_back;
    protected bool use_pixmap;

    /// <summary>
    /// Edge of each tile in pixels. Neighbouring tiles overlap by one pixel, so tile origins are
    /// TileSize - 1 apart, which is 63 for the default 64.
    /// </summary>
    public int TileSize = 64;
    public Dictionary<Vector2i, TextureTile> Tiles = new Dictionary<Vector2i, TextureTile>();
    /// <summary>
    /// Tiles touched since the last End, each listed once because TextureTile.is_dirty guards
    /// against duplicates.
    /// </summary>
    public LinkedList<TextureTile> DirtyTiles = new LinkedList<TextureTile>();
    /// <summary>
    /// Copied into the static TextureTile.BackgroundColor on every paint call; new pixel buffers
    /// are filled with its colour at zero alpha.
    /// </summary>
    public Color32 BackgroundColor = Color.gray;

    public Transform Parent { get; set; }

    public Material CanvasMaterial { get; set; }

    public bool EraserMode { get; set; }

    public PaintModes PaintMode { get; set; }

    public enum PaintModes
    {
        Alpha = 0,
        AlphaMax = 1,
        Add = 2,
    }

    protected CanvasPainter()
    {
    }

    /// <summary>
    /// Makes a new material on every call; the paint paths call it only while CanvasMaterial is
    /// still null.
    /// </summary>
    public static Material DefaultCanvasMaterial()
    {
        return RuntimeAssets.MarkGC(new Material(Shader.Find("Painter/CanvasTransparentShader")), true);
    }

    public void Begin()
    {
        OnBegin();
    }

    /// <summary>
    /// OnPaint runs even when no brush is set, so a subclass can track position; only the tile pass
    /// below needs a brush.
    /// </summary>
    public void Paint(float x, float y)
    {
        if (CanvasMaterial == null)
        {
            CanvasMaterial = DefaultCanvasMaterial();
        }

        OnPaint(x, y);

        if (Brush == null)
        {
            return;
        }

        float half_w = Brush.Width * 0.5f;
        float half_h = Brush.Height * 0.5f;

        // The brush-sized box is centred on (x, y) shifted by half a pixel. Example: x = 10 and
        // Brush.Width = 8 give xMin = floor(5.5) = 5 and xMax = floor(13.5) = 13.
        IntRect r = default(IntRect);
        r.xMin = Mathf.FloorToInt(x - 0.5f - half_w);
        r.yMin = Mathf.FloorToInt(y - 0.5f - half_h);
        r.xMax = Mathf.FloorToInt(x - 0.5f + half_w);
        r.yMax = Mathf.FloorToInt(y - 0.5f + half_h);

        PaintAction(r, (TextureTile tile) =>
        {
            OnPaintTile(x, y, tile);
        }, null);
    }

    /// <summary>
    /// Flushes the stroke: after OnEnd, each dirty tile gets UpdateTile and has its flag reset so
    /// the next stroke can queue it again. Returns how many tiles were flushed, which is 0 when
    /// nothing was painted.
    /// </summary>
    public int End()
    {
        OnEnd();

        int count = DirtyTiles.Count;
        foreach (TextureTile tile in DirtyTiles)
        {
            UpdateTile(tile);
            tile.is_dirty = false;
        }
        DirtyTiles.Clear();

        return count;
    }

    protected virtual void OnBegin()
    {
    }

    protected virtual void OnPaint(float x, float y)
    {
    }

    protected virtual void OnPaintTile(float x, float y, TextureTile tile)
    {
    }

    protected virtual void UpdateTile(TextureTile tile)
    {
    }

    protected virtual void OnEnd()
    {
    }

    /// <summary>
    /// Copies pm into every tile that overlaps the box from (x, y) of pm's size, creating tiles as
    /// PaintAction allows. xMax is one past pm's last column, so one extra tile column or row may
    /// be visited. Tiles without a pixel buffer ignore the copy.
    /// </summary>
    public void InitFromPixmap(Pixmap<Color32> pm, int x, int y, Dictionary<Vector2i, bool> allowed_tiles = null)
    {
        IntRect r = default(IntRect);
        r.xMin = x;
        r.yMin = y;
        r.xMax = x + pm.w;
        r.yMax = y + pm.h;

        PaintAction(r, (TextureTile tile) =>
        {
            tile.Blit(pm, x, y);
        }, allowed_tiles);
    }

    /// <summary>
    /// Shared traversal for Paint and InitFromPixmap. An explicit allowed_tiles replaces
    /// AllowedTiles for this call only, and the callback runs once per tile before the tile is
    /// queued.
    /// </summary>
    public void PaintAction(IntRect r, Action<TextureTile> paint_tile, Dictionary<Vector2i, bool> allowed_tiles = null)
    {
        if (CanvasMaterial == null)
        {
            CanvasMaterial = DefaultCanvasMaterial();
        }

        if (allowed_tiles == null)
        {
            allowed_tiles = AllowedTiles;
        }

        TextureTile.BackgroundColor = BackgroundColor;

        float step = TileSize - 1;
        // Tile index is floor(coord / step), done in float. Example with step 63: xMin 100 gives 1
        // and xMax 130 gives 2, so tiles 1 and 2 are visited; a coordinate of -5 gives tile -1.
        int tx_min = Mathf.FloorToInt(r.xMin / step);
        int ty_min = Mathf.FloorToInt(r.yMin / step);
        int tx_max = Mathf.FloorToInt(r.xMax / step);
        int ty_max = Mathf.FloorToInt(r.yMax / step);

        for (int ty = ty_min; ty <= ty_max; ty++)
        {
            for (int tx = tx_min; tx <= tx_max; tx++)
            {
                Vector2i key = new Vector2i(tx, ty);
                TextureTile tile = null;
                // A missing tile is created only outside eraser mode, so erasing never allocates;
                // keys without a tile then fall through the null check below.
                if (!Tiles.TryGetValue(key, out tile) && !EraserMode)
                {
                    // When an allowed set is present, a key that is absent or mapped to false is
                    // skipped; Get is called with false as the value for an absent key.
                    if (allowed_tiles != null && !CollectionsUtils.Get<Vector2i, bool>(allowed_tiles, key, false))
                    {
                        continue;
                    }

                    // The constructor must come before InitTextures, which assigns the material
                    // that Init takes from the pooled object.
                    tile = new TextureTile(tx, ty, TileSize, Parent, CanvasMaterial);
                    tile.InitTextures(use_render, use_back, use_pixmap);
                    Tiles.Add(key, tile);
                }

                if (tile != null)
                {
                    paint_tile(tile);
                    // Queued once per stroke; End clears the flag.
                    if (!tile.is_dirty)
                    {
                        DirtyTiles.AddLast(tile);
                        tile.is_dirty = true;
                    }
                }
            }
        }
    }

    /// <summary>
    /// Follows the same creation, filtering and queueing rules as PaintAction, but for one tile
    /// addressed by its grid key instead of pixel coordinates.
    /// </summary>
    public void TileAction(int tx, int ty, Action<TextureTile> paint_tile, Dictionary<Vector2i, bool> allowed_tiles = null)
    {
        if (CanvasMaterial == null)
        {
            CanvasMaterial = DefaultCanvasMaterial();
        }

        if (allowed_tiles == null)
        {
            allowed_tiles = AllowedTiles;
        }

        TextureTile.BackgroundColor = BackgroundColor;

        Vector2i key = new Vector2i(tx, ty);
        TextureTile tile = null;
        if (!Tiles.TryGetValue(key, out tile) && !EraserMode)
        {
            if (allowed_tiles != null && !CollectionsUtils.Get<Vector2i, bool>(allowed_tiles, key, false))
            {
                return;
            }

            tile = new TextureTile(tx, ty, TileSize, Parent, CanvasMaterial);
            tile.InitTextures(use_render, use_back, use_pixmap);
            Tiles.Add(key, tile);
        }

        if (tile != null)
        {
            paint_tile(tile);
            if (!tile.is_dirty)
            {
                DirtyTiles.AddLast(tile);
                tile.is_dirty = true;
            }
        }
    }

    /// <summary>
    /// Disposes and removes every existing tile whose key is absent from allowed_tiles, which must
    /// not be null. Only the key's presence counts here, not its bool. The keys are copied first
    /// because removing from a Dictionary while enumerating it throws.
    /// </summary>
    public void IntersectTileSet(Dictionary<Vector2i, bool> allowed_tiles)
    {
        foreach (Vector2i key in new List<Vector2i>(Tiles.Keys))
        {
            if (!allowed_tiles.ContainsKey(key))
            {
                Tiles[key].Dispose();
                Tiles.Remove(key);
            }
        }
    }

    /// <summary>
    /// OnDispose always runs first; a second call finds Tiles null and stops there. Afterwards
    /// Tiles and DirtyTiles are null, so any method that touches them would throw.
    /// </summary>
    public void Dispose()
    {
        OnDispose();

        if (Tiles == null)
        {
            return;
        }

        CanvasMaterial = ObjectUtils.Dispose(CanvasMaterial);

        foreach (TextureTile tile in Tiles.Values)
        {
            tile.Dispose();
        }
        Tiles.Clear();

        Tiles = null;
        AllowedTiles = null;
        DirtyTiles = null;
        Brush = null;
        Parent = null;
    }

    protected virtual void OnDispose()
    {
    }

    /// <summary>
    /// One square of the canvas: a pooled quad object at its grid origin, the textures it shows,
    /// and either a pixel buffer or a TexturePainter. tx and ty are its grid key and size is its
    /// edge in pixels.
    /// </summary>
    public class TextureTile
    {
        public RenderTexture texture_front_rt;
        public RenderTexture texture_back_rt;
        public Texture2D texture_front_2d;
        public Texture2D texture_back_2d;
        public Pixmap<Color32> pixmap;
        public Transform tfm;
        public Mesh mesh;
        public Material material;
        public TexturePainter tex_painter;
        public int tx;
        public int ty;
        public int size;
        public bool is_dirty;

        /// <summary>
        /// Static, so it is shared by every painter; each painter overwrites it before tiles are
        /// created.
        /// </summary>
        public static Color32 BackgroundColor = Color.gray;
        public static FilterMode filter_mode = FilterMode.Point;

        /// <summary>
        /// Shared argument box for the size-keyed pools: InitTextures sets it to the tile's size
        /// before each Take, and the gates read it to create or accept objects of that size.
        /// </summary>
        static Boxed<int> GateArg_Size = new Boxed<int>();

        public static Pool<RenderTexture> Pool_RenderTexture = new Pool<RenderTexture>(new Gate_RenderTexture(), "CanvasPainter.TextureTile[RenderTexture]", 0, float.PositiveInfinity, true, false, 0.75f);
        public static Pool<Texture2D> Pool_Texture2D = new Pool<Texture2D>(new Gate_Texture2D(), "CanvasPainter.TextureTile[Texture2D]", 0, float.PositiveInfinity, true, false, 0.75f);
        public static Pool<Pixmap<Color32>> Pool_Pixmap = new Pool<Pixmap<Color32>>(new Gate_Pixmap(), "CanvasPainter.TextureTile[Pixmap]", 0, float.PositiveInfinity, true, false, 0.75f);
        public static Pool<Transform> Pool_Transform = new Pool<Transform>(new Gate_Transform(), "CanvasPainter.TextureTile[Transform]", 0, float.PositiveInfinity, true, false, 0.75f);
        public static Pool<TexturePainter> Pool_TexturePainter = new Pool<TexturePainter>(new Gate_TexturePainter(), "CanvasPainter.TextureTile[TexturePainter]", 0, float.PositiveInfinity, true, false, 0.75f);

        /// <summary>
        /// Prefers the RenderTexture. The cast to object makes this a plain reference test that
        /// bypasses UnityEngine.Object's overloaded ==, so a destroyed RenderTexture that is still
        /// referenced would still be returned.
        /// </summary>
        public Texture texture_front
        {
            get
            {
                Texture tex = texture_front_rt;
                if ((object)tex == null)
                {
                    tex = texture_front_2d;
                }
                return tex;
            }
        }

        public Texture texture_back
        {
            get
            {
                Texture tex = texture_back_rt;
                if ((object)tex == null)
                {
                    tex = texture_back_2d;
                }
                return tex;
            }
        }

        public TextureTile(int tx, int ty, int size, Transform parent, Material mat)
        {
            Init(tx, ty, size, parent, mat);
        }

        /// <summary>
        /// Places the quad at (tx * step, ty * step) with side step = size - 1. Its UV rectangle is
        /// inset by half a texel so that texel centres fall on the quad edges: for size 64 the UVs
        /// run from 0.0078125 to 0.9921875, which is 63 texels over 63 units, so neighbours share
        /// their border pixel.
        /// </summary>
        public void Init(int tx, int ty, int size, Transform parent, Material mat)
        {
            is_dirty = false;
            this.tx = tx;
            this.ty = ty;
            this.size = size;

            tfm = Pool_Transform.Take();
            GameObject go = tfm.gameObject;
            MeshFilter mesh_filter = go.GetComponent<MeshFilter>();
            MeshRenderer mesh_renderer = go.GetComponent<MeshRenderer>();
            mesh_renderer.enabled = true;
            // The pooled object's own mesh and material are reused and rebuilt, not replaced.
            mesh = mesh_filter.sharedMesh;
            material = mesh_renderer.sharedMaterial;
            go.name = tx + "," + ty;

            mesh.Clear();
            float step = size - 1;
            Rect rect = new Rect(tx * step, ty * step, step, step);
            float half_texel = 0.5f / size;
            Rect uv_rect = new Rect(0f + half_texel, 0f + half_texel, 1f - 2 * half_texel, 1f - 2 * half_texel);
            MeshUtils.SetSpriteMesh(mesh, default(Matrix4x4?), rect, 0, uv_rect, 0, rect, 0, default(Rect?), 0);

            ObjectUtils.ResetToParent(tfm, parent);
            ObjectUtils.CopyMaterial(mat, material);
        }

        /// <summary>
        /// Must run after Init, because it assigns material.mainTexture. The texture_back test uses
        /// Unity's ==, and it fails only when no back texture was taken.
        /// </summary>
        public void InitTextures(bool use_render, bool use_back, bool use_pixmap)
        {
            GateArg_Size.Value = size;

            if (use_render)
            {
                texture_front_rt = Pool_RenderTexture.Take(GateArg_Size);
                if (use_back)
                {
                    texture_back_rt = Pool_RenderTexture.Take(GateArg_Size);
                }
            }
            else
            {
                texture_front_2d = Pool_Texture2D.Take(GateArg_Size);
                if (use_back)
                {
                    texture_back_2d = Pool_Texture2D.Take(GateArg_Size);
                }
            }

            texture_front.filterMode = filter_mode;
            texture_front.wrapMode = TextureWrapMode.Clamp;
            if (texture_back != null)
            {
                texture_back.filterMode = filter_mode;
                texture_back.wrapMode = TextureWrapMode.Clamp;
            }

            // The pixel buffer starts as BackgroundColor at alpha 0, so untouched pixels are
            // transparent but keep the background's RGB.
            if (use_pixmap)
            {
                pixmap = Pool_Pixmap.Take(GateArg_Size);
                pixmap.Fill(ColorExt.SetA(BackgroundColor, 0));
            }

            material.mainTexture = texture_front;

            // Tiles without a pixel buffer get a TexturePainter initialised with this tile.
            if (!use_pixmap)
            {
                tex_painter = Pool_TexturePainter.Take();
                tex_painter.Init(this);
            }
        }

        /// <summary>
        /// Converts canvas coordinates to tile-local ones by subtracting the tile origin: with size
        /// 64, tile (2, 0) and x = 130, pm lands at 130 - 126 = 4. Does nothing for tiles built
        /// without a pixel buffer.
        /// </summary>
        public void Blit(Pixmap<Color32> pm, int x, int y)
        {
            if (pixmap == null)
            {
                return;
            }

            int step = size - 1;
            pixmap.Blit(pm, x - tx * step, y - ty * step);
        }

        /// <summary>
        /// Reads the currently active render target into the whole of texture_front_2d and uploads
        /// it without mipmaps, so it needs a tile built with use_render false.
        /// </summary>
        public void GrabFront()
        {
            int w = texture_front_2d.width;
            int h = texture_front_2d.height;
            texture_front_2d.ReadPixels(new Rect(0f, 0f, w, h), 0, 0, false);
            texture_front_2d.Apply(false);
        }

        /// <summary>
        /// Hands every pooled object back and stores whatever Release returns. mesh and material
        /// are only dropped because they belong to the pooled Transform's object.
        /// </summary>
        public void Dispose()
        {
            tex_painter = Pool_TexturePainter.Release(tex_painter);
            tfm = Pool_Transform.Release(tfm);
            mesh = null;
            material = null;
            texture_front_rt = Pool_RenderTexture.Release(texture_front_rt);
            texture_back_rt = Pool_RenderTexture.Release(texture_back_rt);
            texture_front_2d = Pool_Texture2D.Release(texture_front_2d);
            texture_back_2d = Pool_Texture2D.Release(texture_back_2d);
            pixmap = Pool_Pixmap.Release(pixmap);
        }

        /// <summary>
        /// Size-keyed gate: Create makes a square RenderTexture from the boxed size with depth 0,
        /// meaning no depth buffer.
        /// </summary>
        public class Gate_RenderTexture : Pool<RenderTexture>.Gate
        {
            public override RenderTexture Create(object args = null)
            {
                int size = ((Boxed<int>)args).Value;
                return RuntimeAssets.MarkGC(new RenderTexture(size, size, 0), true);
            }

            /// <summary>
            /// A pooled texture is accepted only when its width matches. Otherwise it returns null,
            /// unless force is set, in which case the old texture is destroyed and a new one made.
            /// </summary>
            public override RenderTexture Show(RenderTexture tex, object args = null, bool force = false)
            {
                int size = ((Boxed<int>)args).Value;
                if (tex.width != size)
                {
                    if (!force)
                    {
                        return null;
                    }
                    Destroy(tex);
                    tex = Create(args);
                }
                return tex;
            }

            public override void Destroy(RenderTexture tex)
            {
                if (tex == null)
                {
                    return;
                }
                ObjectUtils.Dispose(tex);
            }
        }

        /// <summary>
        /// Follows the same contract as Gate_RenderTexture, for ARGB32 textures without mipmaps.
        /// </summary>
        public class Gate_Texture2D : Pool<Texture2D>.Gate
        {
            public override Texture2D Create(object args = null)
            {
                int size = ((Boxed<int>)args).Value;
                return RuntimeAssets.MarkGC(new Texture2D(size, size, TextureFormat.ARGB32, false), true);
            }

            public override Texture2D Show(Texture2D tex, object args = null, bool force = false)
            {
                int size = ((Boxed<int>)args).Value;
                if (tex.width != size)
                {
                    if (!force)
                    {
                        return null;
                    }
                    Destroy(tex);
                    tex = Create(args);
                }
                return tex;
            }

            public override void Destroy(Texture2D tex)
            {
                if (tex == null)
                {
                    return;
                }
                ObjectUtils.Dispose(tex);
            }
        }

        public class Gate_Pixmap : Pool<Pixmap<Color32>>.Gate
        {
            public override Pixmap<Color32> Create(object args = null)
            {
                int size = ((Boxed<int>)args).Value;
                return new Pixmap<Color32>(size, size);
            }

            /// <summary>
            /// Uses the same width check as the texture gates; under force, a new pixmap is created
            /// in place of the one that did not match.
            /// </summary>
            public override Pixmap<Color32> Show(Pixmap<Color32> pixmap, object args = null, bool force = false)
            {
                int size = ((Boxed<int>)args).Value;
                if (pixmap.width != size)
                {
                    if (!force)
                    {
                        return null;
                    }
                    pixmap = Create(args);
                }
                return pixmap;
            }
        }

        /// <summary>
        /// Builds the quad object a tile uses: a GameObject with its own Mesh and a material on the
        /// tinted-texture shader. Destroy disposes the mesh and material along with the object, and
        /// Hide detaches, deactivates and hides it and removes any LineRenderer.
        /// </summary>
        public class Gate_Transform : Pool<Transform>.Gate
        {
            public override Transform Create(object args = null)
            {
                GameObject go = new GameObject();
                Transform tfm = go.transform;
                go.AddComponent<MeshFilter>().sharedMesh = RuntimeAssets.MarkGC(new Mesh(), true);
                go.AddComponent<MeshRenderer>().sharedMaterial = RuntimeAssets.MarkGC(new Material(Shader.Find("Unlit/TintedTextureShader")), true);
                return tfm;
            }

            public override Transform Show(Transform tfm, object args = null, bool force = false)
            {
                GameObject go = tfm.gameObject;
                go.SetActive(true);
                go.hideFlags = HideFlags.None;
                return tfm;
            }

            public override void Destroy(Transform tfm)
            {
                if (tfm == null)
                {
                    return;
                }
                GameObject go = tfm.gameObject;
                ObjectUtils.Dispose(go.GetComponent<MeshFilter>().sharedMesh);
                ObjectUtils.Dispose(go.GetComponent<MeshRenderer>().sharedMaterial);
                ObjectUtils.Dispose(go);
            }

            public override void Hide(Transform tfm)
            {
                if (tfm == null)
                {
                    return;
                }
                tfm.parent = null;
                GameObject go = tfm.gameObject;
                go.SetActive(false);
                go.hideFlags = HideFlags.HideInHierarchy | HideFlags.HideInInspector;
                ObjectUtils.TryDestroy(go.GetComponent<LineRenderer>());
            }
        }

        /// <summary>
        /// Pools TexturePainters for tiles without a pixel buffer; Hide detaches and deactivates
        /// one, and Show only clears its hide flags.
        /// </summary>
        public class Gate_TexturePainter : Pool<TexturePainter>.Gate
        {
            public override TexturePainter Create(object args = null)
            {
                return TexturePainter.Create(null);
            }

            public override TexturePainter Show(TexturePainter tex_painter, object args = null, bool force = false)
            {
                tex_painter.gameObject.hideFlags = HideFlags.None;
                return tex_painter;
            }

            public override void Destroy(TexturePainter tex_painter)
            {
                if (tex_painter == null)
                {
                    return;
                }
                tex_painter.Dispose();
            }

            public override void Hide(TexturePainter tex_painter)
            {
                if (tex_painter == null)
                {
                    return;
                }
                tex_painter.transform.parent = null;
                GameObject go = tex_painter.gameObject;
                go.SetActive(false);
                go.hideFlags = HideFlags.HideInHierarchy | HideFlags.HideInInspector;
            }
        }
    }
}
