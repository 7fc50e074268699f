/*
 * Holds everything tied to deriving a contour drawable as one Unity-serializable record: source
 * mesh, material, textures and pivot; the derived mesh, materials, frames and bounds; the
 * generation settings with their tweak factors; and the metadata asset. Metadata is parsed from
 * the TextAsset bytes on first access and cached in a field Unity does not serialize, so it is
 * parsed again after each reload. Source mesh and material are held through AssetWeakref wrappers
 * that are created on demand.
 */
using Beldero.Utils;
using System;
using System.Collections.Generic;
using UnityEngine;

[Serializable]
public class ContourDerivativeInfo
{
	[NonSerialized]
	ContourMetadata metadata = null;
	/// <summary>
	/// Returns null while MetadataFile is unset. Assigning null clears both the cache and
	/// MetadataFile, and a non-null assignment returns without changing anything.
	/// </summary>
	public ContourMetadata Metadata { get { if (metadata == null) { if (MetadataFile == null) return null; metadata = ContourMetadata.FromBytes(MetadataFile.bytes); } return metadata; } set { if (value != null) return; metadata = null; MetadataFile = null; } }

	public const string CURRENT_VERSION = "2014-02-28";
	public string Version;

	/// <summary>
	/// True when DashScale divided by its tweak is at least one. For example, 2 / 2 = 1 gives true,
	/// and 0.5 / 1 gives false.
	/// </summary>
	public bool DashDependsOnRadius { get { return DashScale / DashScaleTweak >= 1.0f; } }

	public List<Material> DstFrames = new List<Material>();
	public Mesh DstMesh;
	public Bounds DstBounds;
	public Vector2 DstPivot;
	public Material DstMat;
	public Vector2 DstPivotOffset;
	public Rect DstRect;
	public Vector2 MaskDFSize;
	public Color32 MostCommonColor;
	public TextAsset MetadataFile;
	public ContourDrawable drawable;

	public float DilationRadius;
	public float DashMinSize;
	public float DashScale;
	public float DashFactor;
	public int SkeletonMaxResolution;
	public float SkeletonCapResolutionFactor;
	public bool GenerateDistanceFields;
	public float DistanceFieldDownsample;

	[SerializeField]
	AssetWeakref _SrcMesh;
	[SerializeField]
	AssetWeakref _SrcMat;
	public Mesh SrcMesh { get { if (_SrcMesh == null) _SrcMesh = new AssetWeakref(); return _SrcMesh.Asset as Mesh; } set { if (_SrcMesh == null) _SrcMesh = new AssetWeakref(); _SrcMesh.Asset = value; } }
	public Material SrcMat { get { if (_SrcMat == null) _SrcMat = new AssetWeakref(); return _SrcMat.Asset as Material; } set { if (_SrcMat == null) _SrcMat = new AssetWeakref(); _SrcMat.Asset = value; } }

	public string SrcPath = "";
	public List<TextureAssetInfo> SrcFrameInfos = new List<TextureAssetInfo>();
	public TextureAssetInfo SrcTexInfo;
	public Bounds SrcBounds;
	public Vector2 SrcPivot;

	/// <summary>
	/// Tweak factors default to 1.0, and the override defaults to -1, which
	/// SkeletonMaxResolution_New treats as unset.
	/// </summary>
	public float DilationRadiusTweak = 1.0f;
	public float DashMinSizeTweak = 1.0f;
	public float DashScaleTweak = 1.0f;
	public float DashFactorTweak = 1.0f;
	public int SkeletonMaxResolutionOverride = -1;
	public float DistanceFieldDownsampleTweak = 1.0f;

	public bool GeneratePoints;
	public bool ForceRebuild;
	public bool UseSource;
	public bool ReproductionMode;
	[SerializeField]
	bool PrevReproductionMode;

	/// <summary>
	/// Only a positive override wins, so 0 or the default -1 falls back to the settings value.
	/// </summary>
	int SkeletonMaxResolution_New(ContourAnalyzisSettings cas)
	{
		if (SkeletonMaxResolutionOverride > 0) return SkeletonMaxResolutionOverride;
		return cas.SkeletonMaxResolution;
	}

	[SerializeField]
	bool initialized;
	public bool IsInitialized { get { return initialized; } }

	public ContourDerivativeInfo()
	{
	}

	public float PixelsPerCmOverride = -1.0f;
	public bool UsedSource = true;

	public void SetVectorKeyword(Material mat) { SetVectorKeyword(mat, GenerateDistanceFields); }
	/// <summary>
	/// Enables one keyword and disables the other, so after the call the material carries only one
	/// of VECTOR_ON and VECTOR_OFF.
	/// </summary>
	public static void SetVectorKeyword(Material mat, bool enable)
	{
		const string VECTOR_ON = "VECTOR_ON";
		const string VECTOR_OFF = "VECTOR_OFF";
		if (enable)
		{
			mat.EnableKeyword(VECTOR_ON); mat.DisableKeyword(VECTOR_OFF);
		}
		else
		{
			mat.DisableKeyword(VECTOR_ON); mat.EnableKeyword(VECTOR_OFF);
		}
	}
}
