/*
 * Extension methods over row-major Pixmap grids (index x + y*w) and Unity textures. Color and
 * Color32 pixmaps can be resampled through the static kernel tables of MagicKernel, cropped by
 * alpha, flood filled by exact match, uploaded to a Texture2D, and dithered onto a reduced palette
 * by Floyd–Steinberg error diffusion. Color32 pixmaps can also be packed into or unpacked from raw
 * bytes in several TextureFormat layouts. Vector2i, int and float pixmaps get squared-distance
 * transforms, each with a seeding overload that fills the grid from another pixmap first.
 * Resampling calls MagicKernel.CalcKernels and then reads MagicKernel.kx, ky, wx and wy, which all
 * resample calls share, so two resamples must not interleave. The in-place Resample methods build
 * a new pixmap with Resampled and then move its pixels, width and height into the receiver.
 */
using System;
using UnityEngine;
using System.Runtime.InteropServices;

namespace Beldero.Utils
{
	public static class GraphicsExtensions
	{
		/// <summary>
		/// Width and height become float components of the Vector2.
		/// </summary>
		public static Vector2 size(this Texture tex)
		{
			return new Vector2(tex.width, tex.height);
		}

		/// <summary>
		/// Separable resample: each output pixel is a weighted sum over a source window, first
		/// across columns, then down rows. _AspectSizeSame gets w_new and h_new by ref and may
		/// rewrite them before use; when it returns true, an independent copy comes back and no
		/// kernels are computed.
		/// </summary>
		public static Pixmap<Color> Resampled(this Pixmap<Color> pixmap, int w_new, int h_new, bool keep_aspect = false)
		{
			if(pixmap._AspectSizeSame(ref w_new, ref h_new, keep_aspect))
				return pixmap.Copy();

			// Fills the shared static tables for this source and target size; the loops below
			// index them by output x and y, so this call has to come first.
			MagicKernel.CalcKernels(pixmap.w, pixmap.h, w_new, h_new);
			Pixmap<Color> pixel_new = new Pixmap<Color>(w_new, h_new);
			// Running output index, valid because y is the outer loop and x the inner one.
			int i = 0;
			for(int y=0; y<h_new; ++y)
			{
				// ki gives the inclusive source row range min..max, and ki.ki is where that row's
				// weights start in wy.
				MagicKernel.KernelInfo ki = MagicKernel.ky[y];

				for(int x=0; x<w_new; ++x)
				{
					MagicKernel.KernelInfo kj = MagicKernel.kx[x];
					Color sy = new Color();

					// n walks the source rows while m walks the matching weights, so the first row
					// in the window uses wy[ki.ki].
					for(int n=ki.min, m=ki.ki; n<=ki.max; ++n, ++m)
					{
						float wy = MagicKernel.wy[m];
						Color sx = new Color();

						// The same pairing for columns: a is the source column and b indexes wx
						// from kj.ki.
						for(int a=kj.min, b=kj.ki; a<=kj.max; ++a, ++b)
						{
							float wx = MagicKernel.wx[b];
							// Row-major source read, with the source width as the stride.
							Color c = pixmap.pixels[a + n*pixmap.w];
							sx.r += c.r * wx;
							sx.g += c.g * wx;
							sx.b += c.b * wx;
							sx.a += c.a * wx;
						}
						sy.r += sx.r * wy;
						sy.g += sx.g * wy;
						sy.b += sx.b * wy;
						sy.a += sx.a * wy;
					}
					// Sums are stored as they come, with no clamping to 0..1.
					pixel_new.pixels[i++] = sy;
				}
			}
			return pixel_new;
		}

		/// <summary>
		/// The size is resolved here, so Resampled is called with keep_aspect left false and the
		/// aspect rule is not applied twice. When nothing changes, the pixmap is left untouched.
		/// </summary>
		public static void Resample(this Pixmap<Color> pixmap, int w_new, int h_new, bool keep_aspect = false)
		{
			if(pixmap._AspectSizeSame(ref w_new, ref h_new, keep_aspect))
				return;
			Pixmap<Color> pixmap_new = pixmap.Resampled(w_new, h_new);
			// The receiver takes the new array; it does not copy into the old one, so any other
			// reference to the old array still sees the old pixels.
			pixmap.pixels = pixmap_new.pixels;
			pixmap.w = pixmap_new.w;
			pixmap.h = pixmap_new.h;
		}

		/// <summary>
		/// A pixel counts as visible only when its alpha is strictly above level. With the default
		/// of 0, only fully transparent pixels are treated as empty. The rule is passed to the Crop
		/// overload that takes a predicate.
		/// </summary>
		public static Pixmap<Color> Crop(this Pixmap<Color> pixmap, float level = 0f)
		{
			Predicate<Color> isVisible = delegate(Color c)
			{
				return c.a > level;
			};
			return pixmap.Crop(isVisible);
		}

		/// <summary>
		/// Pixels belong to the fill region only when all four float channels are exactly equal, so
		/// a difference of one rounding step stops the fill.
		/// </summary>
		public static void FloodFill(this Pixmap<Color> pixmap, int sx, int sy, Color replacement)
		{
			Func<Color, Color, bool> kind_check = delegate(Color c0, Color c1)
			{
				return c0.r==c1.r && c0.g==c1.g && c0.b==c1.b && c0.a==c1.a;
			};
			pixmap.FloodFill(sx, sy, replacement, kind_check);
		}

		/// <summary>
		/// Writes into the texture it is given, without mipmaps.
		/// </summary>
		public static Texture2D ToTexture(this Pixmap<Color> pixmap, Texture tex)
		{
			return ToTexture(pixmap, tex, false);
		}

		/// <summary>
		/// The cast throws InvalidCastException when tex is not a Texture2D. The same texture
		/// object is returned, with its pixels replaced and uploaded by Apply.
		/// </summary>
		public static Texture2D ToTexture(this Pixmap<Color> pixmap, Texture tex, bool mipmap)
		{
			Texture2D tex2D = (Texture2D)tex;
			tex2D.SetPixels(pixmap.pixels);
			tex2D.Apply(mipmap);
			return tex2D;
		}

		/// <summary>
		/// Creates an RGBA32 texture of the pixmap size with point filtering and clamped wrapping,
		/// then fills it through the overload above.
		/// </summary>
		public static Texture2D ToTexture(this Pixmap<Color> pixmap, bool mipmap = false)
		{
			Texture2D tex = new Texture2D(pixmap.w, pixmap.h, TextureFormat.RGBA32, mipmap);
			tex.filterMode = FilterMode.Point;
			tex.wrapMode = TextureWrapMode.Clamp;
			return pixmap.ToTexture(tex, mipmap);
		}

