/*
 * Stores contour metadata through BinaryWriter and BinaryReader: a header of total weight, total
 * count and average radius, then an int reference map, the weighted points and the paint paths.
 * Each class writes and reads its own fields in one fixed order, with every list preceded by its
 * Int32 count, so each Write and its Read must change together. A missing map is written as a 0×0
 * header and read back as null. Missing lists are written as count 0 and read back as empty lists.
 * FromBytes parses a whole buffer, as used for the metadata TextAsset.
 */
using System;
using System.IO;
using System.Collections.Generic;
using Beldero.Utils;
using UnityEngine;

/// <summary>
/// Final reference map, which is saved as metadata for contour drawables.
/// </summary>
public class ContourRefMap : Pixmap<int>
{
	/// <summary>
	/// High flag bits of a pixel, with BIT_MASK keeping the low 29 bits for the value stored
	/// beneath them.
	/// </summary>
	public const int BIT_CONTOUR = unchecked((int)0x80000000);
	public const int BIT_PAINTED = unchecked((int)0x40000000);
	public const int BIT_INSIDE = unchecked((int)0x20000000);
	public const int BIT_ACCOUNTED = unchecked((int)0x20000000);
	public const int BIT_MASK = unchecked((int)0x1FFFFFFF);

	/// <summary>
	/// In this layout the top eight bits hold one flag per neighbour, and BIT_ID_MASK keeps the low
	/// 24 bits.
	/// </summary>
	public const int BIT_NB0 = unchecked((int)0x80000000); // a & BIT_NB = neighbour is a contour or outside the image
	public const int BIT_NB1 = unchecked((int)0x40000000);
	public const int BIT_NB2 = unchecked((int)0x20000000);
	public const int BIT_NB3 = unchecked((int)0x10000000);
	public const int BIT_NB4 = unchecked((int)0x08000000);
	public const int BIT_NB5 = unchecked((int)0x04000000);
	public const int BIT_NB6 = unchecked((int)0x02000000);
	public const int BIT_NB7 = unchecked((int)0x01000000);

	public const int BIT_ID_MASK = unchecked((int)0x00FFFFFF); // up to 16777215 points, enough for high vertex count characters.

	public ContourRefMap()
	{
		this.pixels = null;
		this.w = this.h = 0;
	}

	/// <summary>
	/// Shares the pixel array of the given pixmap rather than copying it.
	/// </summary>
	public ContourRefMap(Pixmap<int> pixmap)
	{
		this.pixels = pixmap.pixels;
		this.w = pixmap.w;
		this.h = pixmap.h;
	}

	/// <summary>
	/// Writes w and h, then w*h Int32 pixels. For example, a 4×3 map takes 8 + 48 = 56 bytes.
	/// </summary>
	public void Write(BinaryWriter bin_stream)
	{
		bin_stream.Write(w); bin_stream.Write(h);
		int tot = w * h;
		for (int i = 0; i < tot; i++)
			bin_stream.Write(pixels[i]);
	}

	/// <summary>
	/// Unlike ReadNew, this keeps a 0×0 header as an empty map instead of returning null.
	/// </summary>
	public void Read(BinaryReader bin_stream)
	{
		w = bin_stream.ReadInt32(); h = bin_stream.ReadInt32();
		int tot = w * h;
		pixels = new int[tot];
		for (int i = 0; i < tot; i++)
			pixels[i] = bin_stream.ReadInt32();
	}

	/// <summary>
	/// Returns null for a non-positive size before reading any pixels, which matches the 0×0 header
	/// that ContourMetadata.Write emits for a missing map.
	/// </summary>
	public static ContourRefMap ReadNew(BinaryReader bin_stream)
	{
		int w = bin_stream.ReadInt32(); int h = bin_stream.ReadInt32();
		if (w <= 0 || h <= 0) return null;
		int tot = w * h;
		var pixels = new int[tot];
		for (int i = 0; i < tot; i++)
			pixels[i] = bin_stream.ReadInt32();
		return new ContourRefMap { w = w, h = h, pixels = pixels };
	}
}

public class ContourPoint
{
	public int x, y, weight;

	public ContourPoint() { }

	public ContourPoint(int x, int y, int weight)
	{
		this.x = x;
		this.y = y;
		this.weight = weight;
	}

	/// <summary>
	/// Each point takes twelve bytes: x, y and weight as Int32.
	/// </summary>
	public void Write(BinaryWriter bin_stream)
	{
		bin_stream.Write(x); bin_stream.Write(y);
		bin_stream.Write(weight);
	}

