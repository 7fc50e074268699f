/*
 * Stores a 2D grid of any element type as one flat row-major array, where pixel (x, y) lives at
 * index x + y * w, and builds every operation on that layout. Fills, in-place Apply and read-only
 * Scan variants walk the array directly, and their IntRect forms clamp the region to the grid
 * first. Resizing, resampling, blurring, distance fields and thinning build new Pixmaps, and the
 * in-place forms then swap the new array and size into this one. Because pixels, w and h are
 * public and shared, anything that changes one must keep pixels.Length at least w * h.
 */
using UnityEngine;
using System;
using System.IO;
using System.Linq;
using System.Collections.Generic;

namespace Beldero.Utils {
	public class Pixmap<T> {
		//===============================================================
		// Reference

		public T[] pixels;
		/// <summary>
		/// Row width and stride of all index math; changing it without reshaping pixels makes every
		/// (x, y) read a different element.
		/// </summary>
		public int w;
		public int h;

		//-----------------------------------------------------------
		// Convenient properties

		public Vector2i size { get { return new Vector2i(w, h); } }
		/// <summary>
		/// Loops use this as their bound rather than pixels.Length, so any array tail beyond w * h
		/// is never read or written.
		/// </summary>
		public int count { get { return w * h; } }
		/// <summary>
		/// The setter writes w alone and leaves pixels as is, so the same values are reinterpreted
		/// as rows of the new width.
		/// </summary>
		public int width { get { return w; } set { w = value; } }
		public int height { get { return h; } set { h = value; } }


		//===============================================================
		// Constructor

		public Pixmap() : this(null, 0, 0) {}
		/// <summary>
		/// The array starts at default(T) for every element.
		/// </summary>
		public Pixmap(int w, int h) : this(new T[w * h], w, h) {}

		public Pixmap(int w, int h, T value) {
			this.w = w;
			this.h = h;
			this.pixels = new T[w * h];
			// Fill needs pixels assigned first, which is why this constructor does not chain to
			// the array one.
			this.Fill(value);
		}

		/// <summary>
		/// Wraps the given array reference instead of copying it, so writes through this Pixmap
		/// show up in the caller's array and vice versa.
		/// </summary>
		public Pixmap(T[] pixels, int w, int h) {
			this.w = w;
			this.h = h;
			this.pixels = pixels;
		}


		//===============================================================
		// Indexers

		public T this[int x, int y] {
			// Unchecked: an x past the row end lands in the next row. For example [4, 0] on a
			// 4-wide map reads index 4, which is (0, 1); only an index outside the array throws.
			get => pixels[x + y * w];
			set => pixels[x + y * w] = value;
		}

		/// <summary>
		/// Bounds-checked read that returns the caller's fallback for any coordinate off the grid;
		/// Skeleton uses it to treat off-grid neighbours as 0.
		/// </summary>
		public T Get(int x, int y, T outside) {
			if(x < 0 || x >= w || y < 0 || y >= h) {
				return outside;
			} else {
				return pixels[x + y * w];
			}
		}

		/// <summary>
		/// Writes off the grid are dropped without error.
		/// </summary>
		public void Set(int x, int y, T value) {
			if(x < 0 || x >= w || y < 0 || y >= h) {
			} else {
				pixels[x + y * w] = value;
			}
		}

		public int ToIndex(int x, int y) { return x + y * w; }
		public int ToIndex(Vector2i p) { return p.x + p.y * w; }

		/// <summary>
		/// Inverse of ToIndex: with w = 4, i = 10 gives x = 10 % 4 = 2 and y = (10 - 2) / 4 = 2.
		/// </summary>
		public Vector2i ToPoint(int i) {
			int x = i % w;
			int y = (i - x) / w;
			return new Vector2i(x, y);
		}
		/// <summary>
		/// Same split as above, returned through out parameters instead of a new Vector2i.
		/// </summary>
		public void ToPoint(int i, out int x, out int y) {
			x = i % w;
			y = (i - x) / w;
		}

		//===============================================================
		// Utility

		public Pixmap<T> Copy() {
			var p = new Pixmap<T>(this.w, this.h);
			// Copies only count elements into the new array, so any array tail beyond w * h is not
			// carried over.
			Array.Copy(this.pixels, p.pixels, this.count);
			return p;
		}

		public void Clear() { Fill(default(T)); }
		public void Fill(T v) {
			int i = 0, c = count;
			while(i < c) { pixels[i] = v; i++; }
		}

		/// <summary>
		/// The filler receives the flat index, which ToPoint can turn back into coordinates.
		/// </summary>
		public void Fill(Func<int, T> filler) {
			int i = 0, c = count;
			while(i < c) { pixels[i] = filler(i); i++; }
		}

		public void Fill(Func<int, int, T> filler) {
			// iy carries y * w forward by adding w each row instead of multiplying per pixel.
			int iy = 0;
			for(int y = 0; y < h; y++, iy += w)
				for(int x = 0; x < w; x++) {
					int i = x + iy;
					pixels[i] = filler(x, y);
				}
		}

		//===============================================================
		// Pixel-wise transforms

		// Convert to new Pixmap
		public Pixmap<T2> Convert<T2>(Func<T, T2> converter) {
			// Produces a same-sized map of another element type; this map is left unchanged.
			var p = new Pixmap<T2>(w, h);
			var dst = p.pixels;

			var pp = pixels;
			var c = count;
			for(int i = 0; i < c; i++) dst[i] = converter(pp[i]);

			return p;
		}

		public Pixmap<T2> Convert<T2>(Func<int, T, T2> converter) {
			var p = new Pixmap<T2>(w, h);
			var dst = p.pixels;

			var pp = pixels;
			var c = count;
			for(int i = 0; i < c; i++) dst[i] = converter(i, pp[i]);

			return p;
		}

		public Pixmap<T2> Convert<T2>(Func<int, int, T, T2> converter) {
			var p = new Pixmap<T2>(w, h);
			var dst = p.pixels;

			var pp = pixels;
			for(int y = 0; y < h; y++) {
				int iy = y * w;
				for(int x = 0; x < w; x++) {
					int i = x + iy;
					dst[i] = converter(x, y, pp[i]);
				}
			}
			return p;
		}