		/// <summary>
		/// Only the 4444 formats and RGB565 pick a palette; any other format returns without
		/// changing the pixmap.
		/// </summary>
		public static void FloydSteinberg(this Pixmap<Color> pixmap, TextureFormat format)
		{
			if(format == TextureFormat.ARGB4444 || format == TextureFormat.RGBA4444)
				pixmap.FloydSteinberg(ColorPalette.RGBA4444);
            else
			if(format == TextureFormat.RGB565)
				pixmap.FloydSteinberg(ColorPalette.RGB565);
		}

		/// <summary>
		/// In-place dithering in raster order. Each pixel is replaced by palette_converter's
		/// result, and the difference is pushed onto neighbours not yet visited. Example: with an
		/// error of 0.16 in red, the right pixel gets +0.07, the pixel below +0.05, below-left
		/// +0.03 and below-right +0.01. A share whose neighbour is off the grid is dropped, not
		/// redistributed.
		/// </summary>
		public static void FloydSteinberg(this Pixmap<Color> pixmap, Func<Color, Color> palette_converter)
		{
			int	w = pixmap.w;
			int h = pixmap.h;
			Color[] dibBuf = pixmap.pixels;
			int endW = w - 1;
			int endH = h - 1;

			// Offsets of the receiving neighbours: right (kse), below-left (kdx, kdy), below (kcx,
			// kcy) and below-right (kce, kcy).
			const int dx = 1;
			const int dy = 1;
    
			const int kse = dx;
		
			const int kdx = -1;
			const int kdy = dy;
		
			const int kcx = 0;
			const int kcy = dy;
			const int kce = dx;
  		
			// The four weights add up to 16/16, so on an interior pixel the whole error is passed
			// on.
			float kcf  = 5.0f / 16.0f;
			float kde_ = 3.0f / 16.0f;
			float kds  = 1.0f / 16.0f;
			float kse_ = 7.0f / 16.0f;

			int i;
    		for(int y=0; y<h; ++y)
			{
				// Guards the last row, which has no row below.
				bool cy_ok = (y < endH);
      
				for(int x=0; x<w; ++x)
				{
					// Guards the last column; without it, i + 1 would wrap to the first pixel of
					// the next row.
					bool cx_ok = (x < endW);
					i = x + y * w;
					Color c = dibBuf[i];
					Color c_new = palette_converter(c);
					dibBuf[i] = c_new;

					// c already holds error diffused from earlier pixels, so the difference
					// includes that carried error.
					float dr = c.r - c_new.r;
					float dg = c.g - c_new.g;
					float db = c.b - c_new.b;
					float da = c.a - c_new.a;
         
					if(cx_ok)
					{
						FloydSteinberg_AddError(dibBuf, i + kse, kse_, dr, dg, db, da);
					}
					if(cy_ok)
					{
						// Stops the below-left offset from wrapping to the end of the current row
						// on column 0.
						if(x > 0)
						{
							FloydSteinberg_AddError(dibBuf, i + kdx + kdy*w, kde_, dr, dg, db, da);
						}
						FloydSteinberg_AddError(dibBuf, i + kcx + kcy*w, kcf, dr, dg, db, da);
						if(cx_ok)
						{
							FloydSteinberg_AddError(dibBuf, i + kce + kcy*w, kds, dr, dg, db, da);
						}
					}
				}
			}
		}

		/// <summary>
		/// Adds no clamp, so channels can move outside 0..1 before palette_converter sees them.
		/// </summary>
		private static void FloydSteinberg_AddError(Color[] pixels, int i, float f, float dr, float dg, float db, float da)
		{
			Color c = pixels[i];
			c.r += dr*f;
			c.g += dg*f;
			c.b += db*f;
			c.a += da*f;
			pixels[i] = c;
		}

		/// <summary>
		/// Same window walk as the Color version, but sums are kept as floats on the 0..255 byte
		/// scale and rounded back into bytes only at the end.
		/// </summary>
		public static Pixmap<Color32> Resampled(this Pixmap<Color32> pixmap, int w_new, int h_new, bool keep_aspect = false)
		{
			if(pixmap._AspectSizeSame(ref w_new, ref h_new, keep_aspect))
				return pixmap.Copy();
			
			MagicKernel.CalcKernels(pixmap.w, pixmap.h, w_new, h_new);
			Pixmap<Color32> pixel_new = new Pixmap<Color32>(w_new, h_new);
			// A struct reused for each output pixel; every array store copies its value.
			Color32 pix = new Color32();
			int i = 0;
			for(int y=0; y<h_new; ++y)
			{
				MagicKernel.KernelInfo ki = MagicKernel.ky[y];

				for(int x=0; x<w_new; ++x)
				{
					MagicKernel.KernelInfo kj = MagicKernel.kx[x];
					Color sy = new Color();
					
					for(int n=ki.min, m=ki.ki; n<=ki.max; ++n, ++m)
					{
						float wy = MagicKernel.wy[m];
						Color sx = new Color();
						
						for(int a=kj.min, b=kj.ki; a<=kj.max; ++a, ++b)
						{
							float wx = MagicKernel.wx[b];
							// Byte channels are widened to float when multiplied by the weight.
							Color32 c = pixmap.pixels[a + n*pixmap.w];
							sx.r += c.r * wx;
							sx.g += c.g * wx;
							sx.b += c.b * wx;
							sx.a += c.a * wx;
						}
						sy.r += sx.r * wy;
						sy.g += sx.g * wy;
						sy.b += sx.b * wy;
						sy.a += sx.a * wy;
					}
					// Rounded and clamped to 0..255, so opaque stays 255.
					pix.r = (byte)Mathf.Clamp(Mathf.RoundToInt(sy.r), 0, 255);
					pix.g = (byte)Mathf.Clamp(Mathf.RoundToInt(sy.g), 0, 255);
					pix.b = (byte)Mathf.Clamp(Mathf.RoundToInt(sy.b), 0, 255);
					pix.a = (byte)Mathf.Clamp(Mathf.RoundToInt(sy.a), 0, 255);
					pixel_new.pixels[i++] = pix;
				}
			}
			return pixel_new;
		}

		/// <summary>
		/// Resolves the size first for the same reason as the Color overload, then swaps in the new
		/// pixels and dimensions.
		/// </summary>
		public static void Resample(this Pixmap<Color32> pixmap, int w_new, int h_new, bool keep_aspect = false)
		{
			if(pixmap._AspectSizeSame(ref w_new, ref h_new, keep_aspect))
				return;
			Pixmap<Color32> pixmap_new = pixmap.Resampled(w_new, h_new);
			pixmap.pixels = pixmap_new.pixels;
			pixmap.w = pixmap_new.w;
			pixmap.h = pixmap_new.h;
		}