	public void Read(BinaryReader bin_stream)
	{
		x = bin_stream.ReadInt32(); y = bin_stream.ReadInt32();
		weight = bin_stream.ReadInt32();
	}

	public static ContourPoint ReadNew(BinaryReader bin_stream)
	{
		var cp = new ContourPoint(); cp.Read(bin_stream); return cp;
	}
}

public class PaintPath
{
	public List<Vector2> Points;
	public bool looped;
	public PaintPath(List<Vector2> points = null, bool looped = false) { this.Points = points; this.looped = looped; }
	/// <summary>
	/// Writes one byte for looped, an Int32 count, then x and y as floats for each point, so two
	/// points take 1 + 4 + 16 = 21 bytes.
	/// </summary>
	public void Write(BinaryWriter bin_stream)
	{
		bin_stream.Write(looped);
		bin_stream.Write(Points.Count);
		for (int i = 0; i < Points.Count; i++)
		{
			var p = Points[i]; bin_stream.Write(p.x); bin_stream.Write(p.y);
		}
	}

	public void Read(BinaryReader bin_stream)
	{
		looped = bin_stream.ReadBoolean();
		int cnt = bin_stream.ReadInt32();
		Points = new List<Vector2>(cnt);
		for (int i = 0; i < cnt; i++)
			Points.Add(new Vector2(bin_stream.ReadSingle(), bin_stream.ReadSingle()));
	}

	public static PaintPath ReadNew(BinaryReader bin_stream)
	{
		var pp = new PaintPath(null, false); pp.Read(bin_stream); return pp;
	}
}

public class ContourMetadata
{
	[HideInInspector]
	public int TotalWeight; // used as an early exit mechanism
	[HideInInspector]
	public int TotalCount; // used as an early exit mechanism
	[HideInInspector]
	public float AverageRadius;
	[HideInInspector]
	public ContourRefMap RefMap;
	[HideInInspector]
	public List<ContourPoint> Points;
	[HideInInspector]
	public List<PaintPath> PaintPaths;

	/// <summary>
	/// Drops only the map and the point list, and keeps paint paths and header values.
	/// </summary>
	public void Dispose()
	{
		RefMap = null; Points = null;
	}

	/// <summary>
	/// Empty metadata takes 28 bytes: three 4-byte header values, the 0×0 map header and two zero
	/// counts.
	/// </summary>
	public void Write(BinaryWriter bin_stream)
	{
		bin_stream.Write(TotalWeight);
		bin_stream.Write(TotalCount);
		bin_stream.Write(AverageRadius);
		if (RefMap != null) RefMap.Write(bin_stream); else { bin_stream.Write(0); bin_stream.Write(0); }
		if (Points != null)
		{
			bin_stream.Write(Points.Count);
			for (int i = 0; i < Points.Count; i++) Points[i].Write(bin_stream);
		}
		else
		{
			bin_stream.Write(0);
		}
		if (PaintPaths != null)
		{
			bin_stream.Write(PaintPaths.Count);
			for (int i = 0; i < PaintPaths.Count; i++) PaintPaths[i].Write(bin_stream);
		}
		else
		{
			bin_stream.Write(0);
		}
	}

	/// <summary>
	/// Reads in the same order as Write. Points and PaintPaths always come back as lists, while
	/// RefMap can come back null.
	/// </summary>
	public void Read(BinaryReader bin_stream)
	{
		TotalWeight = bin_stream.ReadInt32(); TotalCount = bin_stream.ReadInt32();
		AverageRadius = bin_stream.ReadSingle();
		RefMap = ContourRefMap.ReadNew(bin_stream);
		int pointsNum = bin_stream.ReadInt32();
		Points = new List<ContourPoint>(pointsNum);
		for (int i = 0; i < pointsNum; i++) Points.Add(ContourPoint.ReadNew(bin_stream));
		int PPcount = bin_stream.ReadInt32();
		PaintPaths = new List<PaintPath>(PPcount);
		for (int i = 0; i < PPcount; i++) PaintPaths.Add(PaintPath.ReadNew(bin_stream));
	}

	public void Save(string path)
	{
		var fileStream = File.OpenWrite(path); var bin_stream = new BinaryWriter(fileStream);
		Write(bin_stream);
		fileStream.Flush(); fileStream.Close();
	}

	/// <summary>
	/// Reads from the start of bytes, and any data after the last paint path is ignored.
	/// </summary>
	public static ContourMetadata FromBytes(byte[] bytes)
	{
		var stream = new BinaryReader(new MemoryStream(bytes));
		var metadata = new ContourMetadata();
		metadata.Read(stream);
		stream.Close();
		return metadata;
	}
}