		/// <summary>
		/// The output has the region's size and starts at the region's corner, so region cells that
		/// fall off this grid still get an output pixel. For those, the converter receives absolute
		/// coordinates and the outside value: with xMinAbs = -2, output column 0 is passed x = -2
		/// and outside. i1 is only read when the position is inside, so its value off the grid does
		/// not matter.
		/// </summary>
		public Pixmap<T2> Convert<T2>(Func<int, int, T, T2> converter, IntRect region, T outside) {
			int ox = region.xMinAbs;
			int oy = region.yMinAbs;
			int w2 = region.wAbs;
			int h2 = region.hAbs;

			var p = new Pixmap<T2>(w2, h2);
			var dst = p.pixels;

			for(int y = 0; y < h2; y++) {
				int iy0 = y + oy;
				int iy1 = iy0 * w;
				int iy2 = y * w2;
				for(int x = 0; x < w2; x++) {
					int ix0 = x + ox;
					int i1 = ix0 + iy1;
					int i2 = x + iy2;
					if(ix0 >= 0 & ix0 < w & iy0 >= 0 & iy0 < h) dst[i2] = converter(ix0, iy0, pixels[i1]);
					else dst[i2] = converter(ix0, iy0, outside);
				}
			}

			return p;
		}

		// Pixel-wise Conversion
		public void Apply(Func<T, T> filter) {
			int i = 0, c = count;
			while(i < c) { pixels[i] = filter(pixels[i]); i++; }
		}

		public void Apply(Func<int, T, T> filter) {
			int i = 0, c = count;
			while(i < c) { pixels[i] = filter(i, pixels[i]); i++; }
		}

		public void Apply(Func<int, int, T, T> filter) {
			int iy = 0;
			for(int y = 0; y < h; y++, iy += w)
				for(int x = 0; x < w; x++) {
					int i = x + iy;
					pixels[i] = filter(x, y, pixels[i]);
				}
		}

		/// <summary>
		/// The region is clamped to the grid and its max edges are treated as exclusive, so a
		/// region of x from -3 to 2 on a 5-wide map visits only columns 0 and 1.
		/// </summary>
		public void Apply(Func<int, int, T, T> filter, IntRect region) {
			var x0 = Mathf.Max(0, region.xMinAbs); var
			y0 = Mathf.Max(0, region.yMinAbs);
			var x1 = Mathf.Min(w, region.xMaxAbs); var
			y1 = Mathf.Min(h, region.yMaxAbs);
			for(int iy = y0; iy < y1; iy++) {
				int iiy = iy * w;
				for(int x = x0; x < x1; x++) {
					int i = x + iiy;
					pixels[i] = filter(x, iy, pixels[i]);
				}
			}
		}


		//===============================================================
		// Read-only iteration

		public void Scan(Action<T> scanner) {
			// Read-only walk in index order; the callback gets values, not references into the
			// array.
			int i = 0, c = count;
			while(i < c) { scanner(pixels[i]); i++; }
		}

		public void Scan(Action<int, T> scanner) {
			int i = 0, c = count;
			while(i < c) { scanner(i, pixels[i]); i++; }
		}

		public void Scan(Action<int, int, T> scanner) {
			int iy = 0;
			for(int y = 0; y < h; y++, iy += w)
				for(int x = 0; x < w; x++) {
					int i = x + iy;
					scanner(x, y, pixels[i]);
				}
		}

		public void Scan(Action<int, int, T> scanner, IntRect region) {
			var x0 = Mathf.Max(0, region.xMinAbs); var
			y0 = Mathf.Max(0, region.yMinAbs);
			var x1 = Mathf.Min(w, region.xMaxAbs); var
			y1 = Mathf.Min(h, region.yMaxAbs);
			for(int iy = y0; iy < y1; iy++) {
				int iiy = iy * w;
				for(int x = x0; x < x1; x++) {
					int i = x + iiy;
					scanner(x, iy, pixels[i]);
				}
			}
		}

		//-----------------------------------------------------------
		// bool as escaper

		// Returns preset bool when predicate invoked "Predicate == cmp", returns !cmp otherwise
		public bool Scan(Func<T, bool> scanner, bool cmp) {
			// Stops at the first pixel whose result equals cmp and returns cmp. With cmp = true it
			// answers "does any pixel match"; with cmp = false it returns false at the first
			// non-match and true only when every pixel passes.
			int i = 0, c = count;
			while(i < c) {
				if(scanner(pixels[i]) == cmp) return cmp;
				i++;
			}
			return !cmp;
		}

		public bool Scan(Func<int, T, bool> scanner, bool cmp) {
			int i = 0, c = count;
			while(i < c) { if(scanner(i, pixels[i]) == cmp) return cmp; i++; }
			return !cmp;
		}

		public bool Scan(Func<int, int, T, bool> scanner, bool cmp) {
			int iy = 0;
			for(int y = 0; y < h; y++, iy += w)
				for(int x = 0; x < w; x++) {
					int i = x + iy;
					if(scanner(x, y, pixels[i]) == cmp) return cmp;
				}
			return !cmp;
		}

		public bool Scan(Func<int, int, T, bool> scanner, IntRect region, bool cmp) {
			var x0 = Mathf.Max(0, region.xMinAbs); var
			y0 = Mathf.Max(0, region.yMinAbs);
			var x1 = Mathf.Min(w, region.xMaxAbs); var
			y1 = Mathf.Min(h, region.yMaxAbs);
			for(int iy = y0; iy < y1; iy++) {
				int iiy = iy * w;
				for(int x = x0; x < x1; x++) {
					int i = x + iiy;
					if(scanner(x, iy, pixels[i]) == cmp) return cmp;
				}
			}
			return !cmp;
		}

		//-----------------------------------------------------------
		// Perimeter Scan

		public void ScanPerimeter(Action<T> scanner) {
			// Top edge
			int x, y;
			// Visits the whole top and bottom rows, then the side columns without their end rows,
			// so on a grid of at least 2 by 2 each corner is visited once. When h is 1, top and
			// bottom are the same row and it is passed twice; likewise, when w is 1, the single
			// column's interior is passed twice.
			for(y = 0, x = 0; x < w; x++) scanner(pixels[x + y * w]);
			// Bottom edge
			for(y = h - 1, x = 0; x < w; x++) scanner(pixels[x + y * w]);
			x = 0;
			// Left edge
			for(y = 1; y < h - 1; y++) scanner(pixels[x + y * w]);
			x = w - 1;
			// Right edge
			for(y = 1; y < h - 1; y++) scanner(pixels[x + y * w]);
		}