		/// <summary>
		/// Visible means alpha strictly above level. The default of 0 treats only alpha 0 as empty.
		/// </summary>
		public static Pixmap<Color32> Crop(this Pixmap<Color32> pixmap, byte level=0)
		{
			Predicate<Color32> isVisible = delegate(Color32 c)
			{
				return c.a > level;
			};
			return pixmap.Crop(isVisible);
		}

		/// <summary>
		/// Exact byte equality on r, g, b and a decides whether a pixel is part of the fill region.
		/// </summary>
		public static void FloodFill(this Pixmap<Color32> pixmap, int sx, int sy, Color32 replacement)
		{
			Func<Color32, Color32, bool> kind_check = delegate(Color32 c0, Color32 c1)
			{
				return c0.r==c1.r && c0.g==c1.g && c0.b==c1.b && c0.a==c1.a;
			};
			pixmap.FloodFill(sx, sy, replacement, kind_check);
		}

		public static Texture2D ToTexture(this Pixmap<Color32> pixmap, Texture tex)
		{
			return ToTexture(pixmap, tex, false);
		}

		/// <summary>
		/// The cast fails for anything but a Texture2D. The bytes are uploaded with SetPixels32 and
		/// the same texture is returned.
		/// </summary>
		public static Texture2D ToTexture(this Pixmap<Color32> pixmap, Texture tex, bool mipmap)
		{
			Texture2D tex2D = (Texture2D)tex;
			tex2D.SetPixels32(pixmap.pixels);
			tex2D.Apply(mipmap);
			return tex2D;
		}

		/// <summary>
		/// Creates a new point-filtered, clamped RGBA32 texture sized to the pixmap.
		/// </summary>
		public static Texture2D ToTexture(this Pixmap<Color32> pixmap, bool mipmap = false)
		{
			Texture2D tex = new Texture2D(pixmap.w, pixmap.h, TextureFormat.RGBA32, mipmap);
			tex.filterMode = FilterMode.Point;
			tex.wrapMode = TextureWrapMode.Clamp;
			return pixmap.ToTexture(tex, mipmap);
		}

		/// <summary>
		/// Formats other than ARGB4444, RGBA4444 and RGB565 leave the pixmap unchanged.
		/// </summary>
		public static void FloydSteinberg(this Pixmap<Color32> pixmap, TextureFormat format)
		{
			if(format == TextureFormat.ARGB4444 || format == TextureFormat.RGBA4444)
				pixmap.FloydSteinberg(Color32Palette.RGBA4444);
			else
			if(format == TextureFormat.RGB565)
				pixmap.FloydSteinberg(Color32Palette.RGB565);
		}

		/// <summary>
		/// Byte version of the dither: the same neighbours and 7/3/5/1 sixteenths, but errors are
		/// whole numbers and every write is rounded and clamped into a byte.
		/// </summary>
		public static void FloydSteinberg(this Pixmap<Color32> pixmap, Func<Color32, Color32> palette_converter)
		{
			int	w = pixmap.w;
			int h = pixmap.h;
			Color32[] dibBuf = pixmap.pixels;
			int endW = w - 1;
			int endH = h - 1;
		
			const int dx = 1;
			const int dy = 1;
			
			const int kse = dx;
			
			const int kdx = -1;
			const int kdy = dy;
			
			const int kcx = 0;
			const int kcy = dy;
			const int kce = dx;
			
			float kcf  = 5.0f / 16.0f;
			float kde_ = 3.0f / 16.0f;
			float kds  = 1.0f / 16.0f;
			float kse_ = 7.0f / 16.0f;
			
			int i;
			for(int y=0; y<h; ++y)
			{
				bool cy_ok = (y < endH);
				
				for(int x=0; x<w; ++x)
				{
					bool cx_ok = (x < endW);
					i = x + y * w;
					Color32 c = dibBuf[i];
					Color32 c_new = palette_converter(c);
					dibBuf[i] = c_new;

					// Differences lie in -255..255; the int type keeps the sign that byte
					// arithmetic would lose.
					int dr = c.r - c_new.r;
					int dg = c.g - c_new.g;
					int db = c.b - c_new.b;
					int da = c.a - c_new.a;
					
					if(cx_ok)
					{
						FloydSteinberg_AddError(dibBuf, i + kse, kse_, dr, dg, db, da);
					}
					if(cy_ok)
					{
						if(x > 0)
						{
							FloydSteinberg_AddError(dibBuf, i + kdx + kdy*w, kde_, dr, dg, db, da);
						}
						FloydSteinberg_AddError(dibBuf, i + kcx + kcy*w, kcf, dr, dg, db, da);
						if(cx_ok)
						{
							FloydSteinberg_AddError(dibBuf, i + kce + kcy*w, kds, dr, dg, db, da);
						}
					}
				}
			}
		}
		
		/// <summary>
		/// Adds the weighted error plus 0.5, clamps to 0..255, then truncates, which rounds to
		/// nearest. Example: r=100, dr=10, f=7/16 gives 104.875, stored as 104. The clamp runs
		/// before the cast so large values saturate instead of wrapping: 250 + 20*7/16 = 258.75
		/// becomes 255.
		/// </summary>
		private static void FloydSteinberg_AddError(Color32[] pixels, int i, float f, int dr, int dg, int db, int da)
		{
			Color32 c = pixels[i];
			c.r = (byte) Mathf.Clamp(c.r + dr*f + 0.5f, 0, 255);
			c.g = (byte) Mathf.Clamp(c.g + dg*f + 0.5f, 0, 255);
			c.b = (byte) Mathf.Clamp(c.b + db*f + 0.5f, 0, 255);
			c.a = (byte) Mathf.Clamp(c.a + da*f + 0.5f, 0, 255);
			pixels[i] = c;
		}

		/// <summary>
		/// Convenience overload: a new array at offset 0.
		/// </summary>
		public static byte[] ToBytes(this Pixmap<Color32> pixmap, TextureFormat format)
		{
			return pixmap.ToBytes(null, 0, format);
		}

		public static byte[] ToBytes(this Pixmap<Color32> pixmap, byte[] data, TextureFormat format)
		{
			return pixmap.ToBytes(data, 0, format);
		}
     
