/*
 * Scene-wide settings for contour drawing, reached through the singleton Instance. The static
 * fields and handler actions are shared across instances and scene loads. The instance fields are
 * tuning values set in the inspector. Awake ensures BrushPresets has at least one non-null,
 * initialized preset, which the preset accessors and ClearBrushCollections depend on.
 */
using System;
using Beldero.Utils;
using UnityEngine;

[MonoBehaviourSingleton(false, false, false, OnlyActive = true, AutoCreate = false)]
public class ContourAnalyzisSettings : MonoBehaviourSingleton<ContourAnalyzisSettings>
{
    public static bool PerformanceMeasured = false;
    public static float AutoSpatialResolution = 1.0f;
    public static float MaxBakingPixels = 0f;

    public const float SkinDistancePower = 4f;

    public const int SkinSmoothingPasses = 10;
    public const float SkinSmoothingFactor = 0.5f;

    public bool CanBuildDerivatvies;
    public bool GeneratePoints;

    public bool GenerateMetadataViz;
    public Material FrameMaterial;
    public Material DerivativeMaterial;
    public Material FillingAndDrawingMaterial;
    public Material DrawingZoneMaterial;

    public bool DebugTiles;

    public float PixelsPerCm;

    public bool MarkerIsEraser;

    public CanvasPainter.PaintModes PaintMode;

    public bool NonstopCompletenessCalculations;

    public int DrawableResolutionOverride;

    public bool SaveHalfDepth;
    public bool SaveDither;

    public bool ForceRebuild;

    public int EraserBrushPresetID;
    public int MarkerBrushPresetID;

    public CanvasBrushPreset[] BrushPresets;

    /// <summary>
    /// Static, so assigned handlers persist across scene changes and are shared by every instance.
    /// Nothing in this class invokes them.
    /// </summary>
    public static Action<ContourDrawable> DrawingBeginHandler;
    public static Action<ContourDrawable> DrawingEndHandler;
    public static Action<ContourDrawable> DrawingSaveHandler;

    /// <summary>
    /// Each read clamps the stored ID and writes it back, so an out-of-range inspector value is
    /// corrected for good: with 3 presets, 5 becomes 2 and -1 becomes 0. This relies on Awake
    /// having made BrushPresets non-empty.
    /// </summary>
    public CanvasBrushPreset EraserBrushPreset { get { EraserBrushPresetID = Mathf.Clamp(EraserBrushPresetID, 0, BrushPresets.Length - 1); return BrushPresets[EraserBrushPresetID]; } }
    public CanvasBrushPreset MarkerBrushPreset { get { MarkerBrushPresetID = Mathf.Clamp(MarkerBrushPresetID, 0, BrushPresets.Length - 1); return BrushPresets[MarkerBrushPresetID]; } }

    public CanvasBrushPreset ActiveBrushPreset(bool eraser_mode)
    {
        return eraser_mode ? EraserBrushPreset : MarkerBrushPreset;
    }
    public void ClearBrushCollections(ContourDrawable drawable)
    {
        // Each preset may have built a collection for this drawable, so all of them are cleared.
        for (int i = 0; i < BrushPresets.Length; i++)
            BrushPresets[i].ClearBrushCollection(drawable);
    }

    private void Awake()
    {
        // An empty inspector array becomes a single slot, which the loop below fills with a
        // default preset.
        if (BrushPresets == null || BrushPresets.Length == 0)
            BrushPresets = new CanvasBrushPreset[1];

        for (int i = 0; i < BrushPresets.Length; i++)
        {
            var preset = BrushPresets[i];
            if (preset == null)
            {
                preset = new CanvasBrushPreset();
                BrushPresets[i] = preset;
            }

            // Initialize replaces DBCs with an empty dictionary, so any brush collections built
            // before Awake are dropped.
            preset.Initialize();
        }
    }

    public string[] IgnoreTags = new string[] { "EXCLUDE_CONTOUR", "EditorOnly", "MainCamera", "GameController" };
    public LayerMask IgnoreLayers;

    public bool OverwriteMesh = true;
    public bool OverwriteTexMat = true;
    public bool OverwriteMetadata = true;

    public float DilationRadius = 64f;

    public float DashMinSize = 75;
    public float DashScale = 0.0125f;
    public float DashFactor = 0.4f;
    public float DashContourRatio = -0.25f;

    public float MetadataDistancePoints = 100;

    public int FillingThinningPasses = 2;

    public int SkeletonMaxResolution = 64;
    public float SkeletonCapResolutionFactor = 4f;

    public float SkeletonSizeToTextureSize = 0.5f;

    public bool GenerateDistanceFields = true;
    public float DistanceFieldDownsample = 1f;
    public float DownsampleThreshold = 1f;

    public int TileSize = 128;
    public FilterMode PaintingFilterMode = FilterMode.Bilinear;

    public float SpatialResolution = 1f;
    public float SpatialResolutionMin = 2f;
    public float SpatialResolutionMax = 4f;

    public float ZoneFadeDuration = 1f;
    public float ZoneFadeDurationArrow = 1f;

    public float CameraRelaxationTime = 0.25f;
    public Vector4 CameraFitMargins = Vector4.zero;

    public Color32 MarkerColor = Color.black;
    public float MarkerScale = 1f;
    public float MarkerTau = 0.1f;
    public float MarkerDistNoTau = 3f;
    public float MarkerTauPow = 1f;

    public float EraserScale = 3f;

    public float PaintSoundTau = 0.25f;
    public float PaintSoundScale = 1.0f;
    public float PaintSoundDecay = 0.5f;

    public float SufficientCompleteness = 0.95f;
    public float RequiredCompleteness = 0.5f;
    public float ResetCompletenessAt = 0.8f;
    public float DelayBeforeAccept = 1f;
    public float CompletenessAlphaThreshold = 0.5f;

    public int MaxUndoSteps = -1;

    public bool BakeDistanceFields = true;
    public Vector4 BakeCutoffLevelOffset = Vector4.zero;
    public float SaveScale = 1f;

    /// <summary>
    /// Each curve is a straight line y = x between its two keys and stays flat outside them. This
    /// one gives 1.5 for an input of 1.5 and 2 for anything above 2; the next two run the same way
    /// up to 5.
    /// </summary>
    public AnimationCurve PenPressureRadius = new AnimationCurve(new Keyframe(0, 0, 0, 1), new Keyframe(2, 2, 1, 0));
    public AnimationCurve PenPressureOpacity = new AnimationCurve(new Keyframe(0, 0, 0, 1), new Keyframe(5, 5, 1, 0));
    public AnimationCurve PenPressureInterval = new AnimationCurve(new Keyframe(0, 0, 0, 1), new Keyframe(5, 5, 1, 0));

    /// <summary>
    /// The end tangents match the slope between the keys, so these curves are straight lines.
    /// Radius runs 1.5 - 0.5t, giving 1.25 at 0.5; opacity runs from 0.5 to 1; interval stays at 1.
    /// </summary>
    public AnimationCurve PenAngleRadius = new AnimationCurve(new Keyframe(0, 1.5f, 0f, -0.5f), new Keyframe(1, 1, -0.5f, 0f));
    public AnimationCurve PenAngleOpacity = new AnimationCurve(new Keyframe(0, 0.5f, 0f, 0.5f), new Keyframe(1, 1, 0.5f, 0f));
    public AnimationCurve PenAngleInterval = new AnimationCurve(new Keyframe(0, 1f), new Keyframe(1, 1f));
}