		public void ScanPerimeter(Action<int, int, T> scanner) {
			// Top edge
			int x, y;
			for(y = 0, x = 0; x < w; x++) scanner(x, y, pixels[x + y * w]);
			// Bottom edge
			for(y = h - 1, x = 0; x < w; x++) scanner(x, y, pixels[x + y * w]);
			x = 0;
			// Left edge
			for(y = 1; y < h - 1; y++) scanner(x, y, pixels[x + y * w]);
			x = w - 1;
			// Right edge
			for(y = 1; y < h - 1; y++) scanner(x, y, pixels[x + y * w]);
		}

		public void ScanPerimeter(Action<int, int, T> scanner, IntRect region) {
			// Same edge order as above, but on the region clamped to the grid, with its max edges
			// exclusive.
			int x0 = Mathf.Max(0, region.xMinAbs);
			int y0 = Mathf.Max(0, region.yMinAbs);
			int x1 = Mathf.Min(w, region.xMaxAbs);
			int y1 = Mathf.Min(h, region.yMaxAbs);

			// Top edge
			int x, y;
			for(y = y0, x = x0; x < x1; x++) scanner(x, y, pixels[x + y * w]);
			// Bottom edge
			for(y = y1 - 1, x = x0; x < x1; x++) scanner(x, y, pixels[x + y * w]);
			x = x0;
			// Left edge
			for(y = y0 + 1; y < y1 - 1; y++) scanner(x, y, pixels[x + y * w]);
			x = x1 - 1;
			// Right edge
			for(y = y0 + 1; y < y1 - 1; y++) scanner(x, y, pixels[x + y * w]);
		}

		public bool ScanPerimeter(Func<T, bool> scanner, bool cmp) {
			// Top edge
			int x, y;
			// Stops at the first perimeter pixel whose result equals cmp, following the same edge
			// order as the void form.
			for(y = 0, x = 0; x < w; x++) if(scanner(pixels[x + y * w]) == cmp) return cmp;
			// Bottom edge
			for(y = h - 1, x = 0; x < w; x++) if(scanner(pixels[x + y * w]) == cmp) return cmp;
			x = 0;
			// Left edge
			for(y = 1; y < h - 1; y++) if(scanner(pixels[x + y * w]) == cmp) return cmp;
			x = w - 1;
			// Right edge
			for(y = 1; y < h - 1; y++) if(scanner(pixels[x + y * w]) == cmp) return cmp;
			return !cmp;
		}

		public bool ScanPerimeter(Func<int, int, T, bool> scanner, bool cmp) {
			// Top edge
			int x, y;
			for(y = 0, x = 0; x < w; x++) if(scanner(x, y, pixels[x + y * w]) == cmp) return cmp;
			// Bottom edge
			for(y = h - 1, x = 0; x < w; x++) if(scanner(x, y, pixels[x + y * w]) == cmp) return cmp;
			x = 0;
			// Left edge
			for(y = 1; y < h - 1; y++) if(scanner(x, y, pixels[x + y * w]) == cmp) return cmp;
			x = w - 1;
			// Right edge
			for(y = 1; y < h - 1; y++) if(scanner(x, y, pixels[x + y * w]) == cmp) return cmp;
			return !cmp;
		}

		public bool ScanPerimeter(Func<int, int, T, bool> scanner, IntRect region, bool cmp) {
			int x0 = Mathf.Max(0, region.xMinAbs);
			int y0 = Mathf.Max(0, region.yMinAbs);
			int x1 = Mathf.Min(w, region.xMaxAbs);
			int y1 = Mathf.Min(h, region.yMaxAbs);

			// Top edge
			int x, y;
			for(y = y0, x = x0; x < x1; x++) if(scanner(x, y, pixels[x + y * w]) == cmp) return cmp;
			// Bottom edge
			for(y = y1 - 1, x = x0; x < x1; x++) if(scanner(x, y, pixels[x + y * w]) == cmp) return cmp;
			x = x0;
			// Left edge
			for(y = y0 + 1; y < y1 - 1; y++) if(scanner(x, y, pixels[x + y * w]) == cmp) return cmp;
			x = x1 - 1;
			// Right edge
			for(y = y0 + 1; y < y1 - 1; y++) if(scanner(x, y, pixels[x + y * w]) == cmp) return cmp;
			return !cmp;
		}

		//===============================================================
		// Resizing

		public bool _AspectSizeSame(ref int w_new, ref int h_new, bool keep_aspect = false) {
			// The min of the two ratios fits the current aspect inside the requested box. For
			// example, 200x100 asked for 50x50 gives scale 0.25 and so 50x25. The adjusted size
			// goes back through the ref parameters, and true means no resize is needed.
			if(keep_aspect) {
				float scale = Mathf.Min(((float)w_new / w), ((float)h_new / h));
				w_new = (int)(w * scale);
				h_new = (int)(h * scale);
			}
			return (w_new == w & h_new == h);
		}

		// Make a copy from nearest neighbor sampling
		public Pixmap<T> Resized(int w_new, int h_new, bool keep_aspect = false) {
			// Equal sizes still return a fresh copy, so the result never shares this map's array.
			if(_AspectSizeSame(ref w_new, ref h_new, keep_aspect)) return Copy();

			var p = new Pixmap<T>(w_new, h_new);
			var pp = p.pixels;
			for(int y = 0; y < h_new; y++) {
				int iy = y * w_new;
				// Nearest neighbour by integer division: with h = 4 and h_new = 2, output row 1
				// samples source row 1 * 4 / 2 = 2. Columns follow the same rule.
				int oy = (y * h / h_new) * w;
				for(int x = 0; x < w_new; x++) {
					int i = x + iy;
					int _x = x * w / w_new + oy;
					pp[i] = pixels[_x];
				}
			}

			return p;
		}

		// Resize this data
		public void Resize(int w_new, int h_new, bool keep_aspect = false) {
			if(_AspectSizeSame(ref w_new, ref h_new, keep_aspect)) return;
			// The size was already adjusted for aspect above, so keep_aspect is not passed again,
			// which would scale it a second time.
			var p = Resized(w_new, h_new);

			this.pixels = p.pixels;
			this.w = p.w;
			this.h = p.h;
		}

		//-----------------------------------------------------------
		// Resampling