		/// <summary>
		/// Serializes count pixels in the layout of format. A supplied array is written from offset
		/// on and must have room; when data is null, an array of count times the bytes per pixel is
		/// created.
		/// </summary>
		public static byte[] ToBytes(this Pixmap<Color32> pixmap, byte[] data = null, int offset = 0, TextureFormat format = TextureFormat.RGBA32)
		{
			Color32[] pixels = pixmap.pixels;
			int count = pixmap.count;
			int i = offset;
    		switch(format)
			{
				case TextureFormat.RGBA32:
				{
					if(data == null)
						data = new byte[count*4];

					// The pixel array is pinned so its address stays fixed while Marshal.Copy
					// reads count*4 bytes straight from it; this relies on Color32 being four
					// bytes laid out r, g, b, a. Freeing the handle lets the GC move the array
					// again.
					GCHandle handle = GCHandle.Alloc(pixels, GCHandleType.Pinned);
					Marshal.Copy(handle.AddrOfPinnedObject(), data, i, count*4);
					handle.Free();
					return data;
				}
				case TextureFormat.ARGB32:
				{
					if(data == null)
						data = new byte[count*4];

					// Each pixel is rewritten in a, r, g, b byte order.
					for (int j=0; j<count; ++j)
					{
						Color32 c = pixels[j];
						data[i++] = c.a;
						data[i++] = c.r;
						data[i++] = c.g;
						data[i++] = c.b;
					}
					return data;
				}
				case TextureFormat.BGRA32:
				{
					if(data == null)
						data = new byte[count*4];

					for (int j=0; j<count; ++j)
					{
						Color32 c = pixels[j];
						data[i++] = c.b;
						data[i++] = c.g;
						data[i++] = c.r;
						data[i++] = c.a;
					}
					return data;
				}
				// Alpha is dropped and three bytes are written per pixel.
				case TextureFormat.RGB24:
				{
					if(data == null)
						data = new byte[count*3];
		
					for (int j=0; j<count; ++j)
					{
						Color32 c = pixels[j];
						data[i++] = c.r;
						data[i++] = c.g;
						data[i++] = c.b;
					}
					return data;
				}
				// Only alpha is kept, one byte per pixel.
				case TextureFormat.Alpha8:
				{
					if(data == null)
						data = new byte[count];
					
					for (int j=0; j<count; ++j)
					{
						Color32 c = pixels[j];
						data[i++] = c.a;
					}
					return data;
				}
				case TextureFormat.RGBA4444:
				{
					if(data == null)
						data = new byte[count*2];

					for (int j=0; j<count; ++j)
					{
						Color32 c = pixels[j];
						// Each channel is scaled to 0..15 with truncating integer math (255→15,
						// 254→14, 16→0). The low byte holds b and a and the high byte holds r and
						// g, so the little-endian 16-bit value is r<<12 | g<<8 | b<<4 | a.
						data[i++] = (byte) (((c.b * 15 / 255) << 4) | (c.a * 15 / 255));
						data[i++] = (byte) (((c.r * 15 / 255) << 4) | (c.g * 15 / 255));
					}
					return data;
				}
				case TextureFormat.ARGB4444:
				{
					if(data == null)
						data = new byte[count*2];

					for (int j=0; j<count; ++j)
					{
						Color32 c = pixels[j];
						// Same scaling. The low byte holds g and b and the high byte holds a and
						// r, giving a<<12 | r<<8 | g<<4 | b.
						data[i++] = (byte) (((c.g * 15 / 255) << 4) | (c.b * 15 / 255));
						data[i++] = (byte) (((c.a * 15 / 255) << 4) | (c.r * 15 / 255));
					}
					return data;
				}
				case TextureFormat.RGB565:
				{
					if(data == null)
						data = new byte[count*2];
		
					for (int j=0; j<count; ++j)
					{
						Color32 c = pixels[j];
						// Red and blue use 5 bits and green 6, and alpha is dropped. Example:
						// (255,128,0) gives r=31, g=31, b=0, value 0xFBE0, stored low byte first
						// as 0xE0 then 0xFB.
						int b = (c.r*31/255) << 11 | (c.g*63/255) << 5 | (c.b*31/255);
						data[i++] = (byte)(b & 0xff);
						data[i++] = (byte)(b >> 8);
					}
					return data;
				}
				// Any other format throws instead of writing a partial result.
				default: throw new ArgumentException("Pixmap<Color32>.ToBytes(): "+format+" not supported");
			}
		}
     
		public static void FromBytes(this Pixmap<Color32> pixmap, byte[] data, TextureFormat format)
		{
			pixmap.FromBytes(data, 0, format);
		}
     
		/// <summary>
		/// Decodes into the pixmap's existing pixel array. count comes from the pixmap, so data
		/// must hold count times the bytes per pixel from offset on. c starts as opaque black and
		/// is reused, so channels a format does not store keep that value: RGB24 and RGB565 give
		/// alpha 255, and Alpha8 gives black RGB.
		/// </summary>
		public static void FromBytes(this Pixmap<Color32> pixmap, byte[] data, int offset = 0, TextureFormat format = TextureFormat.RGBA32)
		{
			Color32[] pixels = pixmap.pixels;
			int count = pixmap.count;
			int i = offset;
			Color32 c = new Color32(0, 0, 0, 255);
			switch(format)
			{
				case TextureFormat.RGBA32:
				{
					// Pins the destination this time, and copies count*4 bytes from data straight
					// into the Color32 memory.
					GCHandle handle = GCHandle.Alloc (pixmap.pixels, GCHandleType.Pinned);
					Marshal.Copy (data, i, handle.AddrOfPinnedObject(), count*4);
					handle.Free();
					return;
				}
				case TextureFormat.ARGB32:
				{
					for (int j=0; j<count; ++j)
					{
						c.a = data[i++];
						c.r = data[i++];
						c.g = data[i++];
						c.b = data[i++];
						pixels[j] = c;
					}
					return;
				}
				case TextureFormat.BGRA32:
				{
					for (int j=0; j<count; ++j)
					{
						c.b = data[i++];
						c.g = data[i++];
						c.r = data[i++];
						c.a = data[i++];
						pixels[j] = c;
					}
					return;
				}
				case TextureFormat.RGB24:
				{
					for (int j=0; j<count; ++j)
					{
						c.r = data[i++];
						c.g = data[i++];
						c.b = data[i++];
						pixels[j] = c;
					}
					return;
				}
				case TextureFormat.Alpha8:
				{
					for (int j=0; j<count; ++j)
					{
						c.a= data[i++];
						pixels[j] = c;
					}
					return;
				}
				case TextureFormat.RGBA4444:
				{
					for (int j=0; j<count; ++j)
					{
						byte b = data[i++];
						byte d = data[i++];
						// A nibble n becomes n*255/15, which is exactly n*17, so 0..15 maps onto
						// 0..255 with 15→255.
						c.b = (byte) ((b >> 4) * 255 / 15);
						c.a = (byte) ((b & 0xf) * 255 / 15);
						c.r = (byte) ((d >> 4) * 255 / 15);
						c.g = (byte) ((d & 0xf) * 255 / 15);
						pixels[j] = c;
					}
					return;
				}
				case TextureFormat.ARGB4444:
				{
					for (int j=0; j<count; ++j)
					{
						byte b = data[i++];
						byte d = data[i++];
						c.g = (byte) ((b >> 4) * 255 / 15);
						c.b = (byte) ((b & 0xf) * 255 / 15);
						c.a = (byte) ((d >> 4) * 255 / 15);
						c.r = (byte) ((d & 0xf) * 255 / 15);
						pixels[j] = c;
					}
					return;
				}
				case TextureFormat.RGB565:
				{
					for (int j=0; j<count; ++j)
					{
						// C# evaluates operands left to right, so the first byte is the low half;
						// this matches the order ToBytes writes.
						int b = data[i++] | (data[i++] << 8);
						// Expanding with *255/31 truncates: 31→255, 16→131.
						c.r = (byte) (((b & 0xf800) >> 11) * 255 / 31);
						c.g = (byte) (((b & 0x07e0) >>  5) * 255 / 63);
						c.b = (byte) ((b & 0x1f) * 255 / 31);
						pixels[j] = c;
					}
					return;
				}
				default: throw new ArgumentException("Pixmap<Color32>.FromBytes(): "+format+" not supported");
			}
		}

