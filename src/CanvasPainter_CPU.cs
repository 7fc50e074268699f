/*
 * Paints the canvas on the CPU: each tile holds a Color32 pixel buffer and a Texture2D front,
 * brush stamps are blended into the buffers in software, and End uploads each dirty buffer to its
 * texture. The brush's cached pixmap and skipmap are handed to a PixmapPainter whenever they
 * change. OnPaint finds the stamp's top-left corner in canvas pixels, and OnPaintTile shifts it
 * into each tile's space before PaintPixmap blends it. The blend ops are static and read two
 * static arrays that PaintPixmap sets for the length of one stamp.
 */
using System;
using UnityEngine;
using Beldero.Utils;

public class CanvasPainter_CPU : CanvasPainter
{
    protected Beldero.Utils.PixmapPainter pixmap_painter = new Beldero.Utils.PixmapPainter();

    public Beldero.Utils.Pixmap<Color32> BakedBrushPixmap
    {
        get
        {
            return pixmap_painter.Brush;
        }
    }

    public uint[] Skipmap
    {
        get
        {
            return pixmap_painter.Skipmap;
        }
    }

    public bool IsStroke
    {
        get
        {
            return pixmap_painter.IsStroke;
        }
    }

    /// <summary>
    /// The references last pushed to pixmap_painter. They are compared by identity, so an edit to a
    /// brush counts only when the brush replaces its cached pixmap or skipmap object.
    /// </summary>
    CanvasPainterBrush PrevBrush;
    Pixmap<Color32> PrevBrush_CachedPixmap;
    SkipmapCache PrevBrush_CachedSkipmap;

    void CheckBrushChanges()
    {
        bool is_changed = !ReferenceEquals(this.PrevBrush, this.Brush);
        if (!is_changed && this.Brush != null)
        {
            is_changed |= !ReferenceEquals(this.PrevBrush_CachedPixmap, this.Brush.CachedPixmap);
            is_changed |= !ReferenceEquals(this.PrevBrush_CachedSkipmap, this.Brush.CachedSkipmap);
        }

        if (is_changed)
        {
            this.PrevBrush = this.Brush;
            this.PrevBrush_CachedPixmap = (this.Brush == null ? null : this.Brush.CachedPixmap);
            this.PrevBrush_CachedSkipmap = (this.Brush == null ? null : this.Brush.CachedSkipmap);
            this.pixmap_painter.SetBrush(this.PrevBrush_CachedPixmap, this.PrevBrush_CachedSkipmap);
        }
    }

    /// <summary>
    /// Only use_pixmap is set, and use_render stays false, so tiles get a Texture2D front and a
    /// pixel buffer, which UpdateTile relies on.
    /// </summary>
    public CanvasPainter_CPU()
    {
        use_pixmap = true;
    }

    bool prev_eraser_mode;

    /// <summary>
    /// Switching eraser mode between strokes ends the current stroke in pixmap_painter.
    /// </summary>
    protected override void OnBegin()
    {
        CheckBrushChanges();

        if (EraserMode != prev_eraser_mode)
        {
            pixmap_painter.EndStroke();
        }
        prev_eraser_mode = EraserMode;
    }

    int abs_blit_x;
    int abs_blit_y;

    public int BlitX
    {
        get
        {
            return abs_blit_x;
        }
    }

    public int BlitY
    {
        get
        {
            return abs_blit_y;
        }
    }

    /// <summary>
    /// Centres the brush on the rounded point: fx = 10.4 with a brush 9 pixels wide gives
    /// abs_blit_x = 10 - 4 = 6.
    /// </summary>
    protected override void OnPaint(float fx, float fy)
    {
        CheckBrushChanges();

        if (pixmap_painter.Brush == null)
        {
            return;
        }

        abs_blit_x = Mathf.RoundToInt(fx) - pixmap_painter.Brush.w / 2;
        abs_blit_y = Mathf.RoundToInt(fy) - pixmap_painter.Brush.h / 2;

        pixmap_painter.Move(abs_blit_x, abs_blit_y, false);
    }

    /// <summary>
    /// Moves the canvas-space stamp into this tile's pixel space by the tile origin, tx * (size -
    /// 1).
    /// </summary>
    protected override void OnPaintTile(float fx, float fy, TextureTile tile)
    {
        int r = (tile.size - 1);
        PaintPixmap(tile.pixmap, -(tile.tx * r), -(tile.ty * r));
    }

    protected override void UpdateTile(TextureTile tile)
    {
        tile.pixmap.ToTexture(tile.texture_front_2d);
    }

    protected override void OnEnd()
    {
    }
    
    protected override void OnDispose()
    {
        pixmap_painter = null;

        PrevBrush = null;
        PrevBrush_CachedPixmap = null;
        PrevBrush_CachedSkipmap = null;

        src_pixels = null;
        dst_pixels = null;
    }