		// Resample a new image
		public Pixmap<T> Resampled(Accumulator<T> accumulator, int w_new, int h_new, bool keep_aspect = false) {
			if(_AspectSizeSame(ref w_new, ref h_new, keep_aspect)) return Copy();

			// Fills MagicKernel's shared static tables for this size pair, and the loops below
			// read them. So no other CalcKernels call may run between this one and the end of the
			// loops.
			MagicKernel.CalcKernels(this.w, this.h, w_new, h_new);


			var p = new Pixmap<T>(w_new, h_new);

			int i = 0;
			for(int iy = 0; iy < h_new; iy++) {
				// For each output row and column, the kernel entry gives the inclusive source
				// range min..max and, in ki, the start of its weights in wy or wx. Each output
				// pixel is the accumulator's result after adding every source pixel in that box
				// with weight wx * wy.
				var kernel_y = MagicKernel.ky[iy];
				for(int ix = 0; ix < w_new; ix++) {
					var kernel_x = MagicKernel.kx[ix];

					accumulator.Reset();
					int y = kernel_y.min;
					int idy = kernel_y.ki;
					while(y <= kernel_y.max) {
						float wy = MagicKernel.wy[idy];
						int x = kernel_x.min;
						int idx = kernel_x.ki;
						while(x <= kernel_x.max) {
							float wx = MagicKernel.wx[idx];
							accumulator.Add(pixels[x + y * w], wx * wy);
							x++;
							idx++;
						}
						y++;
						idy++;
					}
					p.pixels[i] = accumulator.Get();
					i++;
				}
			}

			return p;
		}

		// Resample this image
		public void Resample(Accumulator<T> accumulator, int w_new, int h_new, bool keep_aspect = false) {
			if(_AspectSizeSame(ref w_new, ref h_new, keep_aspect)) return;
			// Already adjusted for aspect above, so keep_aspect is left at its default here.
			var p = Resampled(accumulator, w_new, h_new);

			this.pixels = p.pixels;
			this.w = p.w;
			this.h = p.h;
		}

		//===============================================================
		// Partical copy pixels to partical image
		//**** Do NOT support pixel wise format conversion, use Paint if needed ****

		// Blit another pixmap
		// Skip a length must same as source->destination pair line length
		public void Blit(Pixmap<T> pixmap, int x, int y) {
			// Clips the source rectangle against this map and copies one row slice per Array.Copy.
			// For example, a 4x4 source at (-1, 2) into 5x5 gives xmin 0, ymin 2, xmax 3, ymax 5,
			// sx 1, sy 0. That copies 3 elements per row for source rows 0 to 2 (i1 = 1, 5, 9),
			// stopping at i1m = 13.
			int w0 = pixmap.w;
			int h0 = pixmap.h;

			int xmin = Mathf.Max(x, 0);
			int ymin = Mathf.Max(y, 0);
			int xmax = Mathf.Min(x + w0, this.w);
			int ymax = Mathf.Min(y + h0, this.h);

			int sx = xmin - x;
			int sy = ymin - y;
			int neo = sy + (ymax - ymin);

			int i1 = sx + sy * w0;
			int i2 = xmin + ymin * this.w;

			int w1 = (xmax - xmin);
			int i1m = sx + neo * w0;

			// If the clipped width is zero or less, nothing is copied. If no rows overlap, neo is
			// at most sy, so i1 already reaches i1m.
			while(w1 > 0 && i1 < i1m) {
				Array.Copy(pixmap.pixels, i1, this.pixels, i2, w1);
				i1 += w0;
				i2 += this.w;
			}
		}

		//===============================================================
		// Specified Pixel-pair copy
		// Support operations

		public void Blend<T2>(Pixmap<T2> dst, int ofsX, int ofsY, Func<T, T2, T2> operation, uint[] skipmap = null) {
			// The lambda captures dst's current array, so it writes where dst pointed when Blend
			// was called.
			T2[] dst_pixels = dst.pixels;
			Paint(dst, ofsX, ofsY,
				(j, i) => dst_pixels[i] = operation(pixels[j], dst_pixels[i]),
				skipmap
			);
		}

		//-----------------------------------------------------------
		// Raw Implementation

		// Paint from Pixel to Pixel
		// operation called with index of this, then dst
		public void Paint<T2>(Pixmap<T2> dst, int ofsX, int ofsY, Action<int, int> operation, uint[] skipmap = null) {
			// Clips this map, placed at (ofsX, ofsY), against dst, then calls operation with the
			// source index and then the destination index. For example, with ofsX = 2, destination
			// column 3 pairs with source column 1.
			int w2 = dst.w;
			int h2 = dst.h;

			int xmin = Mathf.Max(0, ofsX);
			int ymin = Mathf.Max(0, ofsY);
			int xmax = Mathf.Min(w2, ofsX + w);
			int ymax = Mathf.Min(h2, ofsY + h);

			if(skipmap == null) { // No skipping (don't care dst overwriting)
				for(int y = ymin; y < ymax; y++) {
					int iy2 = y * w2;
					int iy = (y - ofsY) * w - ofsX;
					for(int x = xmin; x < xmax; x++) {
						operation(x + iy, x + iy2);
					}
				}
			} else
			// SKIP ENCODED
			// [Count]: skip length
			// [b16.Prefix]: y increment limit
			// [Magic: 0x0000FFFF]: go next line
			// [Magic: 0xFFFF0000]: terminal. Exit immediately
			{
				// The skipmap is read at the source index, so it must be at least this map's count
				// long. Zero paints the pixel, and only 0xFFFFFFFF ends the whole paint. Any other
				// value is split into signed 16-bit advances, low half for x and high half for y:
				// 0x00010003 moves x by 3 and y by 1.
				for(int y = ymin; y < ymax; y++) {
					int iy2 = y * w2;
					int iy = (y - ofsY) * w - ofsX;
					int x = xmin;
					while(x < xmax) {
						int skip_i = x + iy;
						uint skip = skipmap[skip_i];

						if(skip == 0) { // No skip
							operation(skip_i, x + iy2);
							x++;
						} else
						if(skip == uint.MaxValue) { // Terminate
							return;
						} else {  // Skip by count
							int adv_x = (short)(skip & 0x0000FFFF);
							int adv_y = (short)(skip >> 16);
							x += adv_x;
							if(adv_y != 0) { // Increment wall
								// A row jump recomputes both row offsets; jumping to or past ymax
								// ends the paint.
								y += adv_y;
								if(y >= ymax) return;
								iy2 = y * w2;
								iy = (y - ofsY) * w - ofsX;
							}
							// The continue re-tests x against xmax and so leaves the row; the loop
							// after it pulls a negative advance back up to xmin.
							if(x >= xmax) continue;
							while(x < xmin) x++;
						}
					}
				}
			}
		}


		//===============================================================
		// Utilities

