using System;
using System.Collections.Generic;
using Vector2 = UnityEngine.Vector2;
using Vector3 = UnityEngine.Vector3;
using Vector4 = UnityEngine.Vector4;
using Color = UnityEngine.Color;
using Random = UnityEngine.Random;
using Rect = UnityEngine.Rect;
using Mathf = UnityEngine.Mathf;
using Sprite = UnityEngine.Sprite;
using Texture2D = UnityEngine.Texture2D;

namespace Beldero.Utils
{
	public static class TreeBinPacker
	{
		public class PackerException : Exception
		{

			public PackerException(string message) : base("Rectangle packer: " + message) { }
		}

		public enum GrowMode { Side, Area };
		/// <summary>
		/// Global setting read by should_grow_vertically. It differs from the bool grow_mode
		/// parameter of Pack.
		/// </summary>
		public static GrowMode grow_mode = GrowMode.Side;

		// Pack a list of sizes into a sprite sheet
		public static Rect[] Pack(IEnumerable<Vector2> sizes, out int w, out int h)
		{
			w = 0;
			h = 0;
			return Pack(sizes, ref w, ref h, true);
		}

		public static Rect[] Pack(IEnumerable<Vector2> sizes, int w, int h)
		{
			return Pack(sizes, ref w, ref h, false);
		}

		/// <summary>
		/// Result indices match the input order. When grow_mode is true, w and h are overwritten
		/// with the final sheet size.
		/// </summary>
		public static Rect[] Pack(IEnumerable<Vector2> sizes, ref int w, ref int h, bool grow_mode)
		{

			// Prepare a list with their ids in order
			var size_ids = new List<KeyValuePair<int, Vector2>>();

			foreach (var s in sizes)
			{
				size_ids.Add(new KeyValuePair<int, Vector2>(size_ids.Count, s));
			}

			// Sort by size
			size_ids.Sort(
				(KeyValuePair<int, Vector2> itemA, KeyValuePair<int, Vector2> itemB) =>
				{
					// This area sort only matters as the tie-break for the next sort. List.Sort is
					// not stable, though, so that order is not guaranteed to survive.
					return -SizeAreaCmp(itemA.Value, itemB.Value);
				}
			);

			// Sort by max side length
			size_ids.Sort(
				(KeyValuePair<int, Vector2> itemA, KeyValuePair<int, Vector2> itemB) =>
				{
					return -SizeMaxCmp(itemA.Value, itemB.Value);
				}
			);

			// Prepare the packer tree structure
			rect_node tree = null;

			// Pack each size in the tree
			foreach (var size in size_ids)
			{
				int img_id = size.Key;
				int size_w = Mathf.RoundToInt(size.Value.x);
				int size_h = Mathf.RoundToInt(size.Value.y);

				// The first, largest size seeds the tree. In grow mode the sheet starts exactly
				// that size.
				if (tree == null)
				{
					if (grow_mode)
					{
						// Create the initial node
						tree = new rect_node(-1, new rectangle(0, 0, size_w, size_h));
					}
					else
					{
						// Create the initial node
						tree = new rect_node(-1, new rectangle(0, 0, w, h));
					}

					// Split for the first image
					tree.split_node(size_w, size_h, img_id);
				}
				else
				{
					// Try to find a space
					rect_node location = tree.find_empty_leaf(size_w, size_h);

					// Add it to the node if an empty leaf is found
					if (location != null)
					{

						location.split_node(size_w, size_h, img_id);

					}
					// Otherwise grow the tree to make room
					else
					{

						if (grow_mode)
						{
							// Grow the node if growing is enabled
							tree.grow_node(size_w, size_h, img_id);

						}
						else
						{
							// Fail if growing is not enabled
							throw new PackerException("Images do not fit into a " + w + "x" + h + " rectangle");
						}
					}
				}
			}

			// An empty size list places nothing.
			if (tree == null)
			{
				return new Rect[0];
			}

			// If in grow mode, the tree's size is the total image size
			if (grow_mode)
			{
				w = tree.rect.w;
				h = tree.rect.h;
			}

			// Now that we know where each box goes, produce rects for them
			Rect[] result = new Rect[size_ids.Count];
			// Each placed image is reached once through its leaf.
			tree.walk((int i, rectangle r) =>
			{
				result[i] = new Rect(r.x, r.y, r.w, r.h);
			});

			return result;
		}

		private static int SizeAreaCmp(Vector2 vA, Vector2 vB)
		{
			return (vA.x * vA.y).CompareTo(vB.x * vB.y);
		}
		private static int SizeMaxCmp(Vector2 vA, Vector2 vB)
		{
			return Mathf.Max(vA.x, vA.y).CompareTo(Mathf.Max(vB.x, vB.y));
		}

		private struct rectangle
		{
			public int x, y, w, h;

			public rectangle(int x = 0, int y = 0, int w = 0, int h = 0)
			{
				this.x = x; this.y = y; this.w = w; this.h = h;
			}

			public void split_vert(int y, out rectangle top, out rectangle bottom)
			{
				top = new rectangle(x, this.y, w, y);
				bottom = new rectangle(x, this.y + y, w, this.h - y);
			}

			public void split_horz(int x, out rectangle left, out rectangle right)
			{
				left = new rectangle(this.x, y, x, this.h);
				right = new rectangle(this.x + x, y, this.w - x, this.h);
			}

			public int area()
			{
				return w * h;
			}

			// Maximum of width and height
			public int max_side()
			{
				return Mathf.Max(w, h);
			}