		/// <summary>
		/// Seeds a vector distance field. Pixels that meet the predicate get offset (0,0); all
		/// others get (w+1,h+1), whose squared length is larger than any offset inside the grid, so
		/// any real candidate replaces it. pixmap is read with df.count, so it needs at least that
		/// many pixels.
		/// </summary>
		public static void DistanceTransform<T> (this Pixmap<Vector2i> df, Pixmap<T> pixmap, Predicate<T> predicate)
		{
			T[] pixels = pixmap.pixels;
			Vector2i[] df_pixels = df.pixels;
			int count = df.count;

			Vector2i n = new Vector2i(0, 0);
			Vector2i p = new Vector2i(df.w+1, df.h+1);
			for (int i=0; i<count; ++i)
				df_pixels[i] = (predicate(pixels[i]))? n : p;

			df.DistanceTransform ();
		}

		/// <summary>
		/// Each cell holds the offset from the cell to its nearest seed, compared by squared
		/// length. A neighbour's offset is reused after shifting it by the step between the two
		/// cells; for example, the left neighbour's offset gets x - 1. The forward pass goes
		/// top-down and takes left, up-left, up and up-right candidates, then sweeps each row right
		/// to left. The backward pass mirrors this bottom-up. Squared lengths are updated
		/// incrementally: shifting q by -1 in x gives d + 1 - 2q.x, so (3,4) with 25 becomes (2,4)
		/// with 20.
		/// </summary>
		public static void DistanceTransform (this Pixmap <Vector2i> df_pixmap)
		{
			Vector2i[] f = df_pixmap.pixels;
			
			int dim_x = df_pixmap.w;
			int dim_y = df_pixmap.h;
			// Start index of the last row.
			int dim_y_backseek = (dim_y - 1) * dim_x;
			
			// Resulting distances:
			int d0 = 0;

			Vector2i p;
			p = new Vector2i ();
			int d1 = 0;
			
			Vector2i q;
			q = new Vector2i ();
			int d2 = 0;
			
			Vector2i r;
			r = new Vector2i ();
			int d3 = 0;

			Vector2i s, v;
			int d4 = 0, d5 = 0;

			// A single column has no horizontal neighbours, so only a downward then an upward
			// sweep along y is done.
			if (dim_x == 1) 
			{
				p = f [0];
				p.y--;
				d4 = p.x * p.x + p.y * p.y;
				for (int y = 1; y < dim_y; y++) 
				{
					q = f [y];
					d5 = q.x * q.x + q.y * q.y;
					if (d4 < d5) 
					{
						q = p;
						d5 = d4;
						f [y] = q;
					}
					
					p = q;
					p.y--;
					// |q - (0,1)|² worked out from q's length without squaring again.
					d4 = d5 + 1 - (q.y + q.y);
				}
				
				p = f [dim_y-1];
				p.y++;
				d4 = p.x * p.x + p.y * p.y;
				for (int y = dim_y-2; 0 <= y; y--) 
				{
					q = f [y];
					d5 = q.x * q.x + q.y * q.y;
					if (d4 < d5) 
					{
						q = p;
						d5 = d4;
						f [y] = q;
					}
					
					p = q;
					p.y++;
					d4 = d5 + 1 + (q.y + q.y);
				}
				return;
			}
			// Forward pass, row by row from the top
			for (int i = 0; i <= dim_y_backseek; i += dim_x) 
			{
				int i_max = i + dim_x - 1;
				// The first row has no row above, so only the left neighbour can be a candidate.
				if (i == 0) 
				{
					// special case first row (there is no row above)
					p = f[i];
					p.x--;
					d1 = p.x * p.x + p.y * p.y;
					for (int end = i + 1; end <= i_max; ++end) 
					{
						q = f [end];
						d2 = q.x * q.x + q.y * q.y;
						// Strict comparison: on a tie the cell keeps its current offset.
						if (d1 < d2) 
						{
							q = p;
							d2 = d1;
							f [end] = q;
						}
						
						p = q;
						p.x -= 1;
						d1 = d2 + 1 - (q.x + q.x);
					}
				} 
				else 
				{
					p = f[i];
					p.x--;
					d1 = p.x*p.x + p.y*p.y;
					
					// Starting candidates for the cell at i+1: its up-left neighbour (f[i-dim_x],
					// shifted by -1,-1) and the cell directly above (f[i-dim_x+1], shifted in y).
					q = f[i-dim_x];
					q.x--; q.y--;
					d2 = q.x * q.x + q.y * q.y;
					
					r = f[i-dim_x+1];
					r.y--;
					d3 = r.x * r.x + r.y*r.y;
					
					for(int end=i+1; end <=i_max; ++end)
					{
						v = f[end];
						d5 = v.x*v.x + v.y*v.y;
						
						// part one  =O(1)
						d4 = d5;
						if(d2 < d5)
						{
							v = q;
							d5 = d2;
						}
						if(d3 < d5)
						{
							v = r;
							d5 = d3;
						}
						if(d1 < d5)
						{
							v = p;
							d5 = d1;
						}
						
						// part two this case can not appear recursive
						if(end != i_max)
						{
							s = f[end - dim_x + 1];
							s.x ++;
							s.y --;
							d0 = s.x * s.x + s.y * s.y;
							if(d0 < d5)
							{
								v = s;
								d5 = d0;
							}
							
							q = r;
							q.x --;
							d2 = d3 + 1 - (r.x + r.x);
							
							r = s;
							r.x --;
							d3 = d0 + 1 - (s.x + s.x);
							
							p = v;
							p.x -= 1;
							d1 = d5 + 1 - (v.x + v.x);
						}
						
						//part three apply if needed
						if(d5 != d4)
						{
							f[end] = v;
						}
					}
				}
				
				// Right-to-left sweep of the same row, so a seed to the right can reach cells the
				// left-to-right pass has already passed.
				p = f[i_max];
				p.x++;
				d1 = p.x * p.x + p.y * p.y;
				for ( int end = i_max-1; end >= i; --end) 
				{
					q = f [end];
					d2 = q.x * q.x + q.y * q.y;
					if (d1 < d2) 
					{
						q = p;
						d2 = d1;
						f [end] = q;
					}
					
					p = q;
					p.x += 1;
					// |q + (1,0)|² = d + 1 + 2q.x.
					d1 = d2 + 1 + (q.x + q.x);
				}
			}
			
			// Backward pass, row by row from the bottom
			for (int i=dim_y_backseek; i>=0; i-=dim_x) 
			{
				// i_max is the end for the i-th row
				int i_max = i + dim_x - 1;
				// The bottom row has no row below, so only the leftward propagation from the right
				// neighbour is done.
				if (i == dim_y_backseek) 
				{
					p = f[i_max];
					p.x++;
					d1 = p.x * p.x + p.y * p.y;
					for ( int end = i_max-1; end >= i; --end ) 
					{
						q = f [end];
						d2 = q.x * q.x + q.y * q.y;
						if (d1 < d2) 
						{
							q = p;
							d2 = d1;
							f [end] = q;
						}
						
						p = q;
						p.x += 1;
						d1 = d2 + 1 + (q.x + q.x);
					}
				} 
				else 
				{
					p = f[i_max];
					p.x++;
					d1 = p.x * p.x + p.y * p.y;
					
					// Mirrored candidates for the cell at i_max-1: below-right and directly below,
					// shifted by +1.
					q = f[i_max + dim_x];
					q.x++; q.y++;
					d2 = q.x * q.x + q.y * q.y;
					
					r = f[i_max + dim_x-1];
					r.y++;
					d3 = r.x * r.x + r.y * r.y;
					
					for (int end=i_max-1; end >= i; --end)
					{
						v = f[end];
						d5 = v.x*v.x + v.y*v.y;
						
						// part one  =O(1)
						d4 = d5;
						if(d2 < d5)
						{
							v = q;
							d5 = d2;
						}
						if(d3 < d5)
						{
							v = r;
							d5 = d3;
						}
						if(d1 < d5)
						{
							v = p;
							d5 = d1;
						}
						
						// part two this case can not appear recursive
						if(end != i)
						{
							s = f[end + dim_x-1];
							s.x --;
							s.y ++;
							d0 = s.x * s.x + s.y * s.y;
							if(d0 < d5)
							{
								v = s;
								d5 = d0;
							}
							
							q = r;
							q.x ++;
							d2 = d3 + 1 + (r.x + r.x);
							
							r = s;
							r.x ++;
							d3 = d0 + 1 + (s.x + s.x);
							
							p = v;
							p.x += 1;
							d1 = d5 + 1 + (v.x + v.x);
						}
						
						//part three apply if needed
						if(d5 != d4)
						{
							f[end] = v;
						}
					}
				}
				
				// Closing left-to-right sweep of the row.
				p = f[i];
				p.x--;
				d1 = p.x * p.x + p.y * p.y;
				
				for (int end=i+1; end <= i_max; ++end) 
				{
					q = f [end];
					d2 = q.x * q.x + q.y * q.y;
					if (d1 < d2) 
					{
						q = p;
						d2 = d1;
						f [end] = q;
					}
					
					p = q;
					p.x -= 1;
					d1 = d2 + 1 - (q.x + q.x);
				}
			}
		}
		