		// Extract rectangle from pixmap
		public Pixmap<T> Extract(int dr) { return Extract(new IntRect(-dr, -dr, w + dr + dr, h + dr + dr)); }
		/// <summary>
		/// Grows every side by dr: dr = 2 on a 4x3 map extracts an 8x7 rect starting at (-2, -2). A
		/// negative value shrinks the result instead.
		/// </summary>
		public Pixmap<T> Extract(int dr, T background) { return Extract(new IntRect(-dr, -dr, w + dr + dr, h + dr + dr), background); }
		public Pixmap<T> Extract(int dx, int dy) { return Extract(new IntRect(-dx, -dy, w + dx + dx, h + dy + dy)); }
		public Pixmap<T> Extract(int dx, int dy, T background) { return Extract(new IntRect(-dx, -dy, w + dx + dx, h + dy + dy), background); }
		public Pixmap<T> Extract(int dx0, int dy0, int dx1, int dy1) { return Extract(new IntRect(-dx0, -dy0, w + dx0 + dx1, h + dy0 + dy1)); }
		public Pixmap<T> Extract(int dx0, int dy0, int dx1, int dy1, T background) { return Extract(new IntRect(-dx0, -dy0, w + dx0 + dx1, h + dy0 + dy1), background); }

		public Pixmap<T> Extract(IntRect rect) {
			// Blitting at the rect's negated corner puts the rect origin at (0, 0). Cells outside
			// this map keep default(T) here, or the background value in the overload below.
			var p = new Pixmap<T>(rect.wAbs, rect.hAbs);
			p.Blit(this, -rect.xMinAbs, -rect.yMinAbs);
			return p;
		}

		public Pixmap<T> Extract(IntRect rect, T background) {
			var p = new Pixmap<T>(rect.wAbs, rect.hAbs, background);
			p.Blit(this, -rect.xMinAbs, -rect.yMinAbs);
			return p;
		}

		public IntRect CropRect(Predicate<T> predicate) {
			// The rect starts empty at (w, h)..(0, 0), so the first match sets all four edges.
			IntRect rect = new IntRect() { xMin = w, yMin = h };
			// Scan top border
			for(int y = 0; y < h; y++) {
				int iy = y * w;
				for(int x = 0; x < w; x++) {
					// The first row containing a match sets the top edge, and Encapsulate grows
					// the rect to include the hit.
					if(predicate(pixels[x + iy])) {
						rect.Encapsulate(x, y);
						goto TOP_ESCAPE;
					}
				}
			}
			TOP_ESCAPE:;
			// The bottom scan stops above the known yMax, so rows already covered are not scanned
			// again.
			var yMax = rect.yMax;
			// Scan bottom border
			for(int y = h - 1; y > yMax; y--) {
				int iy = y * w;
				for(int x = w - 1; x >= 0; x--) {
					if(predicate(pixels[x + iy])) {
						rect.Encapsulate(x, y);
						goto BOTTOM_ESCAPE;
					}
				}
			}
			BOTTOM_ESCAPE:;
			int xMin = rect.xMin;
			int yMin = rect.yMin;
			yMax = rect.yMax;
			// Scan left border
			for(int x = 0; x < xMin; x++) {
				for(int y = yMax; y > yMin; y--) {
					if(predicate(pixels[x + y * w])) {
						rect.Encapsulate(x, y);
						goto LEFT_ESCAPE;
					}
				}
			}
			LEFT_ESCAPE:;
			int xMax = rect.xMax;
			yMin = rect.yMin;
			yMax = rect.yMax;
			// Scan right border
			for(int x = w - 1; x > xMax; x--) {
				for(int y = yMin; y <= yMax; y++) {
					if(predicate(pixels[x + y * w])) {
						rect.Encapsulate(x, y);
						goto RIGHT_ESCAPE;
					}
				}
			}
			RIGHT_ESCAPE:;
			// The max edges found are inclusive pixel positions, so they are raised by one to make
			// them exclusive, as Extract expects.
			rect.xMax++;
			rect.yMax++;

			return rect;
		}

		public Pixmap<T> Crop(Predicate<T> predicate) {
			var crop_rect = CropRect(predicate);
			return Extract(crop_rect);
		}

		//-----------------------------------------------------------
		// Distance Transform & Signed distance trasform

		// Make distance field from predicate
		public Pixmap<Vector2i> DistanceField(Predicate<T> predicate) {
			// Builds an empty map of this size and has its DistanceTransform read this map through
			// the predicate.
			var p = new Pixmap<Vector2i>(w, h);
			p.DistanceTransform(this, predicate);
			return p;
		}

		// Make distance field from value conversion
		// noentry_value must be maximum value
		public Pixmap<int> DistanceField(Func<T, int> conversion) {
			var p = new Pixmap<int>(w, h);
			p.DistanceTransform(this, conversion);
			return p;
		}

		// Make distance field from value conversion
		// noentry value must be Mathf.Infinity
		public Pixmap<float> DistanceField(Func<T, float> conversion) {
			var p = new Pixmap<float>(w, h);
			p.DistanceTransform(this, conversion);
			return p;
		}

		// Make signed distance field
		public Pixmap<float> SignedDistanceField(Predicate<T> predicate, float scale = 1, float quality = 1) {
			// w1 and h1 are the size of the output, while w2 and h2 are the working size, never
			// smaller than this map. For example, 100x50 with scale 0.5 and quality 4 gives w1 =
			// 50, h1 = 25, w2 = 200 and h2 = 100.
			int w1 = Mathf.RoundToInt(this.w * scale);
			int h1 = Mathf.RoundToInt(this.h * scale);

			int w2 = Mathf.Max(Mathf.RoundToInt(w1 * quality), this.w);
			int h2 = Mathf.Max(Mathf.RoundToInt(h1 * quality), this.h);

			// The ratio of source to working size, averaged over both axes: 0.5 in the example
			// above, so working-pixel distances come out in source-pixel units.
			float norm = (this.w / (float)w2 + this.h / (float)h2) * 0.5f;

			// When no upscale is needed, the fields are built straight from this map without a
			// copy.
			var p = w2 == this.w && h2 == this.h ? this : this.Resampled(Accumulator<T>.Create(), w2, h2);
			// The two fields use opposite markings: matches are 0 in df_pos and non-matches are 0
			// in df_neg.
			var df_pos = p.DistanceField(pixel => predicate(pixel) ? 0 : -1);
			var df_neg = p.DistanceField(pixel => predicate(pixel) ? -1 : 0);

			var sdf = new Pixmap<float>(w2, h2);
			sdf.Fill(i => {
				// Takes the square root of each field value, reduces the inner distance by one
				// with a floor of zero, and scales the difference by norm.
				float dp = Mathf.Sqrt(df_pos.pixels[i]);
				float dn = Mathf.Max(Mathf.Sqrt(df_neg.pixels[i]) - 1, 0);
				return (dp - dn) * norm;
			});

			// Only scales down to the requested size when the working size differs from it.
			if(!(w1 == w2 & h1 == h2)) sdf.Resample(Accumulator<float>.Create(), w1, h1);

			return sdf;
		}

