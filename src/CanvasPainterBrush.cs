/*
 * Holds a brush source (a texture, a pixmap, or neither) with a size and a colour, and keeps a
 * resized copy, a colour-tinted pixmap and a skipmap built from them. Both Set overloads return
 * false when nothing changed. Otherwise Cleanup drops stale caches and UpdateCache rebuilds them,
 * in that order. On a colour-only change the texture and resized pixmap are kept and only the
 * tinted pixels are recomputed. With no source and a positive size, a circle brush of that size is
 * generated.
 */
using Beldero.Utils;
using UnityEngine;

public class CanvasPainterBrush
{
	public Texture BrushTexture { get; protected set; }
	public Pixmap<Color32> BrushPixmap { get; protected set; }
	public float BrushSize { get; protected set; }
	public Color32 BrushColor { get; protected set; }

	public Texture CachedTexture { get; protected set; }
	public Pixmap<Color32> CachedPixmap { get; protected set; }
	public SkipmapCache CachedSkipmap { get; protected set; }

	/// <summary>
	/// Scales so the longer side equals BrushSize while keeping the aspect ratio; for example, a
	/// 64x32 original at size 16 gives Width 16 and Height 8.
	/// </summary>
	public float Width => CachedTexture == null ? 0 : ((BrushSize / Mathf.Max(OriginalSizePixmap.w, OriginalSizePixmap.h))* OriginalSizePixmap.w);
	public float Height => CachedTexture == null ? 0 : ((BrushSize / Mathf.Max(OriginalSizePixmap.w, OriginalSizePixmap.h))* OriginalSizePixmap.h);

	Pixmap<Color32> OriginalSizePixmap;
	Pixmap<Color32> ResizedPixmap;

	/// <summary>
	/// True only when CachedTexture was created here from a pixmap or a circle, so Cleanup never
	/// destroys a texture the caller passed in.
	/// </summary>
	bool CachedTextureMustBeDestroyed;

	public CanvasPainterBrush() { }

	public CanvasPainterBrush(Texture brush, float size, Color32 color)
	{
		Set(brush, size, color);
	}

	public CanvasPainterBrush(Pixmap<Color32> brush, float size, Color32 color)
	{
		Set(brush, size, color);
	}

	public bool Set(Texture brush, float size, Color32 color)
	{
		size = Mathf.Max(size, 0);
		// A size of zero means the brush's native longer side; a 40x20 texture gives 40.
		if (size == 0 && brush != null) size = Mathf.Max(brush.width, brush.height);
		if (BrushTexture == brush && BrushPixmap == null && BrushSize == size && BrushColor.SameAs(ref color))
			return false;
		// The full match has already returned above, so this is true only when the colour alone
		// differs.
		bool only_color_changed = BrushTexture == brush && BrushPixmap == null && BrushSize == size;
		bool size_changed = BrushSize != size;
		Cleanup(only_color_changed, size_changed);
		BrushTexture = brush;
		BrushPixmap = null;
		BrushSize = size;
		BrushColor = color;
		UpdateCache(only_color_changed, size_changed);
		return true;
	}

	public bool Set(Pixmap<Color32> brush, float size, Color32 color)
	{
		size = Mathf.Max(size, 0);
		if (size == 0 && brush != null) size = Mathf.Max(brush.w, brush.h);
		if (BrushPixmap == brush && BrushTexture == null && BrushSize == size && BrushColor.SameAs(ref color))
			return false;
		bool only_color_changed = BrushPixmap == brush && BrushTexture == null && BrushSize == size;
		bool size_changed = BrushSize != size;
		Cleanup(only_color_changed, size_changed);
		BrushTexture = null;
		BrushPixmap = brush;
		BrushSize = size;
		BrushColor = color;
		UpdateCache(only_color_changed, size_changed);
		return true;
	}

	void Cleanup(bool only_color_changed, bool size_changed)
	{
		if (!only_color_changed)
		{
			if (CachedTextureMustBeDestroyed && CachedTexture != null)
				Object.Destroy(CachedTexture);
			CachedTexture = null;
			OriginalSizePixmap = null;
			ResizedPixmap = null;
		}
		// Cleared even on a colour-only change, so UpdateCache always reallocates the tinted
		// pixmap and skipmap.
		CachedPixmap = null;
		CachedSkipmap = null;
	}

	void ResizePixmap()
	{
		// Resamples to a square of the rounded size; 12.6 gives 13x13.
		ResizedPixmap = OriginalSizePixmap.Resampled(Mathf.RoundToInt(BrushSize), Mathf.RoundToInt(BrushSize), true);
	}

	void UpdateCache(bool only_color_changed, bool size_changed)
	{
		// A zero size, as after Clear with no brush, leaves every cache null.
		if (BrushSize == 0) return;
		if (!only_color_changed)
		{
			if (BrushTexture != null)
			{
				CachedTexture = BrushTexture;
				// The pixmap is read from the texture only when the size changed or none exists
				// yet.
				if (size_changed || OriginalSizePixmap == null) OriginalSizePixmap = (Pixmap<Color32>)CachedTexture;
				ResizePixmap();
				CachedTextureMustBeDestroyed = false;
			}
			else if (BrushPixmap != null)
			{
				OriginalSizePixmap = BrushPixmap;
				ResizePixmap();
				CachedTexture = GraphicsExtensions.ToTexture(ResizedPixmap).MarkGC();
				CachedTextureMustBeDestroyed = true;
			}
			else
			{
				OriginalSizePixmap = PixmapPainter.CircleBrush(BrushSize);
				ResizedPixmap = OriginalSizePixmap;
				CachedTexture = GraphicsExtensions.ToTexture(ResizedPixmap).MarkGC();
				CachedTextureMustBeDestroyed = true;
			}
		}
		if (size_changed || CachedPixmap == null)
		{
			CachedPixmap = new Pixmap<Color32>(ResizedPixmap.w, ResizedPixmap.h);
			CachedSkipmap = new SkipmapCache(null);
		}
		var pix = ResizedPixmap.pixels;
		var pix2 = CachedPixmap.pixels;
		var c = ResizedPixmap.count;
		// Tints each resized pixel by multiplying it with BrushColor.
		for (var i = 0; i < c; i++) pix2[i] = pix[i].Multiply(BrushColor);
		CachedSkipmap.Update(CachedPixmap);
	}

	public void Clear()
	{
		Set((Texture)null, 0, Color.white);
	}
}