		/// <summary>
		/// Seeds an integer squared-distance grid. A non-negative converted value is kept as the
		/// starting squared distance, 0 for a seed. A negative value becomes max, larger than any
		/// squared distance on the grid; for a 3×3 grid that is 16+16+1=33.
		/// </summary>
		public static void DistanceTransform<T> (this Pixmap<int> df, Pixmap<T> pixmap, Func<T, int> conversion)
		{
			T[] pixels = pixmap.pixels;
			int[] df_pixels = df.pixels;
			int count = df.count;
			
			int max = (df.w+1) * (df.w+1) + (df.h+1) * (df.h+1) + 1;
			for (int i=0; i<count; ++i)
			{
				int value = conversion(pixels[i]);
				df_pixels[i] = (value >= 0)? value : max;
			}
			
			df.DistanceTransform ();
		}
		
		/// <summary>
		/// Exact squared Euclidean distance in two separable phases. First, each column is swept
		/// down and up to get squared vertical distances. Then each row is replaced by the lower
		/// envelope of the parabolas (x-lx)² + value[lx].
		/// </summary>
		public static void DistanceTransform (this Pixmap<int> im)
		{
						int h = im.h;
						int w = im.w;
						int[] im_pixels = im.pixels;
						int count = im.count;
						
						for (int x = 0; x < w; x++) 
						{
								// dr steps through the odd numbers 1, 3, 5, so the sums grow as
								// squares. Example: a column 0, big, big, big becomes 0, 1, 4, 9.
								// When a cell is already no larger than the candidate, the count
								// restarts at 1 from that cell.
								int dr = 1;
								int xr = x + w;
								while (xr < count) 
								{
										int df = im_pixels [xr - w] + dr; 
										if (im_pixels [xr] > df) 
										{
												im_pixels [xr] = df; 
												dr += 2;
										} 
										else 
										{
												dr = 1;
										}
										xr += w;
								}
								
								dr = 1;
								// After the loop, xr is one row past the end, so going back two
								// rows starts at the second-to-last row, the first one with a row
								// below.
								xr -= w + w;
								while (xr >= 0) 
								{
										int df = im_pixels [xr + w] + dr; 
										if (im_pixels [xr] > df) 
										{
												im_pixels [xr] = df;
												dr += 2;
										} 
										else 
										{
												dr = 1;
										}
										xr -= w;
								}
						}
						
						// buffer1 holds the apex column of each parabola on the stack, buffer2 the
						// first column where it wins, and buffer3 a copy of the row's input,
						// because the row is overwritten in place.
						int[] buffer1 = new int[w];
						int[] buffer2 = new int[w];
						int[] buffer3 = new int[w];
						int xfh = 0;

						for (int y = 0; y < h; y++) 
						{
				
								// l is the top of the stack, which starts with one parabola at
								// column 0 covering from 0.
								int l = buffer1 [0] = buffer2 [0] = 0;

								int rx = 0, lx = 0;

								for (int x = 1; x < w; x++) 
								{
					
										int dfxh_x = im_pixels [x + xfh];
										// The top parabola is popped while the new one at x beats
										// it at its start column rx. If the stack empties, x takes
										// over from that start.
										while ((rx - lx) * (rx - lx) + im_pixels [lx + xfh] > (rx - x) * (rx - x) + dfxh_x) 
										{
												if ((l = l - 1) == -1) 
														break;
												lx = buffer1 [l];
												rx = buffer2 [l];
										}
					
										if (l == -1) 
										{
												l = 0; buffer1 [0] = lx = x; rx = buffer2 [0];
										} 
										else 
										{
												// One past the truncated intersection of the
												// parabolas at lx and x. Example: lx=0 and x=2, both
												// with value 0, gives 1 + 4/4 = 2. The new parabola
												// is pushed only if it wins somewhere inside the
												// row.
												int sx = 1 + (x * x + dfxh_x - (lx * lx + im_pixels [lx + xfh])) / (2 * (x - lx));
												if (sx < w) 
												{
														++l; buffer1 [l] = lx = x; buffer2 [l] = rx = sx;
												}
										}
								}

								Array.Copy (im_pixels, xfh, buffer3, 0, w);
					
								// Fills right to left using the top parabola, and pops to the
								// previous one once x reaches the start column of the top one.
								for (int x = w - 1; x != -1; x--) 
								{
										im_pixels [x + xfh] = (x - lx) * (x - lx) + buffer3 [lx];
										if (x == rx) 
										{
												if ((l = l - 1) == -1) 
														break;
												lx = buffer1 [l];
												rx = buffer2 [l];
										}
								}

								xfh += w;
						}
				}
				