		//-----------------------------------------------------------
		// Binary image thinning

		// Skelton (modified ZhangSuen thinning)
		public Pixmap<byte> Skeleton(Predicate<T> predicate, bool trim = true, int max_iterations = -1) {
			// result and mask hold 0 or 1 per pixel. index lists the foreground pixel positions
			// and shrinks as pixels turn 0, so later passes skip the background.
			var result = new Pixmap<byte>(w, h);
			var mask = new Pixmap<byte>(w, h);
			var index = new int[w * h];

			int index_length = 0;
			for(int i = 0, c = count; i < c; i++) {
				byte entry = (byte)(predicate(pixels[i]) ? 1 : 0);
				result.pixels[i] = entry;
				mask.pixels[i] = entry;
				if(entry != 0) index[index_length++] = i;
			}

			// A negative limit means passes repeat until one removes nothing.
			if(max_iterations < 0) max_iterations = int.MaxValue;
			bool instep = false;
			bool loop = true;
			int iteration;
			// Each pass reads neighbours from result, which is frozen at the end of the previous
			// pass, writes its decisions into mask, then copies mask back. instep alternates the
			// two sub-conditions between passes.
			for(iteration = 0; loop & iteration < max_iterations; iteration++) {
				loop = false;
				// Walks the list backwards, so removing entry t by shifting the tail left only
				// moves entries that were already visited.
				for(int t = index_length - 1; t >= 0; t--) {
					int i = index[t];
					int x = i % w;
					int y = (i - x) / w;

					byte p0 = result[x, y];

					// Drop if 0, continue otherwise
					if(p0 == 0) {
						mask[x, y] = p0;
						if(index_length > 0) {
							Array.Copy(index, t + 1, index, t, index_length - t - 1);
							index_length--;
						}
						continue;
					}

					// Neighbours run around the pixel starting from x - 1 on the same row, through
					// y + 1, x + 1 and y - 1, and back. Off-grid neighbours read as 0.
					byte p1 = result.Get(x - 1, y, default);
					byte p2 = result.Get(x - 1, y + 1, default);
					byte p3 = result.Get(x, y + 1, default);
					byte p4 = result.Get(x + 1, y + 1, default);
					byte p5 = result.Get(x + 1, y, default);
					byte p6 = result.Get(x + 1, y - 1, default);
					byte p7 = result.Get(x, y - 1, default);
					byte p8 = result.Get(x - 1, y - 1, default);

					// The pixel is a candidate only with 2 to 6 set neighbours, which spares
					// endpoints and interior pixels.
					int n01 = p1 + p2 + p3 + p4 + p5 + p6 + p7 + p8;
					bool s01 = n01 > 1 && n01 < 7; // MOC

					// Counts 0-to-1 steps around the ring, including the wrap from p8 back to p1;
					// exactly one step means removal cannot split the shape locally.
					n01 = 0;
					if(p2 - p1 == 1) n01++;
					if(p3 - p2 == 1) n01++;
					if(p4 - p3 == 1) n01++;
					if(p5 - p4 == 1) n01++;
					if(p6 - p5 == 1) n01++;
					if(p7 - p6 == 1) n01++;
					if(p8 - p7 == 1) n01++;
					if(p1 - p8 == 1) n01++;
					bool s02 = n01 == 1; // Connection Number

					bool s03, s04;
					if(instep) {
						// Odd and even passes test different neighbour triples, so each pass
						// erodes a different pair of sides.
						s03 = (p1 & p3 & p7) == 0;
						s04 = (p1 & p5 & p7) == 0;
					} else {
						s03 = (p1 & p3 & p5) == 0;
						s04 = (p3 & p5 & p7) == 0;
					}

					bool s06 = s01 & s02 & s03 & s04;

					if(s06) {
						// mask already holds this pass's removals. If all eight mask neighbours
						// are already 0, the pixel is kept so it does not vanish along with them.
						byte m0 = mask.Get(x - 1, y, default);
						byte m1 = mask.Get(x - 1, y + 1, default);
						byte m2 = mask.Get(x, y + 1, default);
						byte m3 = mask.Get(x + 1, y + 1, default);
						byte m4 = mask.Get(x + 1, y, default);
						byte m5 = mask.Get(x + 1, y - 1, default);
						byte m6 = mask.Get(x, y - 1, default);
						byte m7 = mask.Get(x - 1, y - 1, default);
						if((m0 | m1 | m2 | m3 | m4 | m5 | m6 | m7) == 0) s06 = false;
					}

					if(s06) {
						// p0 is nonzero at this point, because zero pixels continued above, so any
						// removal asks for another pass.
						if(p0 != 0) loop = true;
						mask[x, y] = 0;
					} else
						mask[x, y] = p0;

				}
				Array.Copy(mask.pixels, result.pixels, result.count);
				instep = !instep;
			}

			// Trim isolated spur pixel
			if(trim) {
				// Clears pixels whose 8 neighbours match one of the listed bit patterns, with a0
				// as bit 7 down to a7 as bit 0. For example, 0b10000010 means only the x - 1 and y
				// - 1 neighbours are set. Pixels are cleared in place, so later tests in the same
				// scan already see earlier clears.
				for(int y = 0; y < h; y++) {
					for(int x = 0; x < w; x++) {
						if(result[x, y] != 0) {
							byte a0 = result.Get(x - 1, y, 0);
							byte a1 = result.Get(x - 1, y + 1, 0);
							byte a2 = result.Get(x, y + 1, 0);
							byte a3 = result.Get(x + 1, y + 1, 0);
							byte a4 = result.Get(x + 1, y, 0);
							byte a5 = result.Get(x + 1, y - 1, 0);
							byte a6 = result.Get(x, y - 1, 0);
							byte a7 = result.Get(x - 1, y - 1, 0);
							int v = (a0 << 7 | a1 << 6 | a2 << 5 | a3 << 4 | a4 << 3 | a5 << 2 | a6 << 1 | a7);
							if(
								v == 0b10000010
								| v == 0b10100000
								| v == 0b00101000
								| v == 0b00001010
								| v == 0b10000110
								| v == 0b10110000
								| v == 0b00001011
								| v == 0b01101000
								| v == 0b10100001
								| v == 0b00101100
								| v == 0b11000010
								| v == 0b00011010
							) {
								result[x, y] = 0;
							}
						}
					}
				}
			}

			return result;
		}