    /// <summary>
    /// Adds the stamp position to the caller's offset and picks the blend op: eraser mode overrides
    /// PaintMode, and unknown modes fall back to Alpha. The brush then calls the op with j indexing
    /// its own pixels and i the destination's.
    /// </summary>
    public void PaintPixmap(Pixmap<Color32> pixmap, int ofsX, int ofsY)
    {
        if (pixmap_painter.Brush == null)
        {
            return;
        }

        ofsX += this.abs_blit_x;
        ofsY += this.abs_blit_y;
        
        System.Action<int, int> dst_op = null;
        
        src_pixels = pixmap_painter.Brush.pixels;
        dst_pixels = pixmap.pixels;

        if (EraserMode)
        {
            dst_op = PaintOp_Erase;
        }
        else
        {
            switch (PaintMode)
            {
                default:
                case PaintModes.Alpha:
                    dst_op = PaintOp_AlphaBlend;
                    break;
                
                case PaintModes.AlphaMax:
                    dst_op = PaintOp_AlphaMax;
                    break;
                
                case PaintModes.Add:
                    dst_op = PaintOp_Add;
                    break;
            }
        }
        
        pixmap_painter.Brush.Paint(pixmap, ofsX, ofsY, dst_op, Skipmap);

        src_pixels = null;
        dst_pixels = null;
    }

    /// <summary>
    /// Static so the static ops can reach them; they are valid only inside PaintPixmap, which sets
    /// them and clears them afterwards.
    /// </summary>
    internal static Color32[] src_pixels;
    internal static Color32[] dst_pixels;

    /// <summary>
    /// Scales the destination alpha by 255 - brush alpha and leaves the colour alone: dst.a 200
    /// under brush alpha 128 becomes 200 * 127 / 255 = 99, and full brush alpha clears it.
    /// </summary>
    internal static void PaintOp_Erase(int j, int i)
    {
        int src_a = src_pixels[j].a;

        Color32 dst = dst_pixels[i];
        dst.a = (byte)(src_a == 255 ? 0 : (dst.a * (255 - src_a) / 255));
        dst_pixels[i] = dst;
    }

    /// <summary>
    /// Source-over blending with weights scaled by 255, where an opaque brush pixel is copied
    /// outright. Example: brush alpha 128 over an opaque pixel gives weights 32640 and 32385, total
    /// 65025, so the alpha stays 255 and each channel is their weighted mean.
    /// </summary>
    internal static void PaintOp_AlphaBlend(int j, int i)
    {
        Color32 src = src_pixels[j];
        int src_a = src.a;
        if (src_a == 255)
        {
            dst_pixels[i] = src;
            return;
        }

        Color32 dst = dst_pixels[i];

        int src_alpha = (255 * src_a);
        int dst_alpha = (dst.a * (255 - src_a));
        int total_alpha = src_alpha + dst_alpha;

        dst.a = (byte)(total_alpha / 255);

        dst.r = (byte)((src.r * src_alpha + dst.r * dst_alpha) / (total_alpha));
        dst.g = (byte)((src.g * src_alpha + dst.g * dst_alpha) / (total_alpha));
        dst.b = (byte)((src.b * src_alpha + dst.b * dst_alpha) / (total_alpha));

        dst_pixels[i] = dst;
    }

    /// <summary>
    /// Blends colour as PaintOp_AlphaBlend does, but alpha becomes the larger of the two instead of
    /// their composite, so overlapping dabs don't build alpha past the stronger one.
    /// </summary>
    internal static void PaintOp_AlphaMax(int j, int i)
    {
        Color32 src = src_pixels[j];
        int src_a = src.a;
        if (src_a == 255)
        {
            dst_pixels[i] = src;
            return;
        }
        
        Color32 dst = dst_pixels[i];

        int src_alpha = (255 * src_a);
        int dst_alpha = (dst.a * (255 - src_a));
        int total_alpha = src_alpha + dst_alpha;

        if (src.a > dst.a)
        {
            dst.a = src.a;
        }

        dst.r = (byte)((src.r * src_alpha + dst.r * dst_alpha) / (total_alpha));
        dst.g = (byte)((src.g * src_alpha + dst.g * dst_alpha) / (total_alpha));
        dst.b = (byte)((src.b * src_alpha + dst.b * dst_alpha) / (total_alpha));

        dst_pixels[i] = dst;
    }

    /// <summary>
    /// Adds the alpha-weighted colours, clamped at 255, and sums alpha last so the colour terms use
    /// the old destination alpha. Example: dst r 100 at a 255 plus src r 100 at a 128 gives (25500
    /// + 12800) / 255 = 150.
    /// </summary>
    internal static void PaintOp_Add(int j, int i)
    {
        Color32 src = src_pixels[j];
        Color32 dst = dst_pixels[i];

        int c = ((((int)dst.r) * dst.a + ((int)src.r * src.a)) / 255);
        dst.r = (byte)(c < 255 ? c : 255);

        c = ((((int)dst.g) * dst.a + ((int)src.g * src.a)) / 255);
        dst.g = (byte)(c < 255 ? c : 255);

        c = ((((int)dst.b) * dst.a + ((int)src.b * src.a)) / 255);
        dst.b = (byte)(c < 255 ? c : 255);

        c = ((int)dst.a + src.a);
        dst.a = (byte)(c < 255 ? c : 255);

        dst_pixels[i] = dst;
    }
}