				/// <summary>
				/// Float counterpart of the int seeding: values of 0 or more are kept, and negative
				/// ones become a length larger than any on the grid.
				/// </summary>
				public static void DistanceTransform<T> (this Pixmap<float> df, Pixmap<T> pixmap, Func<T, float> conversion) 
				{

						T[] pixels = pixmap.pixels;
						float[] df_pixels = df.pixels;
						int count = df.count;

						float max = (df.w + 1) * (df.w + 1) + (df.h + 1) * (df.h + 1) + 1;

						for (int i = 0; i < count; ++i) {
								float value = conversion (pixels [i]);
								df_pixels [i] = (value >= 0) ? value : max;
						}

						df.DistanceTransform ();
    
				}

				/// <summary>
				/// Float version of the same two-phase squared distance: columns first, then rows.
				/// Each line uses the lower envelope of the parabolas (u-t)² + cache[t]. cuts holds
				/// the parabolas' apexes, and markers holds the real positions where each one
				/// starts to win.
				/// </summary>
				public static void DistanceTransform (this Pixmap<float> im) 
				{

						int dim_x = im.w;
						int dim_y = im.h;
						int dim_max = Mathf.Max (dim_x, dim_y);
						float[] im_pixels = im.pixels;

						// Sized to the larger dimension so the same buffers serve both the column
						// pass and the row pass. markers needs one more slot for the end sentinel.
						float[] cache = new float[dim_max];
						int[] cuts = new int[dim_max];
						float[] markers = new float[dim_max + 1];


						for (int x = 0; x < dim_x; x++) {
								int seek_x = x;

								// A column is copied into cache with stride dim_x, because the
								// column is then overwritten in place.
								for (int y = 0; y < dim_y; y++) {
										cache [y] = im_pixels [seek_x];
										seek_x += dim_x;
								}

								int size = dim_y;
								cuts [0] = 0;
								// Because markers[0] is -1e20, every finite intersection passes
								// the test at index 0, so popping never goes below the first
								// parabola.
								markers [0] = -1e+20f;
								markers [1] = 1e+20f;
                                                                
								int indel = 0;
								for (int u = 1; u < size; ++u) {
                                                                
										float value = u * u + cache [u];
										while (true) {

												int t = cuts [indel];
												// Where the parabola at u starts to beat the one at
												// t. If that point is not past the start of t's
												// range, t never wins and is popped.
												float s = (value - (t * t + cache [t])) / (2 * (u - t));
												if (s > markers [indel]) {
														++indel;
														cuts [indel] = u;
														markers [indel] = s;
														markers [indel + 1] = 1e+20f;
														break;
												}
												indel--;
										}
								}
                                                                
								indel = 1;
								seek_x = x;

								for (int u = 0; u < size; ++u) {
										// Moves to the parabola whose range contains u;
										// cuts[indel-1] is the one that wins there.
										while (markers [indel] < u) {
												++indel;
										}
                                                                        
										int t = cuts [indel - 1];

										im_pixels [seek_x] = (u - t) * (u - t) + cache [t];
                                                                        
										seek_x += dim_x;
								}
						}

						// Row pass over the column results, using the same envelope construction
						// with a contiguous copy of each row.
						for (int y = 0; y < dim_y; y++) {
								int seek_y = y * dim_x;

								Array.Copy (im_pixels, seek_y, cache, 0, dim_x);
                    
								int size = dim_x;
								cuts [0] = 0;
								markers [0] = -1e+20f;
								markers [1] = 1e+20f;

								int indel = 0;
								for (int u = 1; u < size; ++u) {

										float value = u * u + cache [u];
										while (true) {

												int t = cuts [indel];
												float s = (value - (t * t + cache [t])) / (2 * (u - t));
												if (s > markers [indel]) {
														++indel;
														cuts [indel] = u;
														markers [indel] = s;
														markers [indel + 1] = 1e+20f;
														break;
												}
												indel--;
										}
								}

								indel = 1;

								for (int u = 0; u < size; ++u) {

										while (markers [indel] < u) {
												++indel;
										}

										int t = cuts [indel - 1];

										im_pixels [u + seek_y] = (u - t) * (u - t) + cache [t];
								}
						}

				}

				//================Resample========================================