		//===============================================================
		// Effect filters

		public void ApplyCircle(float CenterX, float CenterY, float Radius, float Feather, Func<int, int, T, float, T> filter) {
			// Both radii are stored squared so they compare against squared distances without a
			// square root per pixel.
			float oRadius = Radius + (Feather / 2);
			oRadius *= oRadius;
			float iRadius = Radius - (Feather / 2);
			iRadius *= iRadius;

			int Left = Mathf.Max(Mathf.FloorToInt(CenterX - oRadius), 0);
			int Right = Mathf.Min(Mathf.CeilToInt(CenterX + oRadius), w - 1);
			int Top = Mathf.Max(Mathf.FloorToInt(CenterY - oRadius), 0);
			int Bottom = Mathf.Min(Mathf.CeilToInt(CenterY + oRadius), h - 1);

			// Squared x offsets are computed once per column and reused for every row.
			var tx = new float[Right - Left + 1];
			for(int x = Left; x <= Right; x++) {
				var dx = x - CenterX;
				dx *= dx;
				tx[x - Left] = dx;
			}

			for(int y = Top; y <= Bottom; y++) {
				int iy = y * w;
				var ty = y - CenterY;
				ty *= ty;

				for(int x = Left; x <= Right; x++) {
					int i = x + iy;
					var tt = ty + tx[x - Left];

					float Strength = 1;

					// Strength is 1 inside the inner radius, 0 beyond the outer one, and falls off
					// linearly in the band between. With Radius 10 and Feather 4, distance 10
					// gives 0.5 and distance 11 gives 0.25. With Feather 0 the band is empty, so
					// the division is never reached.
					if(tt >= iRadius) {
						if(tt < oRadius) {
							Strength = 0.5f + ((Radius - Mathf.Sqrt(tt)) / Feather);
						} else {
							Strength = 0;
						}
					}

					// The filter runs for every pixel in the scanned box, including those with
					// strength 0.
					pixels[i] = filter(x, y, pixels[i], Strength);
				}
			}
		}

		//-----------------------------------------------------------
		// Gaussian filter

		public Pixmap<T> Blurred(float r) { return Blurred(r, r); }
		public Pixmap<T> Blurred(float rx, float ry, int n = 3) {
			// Blurs a copy, so this map is untouched.
			var sq = Copy();
			sq.Blur(rx, ry, n);
			return sq;
		}
		public void Blur(float r) { Blur(r, r); }
		public void Blur(float rx, float ry, int n = 3) {
			// The blur overwrites both arrays it is given, and pixels is replaced by whichever of
			// them holds the final pass.
			this.pixels = BoxGaussBlur(pixels, new T[w * h], w, h, rx, ry, n);
		}

		// Implementation
		private static T[] BoxGaussBlur(T[] source, T[] dest, int w, int h, float rx, float ry, int n = 3) {
			// Approximates a Gaussian with n successive box blurs per axis, with box widths chosen
			// by BoxGaussSizes.
			Pixmap<T>.BoxGaussSizes(rx, n, out int wl_h, out int wu_h, out int m_h);
			Pixmap<T>.BoxGaussSizes(ry, n, out int wl_v, out int wu_v, out int m_v);

			var acc = Accumulator<T>.Create();

			for(int i = 0; i < n; i++) {
				// The first m passes use the narrower width wl and the rest use wu; the width is
				// turned into a radius, (width - 1) / 2.
				var r_h = ((i < m_h ? wl_h : wu_h) - 1) / 2;
				var r_v = ((i < m_v ? wl_v : wu_v) - 1) / 2;
				// The horizontal pass reads dest and writes source, and the vertical pass writes
				// back into dest. After the swap, source holds this pass's result and is the input
				// to the next one.
				Array.Copy(source, dest, source.Length);

				BoxGaussH(dest, source, w, h, r_h, acc);
				BoxGaussV(source, dest, w, h, r_v, acc);

				var tmp = dest;
				dest = source;
				source = tmp;
			}

			// After the last swap, source holds the finished pass.
			return source;
		}

		private static void BoxGaussSizes(float sigma, int n, out int wl, out int wu, out int m) {
			// Picks odd box widths whose combined variance is close to sigma. For sigma 2 and n 3:
			// sqrt(17) is about 4.12, floored to 4 and made odd as 3, so wu is 5. mIdeal is -24 /
			// -16 = 1.5, which RoundToInt turns into 2, giving radii 1, 1 and 2.
			float wIdeal = Mathf.Sqrt((12 * sigma * sigma / n) + 1);
			wl = Mathf.FloorToInt(wIdeal);
			if(wl % 2 == 0) wl--;
			wu = wl + 2;

			float mIdeal = (12 * sigma * sigma - n * wl * wl - 4 * n * wl - 3 * n) / (-4 * wl - 4);
			m = Mathf.RoundToInt(mIdeal);
		}

		private static void BoxGaussH(T[] source, T[] dest, int w, int h, int r, Accumulator<T> acc) {
			// Uses a running sum over a window of 2r + 1, with pixels past either row end taken as
			// the row's first or last value. ri starts r pixels in, so a window of 2r + 1 must fit
			// in the row.
			var iarr = 1 / (r + r + 1f);
			for(int y = 0; y < h; y++) {
				int i0 = y * w;
				int ti = i0;
				int li = i0;
				int ri = i0 + r;
				var fv = source[i0];
				var lv = source[i0 + w - 1];

				acc.Reset();
				// Starts from r + 1 copies of the first value plus the first r pixels. The first
				// step then adds source[r] and removes one copy of the first value, giving the
				// clamped window for x = 0.
				acc.Add(fv, r + 1);
				int x;
				for(x = 0; x < r; x++) acc.Add(source[i0 + x]);

				x = 0;
				// Left edge: the value leaving the window is the clamped first pixel.
				while(x <= r) {
					acc.Add(source[ri]);
					acc.Sub(fv);
					dest[ti] = acc.Get(iarr);
					x++; ri++; ti++;
				}

				x = r + 1;
				while(x < w - r) {
					acc.Add(source[ri]);
					acc.Sub(source[li]);
					dest[ti] = acc.Get(iarr);
					x++; li++; ri++; ti++;
				}

				x = w - r;
				// Right edge: the value entering the window is the clamped last pixel.
				while(x < w) {
					acc.Add(lv);
					acc.Sub(source[li]);
					dest[ti] = acc.Get(iarr);
					x++; li++; ti++;
				}
			}
		}