			// Check if rectangle can fit the given image size
			public bool can_contain(int w, int h)
			{
				return this.w >= w && this.h >= h;
			}

			// Check if the size is a perfect fit
			public bool is_congruent_with(int w, int h)
			{
				return this.w == w && this.h == h;
			}

			/// <summary>
			/// The first two checks decide on an exact fit. Otherwise the split is chosen so the
			/// image's leftover space is the larger rectangle.
			/// </summary>
			public bool should_split_vertically(int w, int h)
			{
				// If the dimension is a perfect match only split one direction
				if (this.w == w)
				{ return true; }
				if (this.h == h)
				{ return false; }

				// Build the two options and compare their areas
				rectangle top, bottom, left, right;
				this.split_vert(h, out top, out bottom);
				this.split_horz(w, out left, out right);

				return bottom.area() > right.area();

			}

			public bool should_grow_vertically(int w, int h)
			{

				bool column_fits = this.w >= w;
				bool row_fits = this.h >= h;

				// Growing adds a strip the size of the image along one side, so the image must fit
				// the current width or height.
				if (!column_fits && !row_fits)
				{
					throw new PackerException("Unable to grow!");
				}

				// If one option fits and not teh other, pick that one
				if (column_fits && !row_fits)
				{
					return true;
				}
				else if (row_fits && !column_fits)
				{
					return false;
				}
				else
				{
					// If both fit pick the minimal area result
					if (grow_mode == GrowMode.Area)
						// Area dimensions
						return (this.h + h) * this.w < (this.w + w) * this.h ? true : false;
					else
						// Side dimensions
						return this.h + h < this.w + w ? true : false;
				}
			}

			public rectangle copy()
			{
				return new rectangle(x, y, w, h);
			}

			public void grow(int w, int h)
			{
				this.w += w;
				this.h += h;
			}

		}

		private class rect_node
		{
			public int img_id = -1;
			public rectangle rect;
			public rect_node child0, child1;

			public rect_node(int img_id, rectangle rect, rect_node child0 = null, rect_node child1 = null)
			{
				this.img_id = img_id;
				this.rect = rect;
				this.child0 = child0;
				this.child1 = child1;
			}

			public rect_node clone()
			{
				rect_node child0_c = child0 != null ? child0.clone() : null;
				rect_node child1_c = child1 != null ? child1.clone() : null;
				return new rect_node(img_id, rect.copy(), child0_c, child1_c);
			}

			public bool is_leaf()
			{
				return child0 == null && child1 == null;
			}

			public bool is_empty_leaf()
			{
				return is_leaf() && img_id < 0;
			}

			public void split_node(int img_w, int img_h, int img_id)
			{

				if (!is_leaf())
				{
					throw new PackerException("Attempted to split non-leaf");
				}
				if (!rect.can_contain(img_w, img_h))
				{
					throw new PackerException("Attempted to place an img in a node it doesn't fit");
				}

				if (rect.is_congruent_with(img_w, img_h))
				{
					this.img_id = img_id;
					return;
				}

				rectangle child0_rect, child1_rect;

				if (rect.should_split_vertically(img_w, img_h))
				{
					rect.split_vert(img_h, out child0_rect, out child1_rect);
				}
				else
				{
					rect.split_horz(img_w, out child0_rect, out child1_rect);
				}

				child0 = new rect_node(-1, child0_rect);
				child1 = new rect_node(-1, child1_rect);
				// child0 is always cut to the image's size on one axis, so this recursion ends
				// with an exact fit at most one level deeper.
				child0.split_node(img_w, img_h, img_id);

				return;
			}

			public void grow_node(int img_w, int img_h, int img_id)
			{

				if (is_empty_leaf())
				{
					throw new PackerException("Attempted to grow an empty leaf");
				}

				// Create a copy of this node to keep its contents
				rect_node child0 = clone();

				// Create an empty node below or to the right of this one, depending on how we want it to grow
				rect_node child1;
				if (rect.should_grow_vertically(img_w, img_h))
				{

					child1 = new rect_node(-1, new rectangle(rect.x, rect.y + rect.h, rect.w, img_h));
					rect.grow(0, img_h);
				}
				else
				{

					child1 = new rect_node(-1, new rectangle(rect.x + rect.w, rect.y, img_w, rect.h));
					rect.grow(img_w, 0);
				}

				// Remove our image so we don't build an infinite tree
				this.img_id = -1;

				// Append new children
				this.child0 = child0;
				this.child1 = child1;

				// Split in the new space
				child1.split_node(img_w, img_h, img_id);

			}

			// Find the first empty leaf node that fits the size
			public rect_node find_empty_leaf(int img_w, int img_h)
			{
				// The search is depth-first with child0 first, so placement is first-fit rather
				// than best-fit.
				if (is_empty_leaf())
				{
					if (!rect.can_contain(img_w, img_h))
					{
						return null;
					}

					return this;
				}

				if (is_leaf())
				{
					return null;
				}

				rect_node c0;
				c0 = child0.find_empty_leaf(img_w, img_h);
				if (c0 == null)
				{
					return child1.find_empty_leaf(img_w, img_h);
				}
				else
				{
					return c0;
				}

			}

			// Walk over each leaf node image
			public void walk(Action<int, rectangle> callback)
			{

				if (is_leaf())
				{
					if (img_id >= 0)
					{
						callback(img_id, rect);
					}

				}
				else
				{
					child0.walk(callback);
					child1.walk(callback);
				}

			}

		}
	}
}