				public static Pixmap<byte> Resampled (this Pixmap<byte> pixmap, int w_new, int h_new, bool keep_aspect = false) 
				{
						// Each typed pair below forwards to the generic Resampled or Resample
						// overload that takes an accumulator, and creates a new accumulator for
						// the element type on every call.
						return pixmap.Resampled (new ByteAccumulator (), w_new, h_new, keep_aspect);
				}
                         
				public static void Resample (this Pixmap<byte> pixmap, int w_new, int h_new, bool keep_aspect = false) 
				{
						pixmap.Resample (new ByteAccumulator (), w_new, h_new, keep_aspect);
				}
                        
				public static Pixmap<sbyte> Resampled (this Pixmap<sbyte> pixmap, int w_new, int h_new, bool keep_aspect = false) 
				{
						return pixmap.Resampled (new SByteAccumulator (), w_new, h_new, keep_aspect);
				}
                                
				public static void Resample (this Pixmap<sbyte> pixmap, int w_new, int h_new, bool keep_aspect = false) 
				{
						pixmap.Resample (new SByteAccumulator (), w_new, h_new, keep_aspect);
				}
                                
				public static Pixmap<ushort> Resampled (this Pixmap<ushort> pixmap, int w_new, int h_new, bool keep_aspect = false) 
				{
						return pixmap.Resampled (new UShortAccumulator (), w_new, h_new, keep_aspect);
				}
                                
				public static void Resample (this Pixmap<ushort> pixmap, int w_new, int h_new, bool keep_aspect = false) 
				{
						pixmap.Resample (new UShortAccumulator (), w_new, h_new, keep_aspect);
				}
                                
				public static Pixmap<short> Resampled (this Pixmap<short> pixmap, int w_new, int h_new, bool keep_aspect = false) 
				{
						return pixmap.Resampled (new ShortAccumulator (), w_new, h_new, keep_aspect);
				}
                                
				public static void Resample (this Pixmap<short> pixmap, int w_new, int h_new, bool keep_aspect = false) 
				{
						pixmap.Resample (new ShortAccumulator (), w_new, h_new, keep_aspect);
				}
                                
				public static Pixmap<uint> Resampled (this Pixmap<uint> pixmap, int w_new, int h_new, bool keep_aspect = false) 
				{
						return pixmap.Resampled (new UIntAccumulator (), w_new, h_new, keep_aspect);
				}
                                
				public static void Resample (this Pixmap<uint> pixmap, int w_new, int h_new, bool keep_aspect = false) 
				{
						pixmap.Resample (new UIntAccumulator (), w_new, h_new, keep_aspect);
				}
                                
				public static Pixmap<int> Resampled (this Pixmap<int> pixmap, int w_new, int h_new, bool keep_aspect = false) 
				{
						return pixmap.Resampled (new IntAccumulator (), w_new, h_new, keep_aspect);
				}
                                        
				public static void Resample (this Pixmap<int> pixmap, int w_new, int h_new, bool keep_aspect = false) 
				{
						pixmap.Resample (new IntAccumulator (), w_new, h_new, keep_aspect);
				}
                                        
				public static Pixmap<ulong> Resampled (this Pixmap<ulong> pixmap, int w_new, int h_new, bool keep_aspect = false) 
				{
						return pixmap.Resampled (new ULongAccumulator (), w_new, h_new, keep_aspect);
				}
                                        
				public static void Resample (this Pixmap<ulong> pixmap, int w_new, int h_new, bool keep_aspect = false) 
				{
						pixmap.Resample (new ULongAccumulator (), w_new, h_new, keep_aspect);
				}
                                        
				public static Pixmap<long> Resampled (this Pixmap<long> pixmap, int w_new, int h_new, bool keep_aspect = false) 
				{
						return pixmap.Resampled (new LongAccumulator (), w_new, h_new, keep_aspect);
				}
                                        
				public static void Resample (this Pixmap<long> pixmap, int w_new, int h_new, bool keep_aspect = false) 
				{
						pixmap.Resample (new LongAccumulator (), w_new, h_new, keep_aspect);
				}
                                        
				public static Pixmap<float> Resampled (this Pixmap<float> pixmap, int w_new, int h_new, bool keep_aspect = false) 
				{
						return pixmap.Resampled (new FloatAccumulator (), w_new, h_new, keep_aspect);
				}
                                        
				public static void Resample (this Pixmap<float> pixmap, int w_new, int h_new, bool keep_aspect = false) 
				{
						pixmap.Resample (new FloatAccumulator (), w_new, h_new, keep_aspect);
				}
                                        
				public static Pixmap<double> Resampled (this Pixmap<double> pixmap, int w_new, int h_new, bool keep_aspect = false) 
				{
						return pixmap.Resampled (new DoubleAccumulator (), w_new, h_new, keep_aspect);
				}
                                        
				public static void Resample (this Pixmap<double> pixmap, int w_new, int h_new, bool keep_aspect = false) 
				{
						pixmap.Resample (new DoubleAccumulator (), w_new, h_new, keep_aspect);
				}
                                        
				/// <summary>
				/// Vector element types use the same forwarding, with accumulators for Vector4,
				/// Vector3 and Vector2.
				/// </summary>
				public static Pixmap<Vector4> Resampled (this Pixmap<Vector4> pixmap, int w_new, int h_new, bool keep_aspect = false) 
				{
						return pixmap.Resampled (new Vector4Accumulator (), w_new, h_new, keep_aspect);
				}
                                        
				public static void Resample (this Pixmap<Vector4> pixmap, int w_new, int h_new, bool keep_aspect = false) 
				{
						pixmap.Resample (new Vector4Accumulator (), w_new, h_new, keep_aspect);
				}
                                        
				public static Pixmap<Vector3> Resampled (this Pixmap<Vector3> pixmap, int w_new, int h_new, bool keep_aspect = false) 
				{
						return pixmap.Resampled (new Vector3Accumulator (), w_new, h_new, keep_aspect);
				}
                                        
				public static void Resample (this Pixmap<Vector3> pixmap, int w_new, int h_new, bool keep_aspect = false) 
				{
						pixmap.Resample (new Vector3Accumulator (), w_new, h_new, keep_aspect);
				}
                                        
				public static Pixmap<Vector2> Resampled (this Pixmap<Vector2> pixmap, int w_new, int h_new, bool keep_aspect = false) 
				{
						return pixmap.Resampled (new Vector2Accumulator (), w_new, h_new, keep_aspect);
				}

				public static void Resample (this Pixmap<Vector2> pixmap, int w_new, int h_new, bool keep_aspect = false) 
				{
						pixmap.Resample (new Vector2Accumulator (), w_new, h_new, keep_aspect);
				}
		}
}