		private static void BoxGaussV(T[] source, T[] dest, int w, int h, int r, Accumulator<T> acc) {
			// Same running-sum scheme as the horizontal pass, but down each column with a stride
			// of w, so a window of 2r + 1 must fit in the height.
			var iarr = 1 / (r + r + 1f);

			for(int x = 0; x < w; x++) {
				int i0 = x;
				int ti = i0;
				int li = i0;
				int ri = i0 + r * w;
				var fv = source[i0];
				var lv = source[i0 + w * (h - 1)];
				acc.Reset();
				acc.Add(fv, r + 1);
				int y;
				for(y = 0; y < r; y++) acc.Add(source[i0 + y * w]);

				y = 0;
				while(y <= r) {
					acc.Add(source[ri]);
					acc.Sub(fv);
					dest[ti] = acc.Get(iarr);
					y++; ri += w; ti += w;
				}

				y = r + 1;
				while(y < h - r) {
					acc.Add(source[ri]);
					acc.Sub(source[li]);
					dest[ti] = acc.Get(iarr);
					y++; li += w; ri += w; ti += w;
				}

				y = h - r;
				while(y < h) {
					acc.Add(lv);
					acc.Sub(source[li]);
					dest[ti] = acc.Get(iarr);
					y++; li += w; ti += w;
				}
			}
		}

		//-----------------------------------------------------------
		// Flood fills

		public void FloodFill(int sx, int sy, T replacement, Func<T, T, bool> equal) {
			if(sx < 0 | sx >= w | sy < 0 | sy >= h) return;

			var fc = pixels[sx + sy * w];
			// If the start value already counts as equal to the replacement, filled pixels would
			// still match and the fill would never end, so it returns first.
			if(equal(fc, replacement)) return;

			var stack = new Stack<Vector2i>();
			stack.Push(new Vector2i(sx, sy));
			while(stack.Count != 0) {
				var current = stack.Pop();

				int x = current.x;
				int y = current.y * w;

				while(x >= 0 && equal(pixels[x + y], fc)) x--;
				x++;

				bool spanAbove = current.y > 0;
				bool spanBelow = current.y < h - 1;
				bool abovePixel = false;
				bool belowPixel = false;

				while(x < w && equal(pixels[x + y], fc)) {
					pixels[x + y] = replacement;

					// abovePixel and belowPixel track whether the neighbouring row is inside a
					// matching run. That way only one seed is pushed per run, where the run
					// begins.
					if(spanAbove) {
						var up = equal(pixels[x + y - w], fc);
						if(!abovePixel && up) stack.Push(new Vector2i(x, current.y - 1));
						abovePixel = up;
					}

					if(spanBelow) {
						var down = equal(pixels[x + y + w], fc);
						if(!belowPixel && down) stack.Push(new Vector2i(x, current.y + 1));
						belowPixel = down;
					}

					x++;
				}
			}
		}

		public void FloodScan(int sx, int sy, Func<int, int, bool> evaluate) {
			// The bounds passed are inclusive, ending at w - 1 and h - 1.
			FloodScanner.FloodScan(sx, sy, 0, 0, w - 1, h - 1, evaluate);
		}

		public void FloodScan(int sx, int sy, Predicate<T> predicate) {
			// The scanner revisits rows it has scanned and relies on its test to mark what it took,
			// so each pixel is tested once and rejected on any later visit.
			var scanned = new bool[w * h];
			// Marking before testing means a pixel the predicate rejects is also refused on later
			// visits.
			FloodScanner.FloodScan(sx, sy, 0, 0, w - 1, h - 1, (x, y) => {
				int i = x + y * w;
				if(scanned[i]) return false;
				scanned[i] = true;
				return predicate(pixels[i]);
			});
		}

		//-----------------------------------------------------------
		// Triangle rasteriation

		public void TriScan(Vector2 v0, Vector2 v1, Vector2 v2, Action<int, int, Vector3> callback, int cull = 0, int sub_bits = 4) {
			// The bounds run from (0, 0) to the grid size, and cull and sub_bits are passed
			// through unchanged.
			IntRect bounds = new IntRect() { xMax = this.w, yMax = this.h };
			TriRasterizer.Rasterize(v0, v1, v2, bounds, callback, cull, sub_bits);
		}

		public void TriDraw(Vector2 v0, Vector2 v1, Vector2 v2, Func<int, int, Vector3, T> callback, int cull = 0, int sub_bits = 4) {
			IntRect bounds = new IntRect() { xMax = w, yMax = h };
			TriRasterizer.Rasterize(v0, v1, v2, bounds, (x, y, bw) => { pixels[x + y * w] = callback.Invoke(x, y, bw); }, cull, sub_bits);
		}

		public void TriDraw(Vector2 v0, Vector2 v1, Vector2 v2, Func<T, Vector3, T> callback, int cull = 0, int sub_bits = 4) {
			IntRect bounds = new IntRect() { xMax = w, yMax = h };
			// This callback receives the current pixel value, so it can blend into what is already
			// drawn.
			TriRasterizer.Rasterize(v0, v1, v2, bounds, (x, y, bw) => { var i = x + y * w; pixels[i] = callback.Invoke(pixels[i], bw); }, cull, sub_bits);
		}

		public void TriDraw(Vector2 v0, Vector2 v1, Vector2 v2, Func<Vector3, T> callback, int cull = 0, int sub_bits = 4) {
			IntRect bounds = new IntRect() { xMax = w, yMax = h };
			TriRasterizer.Rasterize(v0, v1, v2, bounds, (x, y, bw) => { pixels[x + y * w] = callback.Invoke(bw); }, cull, sub_bits);
		}

		//===============================================================
		// CAST operator

		public static explicit operator Pixmap<T>(Texture tex) {
			var tex2d = tex as Texture2D;
			var w = tex.width;
			var h = tex.height;
			var type = typeof(T);
			// Only Color and Color32 element types are converted, and both wrap the array the
			// texture call returns. Any other T throws ArgumentException.
			if(type == typeof(Color)) return new Pixmap<Color>(tex2d.GetPixels(), w, h) as Pixmap<T>;
			if(type == typeof(Color32)) return new Pixmap<Color32>(tex2d.GetPixels32(), w, h) as Pixmap<T>;
			throw new ArgumentException("Texture->" + type.Name + " conversion was not defined");
		}
	}
}
