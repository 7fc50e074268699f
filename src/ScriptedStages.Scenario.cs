/*
 * Builds a lookup of script commands by reflecting over every assembly loaded in the current
 * domain, then defines the drawing-related commands that use it. StageInfos and IsStageFoldout
 * fill the registry lazily on first use. GatherStages keeps each Stage subclass that has a public
 * static Create, records one entry per StageAttribute, and also picks up optional static
 * OnScenarioInit and OnLevelWasLoaded hooks. Stage_Draw holds a static sequence of DrawEntry
 * groups of ContourDrawable components. Its Init appends, begins or ends an entry and temporarily
 * overrides ContourAnalyzisSettings. Its Update follows completeness, steps through the sequence,
 * eases the main camera between entries and restores the saved settings when it finishes.
 */
using UnityEngine;
using Beldero.Utils;
using System.Collections.Generic;
using Object = UnityEngine.Object;

public static partial class ScenarioStages
{
    /// <summary>
    /// Keyed by command name. It stays null until GatherStages runs, and that null doubles as the
    /// "not gathered yet" test in both accessors.
    /// </summary>
    private static System.Collections.Generic.Dictionary<string, ScenarioStages.StageInfo> stage_infos;
    /// <summary>
    /// Names of commands whose attribute set Foldout. GatherStages fills it together with
    /// stage_infos, so both are null or both are built.
    /// </summary>
    private static List<string> foldout_stages;
    /// <summary>
    /// Raised by Stage_Draw.Update in two cases: when the current entry completes and is marked to
    /// advance on completion, and when the last entry completes while drawing is still enabled and
    /// the sequence is not marked final.
    /// </summary>
    public static event System.Action GuiReactionTriggerNext;
    public static System.Collections.Generic.Dictionary<string, ScenarioStages.StageInfo> StageInfos
    {
        get
        {
            if (stage_infos == null)
                GatherStages();
            return stage_infos;
        }
    }
    /// <summary>
    /// Matches the exact name or the name followed by a space. With "if" registered, "if" and "if a
    /// &gt; 1" match but "iffy" does not. Calling it first builds the registry if needed.
    /// </summary>
    public static bool IsStageFoldout(string val_data)
    {
        if (foldout_stages == null)
            GatherStages();
        foreach(var name in foldout_stages)
            if (val_data == name || val_data.StartsWith(name + " "))
                return true;
        return false;
    }
    /// <summary>
    /// Returns null when the type has no public static method of that name. It also returns null
    /// when the method's signature does not fit dlgT, because throwOnBindFailure is false, so a
    /// mismatched Create is treated like a missing one.
    /// </summary>
    static dlgT _GetStaticDelegate<dlgT>(System.Type t, string name) where dlgT : class
    {
        var bf = System.Reflection.BindingFlags.Static |
                    System.Reflection.BindingFlags.Public;
        var mi = t.GetMethod(name, bf);
        if (mi == null)
            return null;
        return System.Delegate.CreateDelegate
            (typeof(dlgT), mi, false) as dlgT;
    }
    /// <summary>
    /// Runs its body once, since a non-null stage_infos returns early. A class with several
    /// StageAttribute entries gets one StageInfo per name, all sharing the same delegates;
    /// Stage_Broadcast, for example, is reachable as "broadcast", "!!" and "!". A type with no
    /// usable Create is skipped even if it has attributes. A command name that appears twice makes
    /// Dictionary.Add throw.
    /// </summary>
    static void GatherStages()
    {
        if (stage_infos != null) return;
        stage_infos = new System.Collections.Generic.Dictionary<string,ScenarioStages.StageInfo>();
        foldout_stages = new List<string>();
        var assemblies = System.AppDomain.CurrentDomain.GetAssemblies();
        foreach(var assembly in assemblies)
        {
            var types = assembly.GetTypes();
            foreach(var type in types)
            {
                // Only subclasses qualify. Stage itself is not registered, so an unknown command
                // falls through to macros or to a no-op in Stage_Nested.ParseStage.
                if (!type.IsSubclassOf(typeof(ScenarioStages.Stage)))
                    continue;
                var creator = _GetStaticDelegate
                    <ScenarioStages.StageInfo.StageCreator>(type, "Create");
                if (creator == null)
                    continue;
                // The two hooks are optional and stay null when the class does not declare them.
                var scInit = _GetStaticDelegate
                    <System.Action>(type, "OnScenarioInit");
                var lvlLoaded = _GetStaticDelegate
                    <System.Action>(type, "OnLevelWasLoaded");
                // Inherited attributes are included because the argument is true.
                var attributes = type.GetCustomAttributes(true);
                foreach(var it in attributes)
                {
                    var attribute = it as ScenarioStages.StageAttribute;
                    if (attribute == null)
                        continue;
                    var info = new ScenarioStages.StageInfo();
                    info.Creator = creator;
                    info.OnScenarioInit = scInit;
                    info.OnLevelWasLoaded = lvlLoaded;
                    info.CmdName = attribute.CmdName;
                    info.Foldout = attribute.Foldout;
                    stage_infos.Add(info.CmdName, info);
                    if (info.Foldout)
                        foldout_stages.Add(info.CmdName);
                }
            }
        }
    }

    //---------------//
    // Stage-Drawing //
    //---------------//
    [StageAttribute("draw")]
    public class Stage_Draw : ScenarioStages.Stage
    {
        /// <summary>
        /// One group of ContourDrawable components gathered by a single draw command. Every
        /// aggregate property skips destroyed components and those whose GameObject is inactive in
        /// the hierarchy. With none left, the AND-style properties return true, the OR-style ones
        /// return false and both completeness values return 1.
        /// </summary>
        private class DrawEntry
        {
            public bool is_empty
            {
                get
                {
                    return drawables.Count == 0;
                }
            }
            public bool is_active { get; private set; }
            /// <summary>
            /// True only when each active drawable reports IsComplete; it is also true when there
            /// is nothing active to check.
            /// </summary>
            public bool all_complete
            {
                get
                {
                    bool val = true;
                    foreach(var drawable in drawables)
                    {
                        if(drawable == null) continue;
                        if(!drawable.gameObject.activeInHierarchy) continue;
                        val &= drawable.IsComplete;
                    }
                    return val;
                }
            }
            public bool completeness_is_calculated
            {
                get
                {
                    bool val = true;
                    foreach(var drawable in drawables)
                    {
                        if(drawable == null) continue;
                        if(!drawable.gameObject.activeInHierarchy) continue;
                        val &= drawable.CompletenessIsCalculated;
                    }
                    return val;
                }
            }
            public bool next_on_complete
            {
                get
                {
                    bool val = true;
                    foreach (var drawable in drawables)
                    {
                        if (drawable == null) continue;
                        if (!drawable.gameObject.activeInHierarchy) continue;
                        val &= drawable.NextOnComplete;
                    }
                    return val;
                }
            }
            /// <summary>
            /// The worst completeness among active drawables. A drawable without a template counts
            /// as 1, so it never holds the entry back. For example, values 0.8 and 0.6 plus a
            /// templateless drawable at 0.2 give 0.6.
            /// </summary>
            public float total_completeness
            {
                get
                {
                    float val = 1.0f;
                    foreach(var drawable in drawables)
                    {
                        if(drawable == null) continue;
                        if(!drawable.gameObject.activeInHierarchy) continue;
                        float compl = drawable.Completeness;
                        if(!drawable.HasTemplate) compl = 1.0f;
                        val = Mathf.Min(val, compl);
                    }
                    return val;
                }
            }
            /// <summary>
            /// Computed the same way as total_completeness. NextIsPossible reads this one, while
            /// NextSequence and Update read total_completeness.
            /// </summary>
            public float volatile_completeness
            {
                get {
                    float val = 1.0f;
                    foreach (var drawable in drawables)
                    {
                        if (drawable == null) continue;
                        if (!drawable.gameObject.activeInHierarchy) continue;
                        float compl = drawable.Completeness;
                        if (!drawable.HasTemplate) compl = 1.0f;
                        val = Mathf.Min(val, compl);
                    }
                    return val; }
            }
            /// <summary>
            /// True while any active drawable is living or still enabled for drawing.
            /// Stage_Draw.Update lets the stage finish only after this has gone false.
            /// </summary>
            public bool is_drawing
            {
                get
                {
                    bool val = false;
                    foreach(var drawable in drawables)
                    {
                        if(drawable == null) continue;
                        if(!drawable.gameObject.activeInHierarchy) continue;
                        val |= drawable.IsLiving || drawable.DrawingEnabled;
                    }
                    return val;
                }
            }
            public bool drawing_enabled
            {
                get
                {
                    bool val = false;
                    foreach (var drawable in drawables)
                    {
                        if (drawable == null) continue;
                        if (!drawable.gameObject.activeInHierarchy) continue;
                        val |= drawable.DrawingEnabled;
                    }
                    return val;
                }
            }
            /// <summary>
            /// True when any active drawable's FadeAlpha lies strictly between 0 and 1, meaning it
            /// is mid-fade.
            /// </summary>
            public bool is_transitionary_state
            {
                get
                {
                    bool val = false;
                    foreach (var drawable in drawables)
                    {
                        if (drawable == null) continue;
                        if (!drawable.gameObject.activeInHierarchy) continue;
                        val |= drawable.FadeAlpha > 0.0f && drawable.FadeAlpha < 1.0f;
                    }
                    return val;
                }
            }
            /// <summary>
            /// True only when every active drawable is fully faded in. IsTransitionaryState treats
            /// a current entry that fails this as still in transition.
            /// </summary>
            public bool is_painting_state
            {
                get
                {
                    bool val = true;
                    foreach (var drawable in drawables)
                    {
                        if (drawable == null) continue;
                        if (!drawable.gameObject.activeInHierarchy) continue;
                        val &= drawable.FadeAlpha >= 1.0f;
                    }
                    return val;
                }
            }
            /// <summary>
            /// The screen-space box around the drawing zones of active drawables that have a mesh.
            /// Each zone's four corners go through the object's local-to-world matrix, then through
            /// Camera.main.WorldToScreenPoint. The result depends on the main camera's current
            /// position and orthographic size.
            /// </summary>
            public Rect screen_rect
            {
                get
                {
                    var val = new Rect(Screen.width * 0.5f, Screen.height * 0.5f, 0, 0);
                    bool init = false;
                    var camera = Camera.main;
                    foreach (var drawable in drawables)
                    {
                        if (drawable == null) continue;
                        if (!drawable.gameObject.activeInHierarchy) continue;
                        if (!drawable.HasMesh) continue;
                        var l2w = drawable.transform.localToWorldMatrix;
                        var zone_rect = drawable.DrawingZoneBounds.ToRect();
                        Vector3 v1 = l2w.MultiplyPoint3x4(VectorExtensions.To3D(zone_rect.vertex(0, 0)));
                        Vector3 v2 = l2w.MultiplyPoint3x4(VectorExtensions.To3D(zone_rect.vertex(1, 0)));
                        Vector3 v3 = l2w.MultiplyPoint3x4(VectorExtensions.To3D(zone_rect.vertex(0, 1)));
                        Vector3 v4 = l2w.MultiplyPoint3x4(VectorExtensions.To3D(zone_rect.vertex(1, 1)));
                        v1 = camera.WorldToScreenPoint(v1);
                        v2 = camera.WorldToScreenPoint(v2);
                        v3 = camera.WorldToScreenPoint(v3);
                        v4 = camera.WorldToScreenPoint(v4);

                        // The first qualifying corner seeds a zero-size rect. Without this, the
                        // screen-centre default would be stretched to include the centre as well.
                        if (init) val = val.Encapsulate(v1.To2D());
                        else
                        {
                            init = true;
                            val = new Rect(v1.x, v1.y, 0, 0);
                        }
                        val = val.Encapsulate(v2.To2D());
                        val = val.Encapsulate(v3.To2D());
                        val = val.Encapsulate(v4.To2D());
                    }
                    return val;
                }
            }
            /// <summary>
            /// May later hold destroyed components, because scene objects can be destroyed after
            /// the entry is built; every reader checks for null.
            /// </summary>
            public List<ContourDrawable> drawables = new List<ContourDrawable>();
            public float MarkerScale = 1.0f;
            public float EraserScale = 1.0f;
            public Vector2 cam_offset = Vector2.zero;
            /// <summary>
            /// Drawables already restored from saved user data (LoadedUserData) are left out. An
            /// entry built only from such objects is therefore empty, and Stage_Draw.Init treats it
            /// as finished. abs_size is passed on to IgnoreContourRadius.
            /// </summary>
            public DrawEntry(IEnumerable<GameObject> objs, bool abs_size = false)
            {
                foreach(var obj in objs)
                {
                    var drawable = obj.GetComponent<ContourDrawable>();
                    if (drawable == null) continue;
                    if (drawable.LoadedUserData) continue;

                    drawable.IgnoreContourRadius = abs_size;
                    drawables.Add(drawable);
                }
                var screenSize = new Vector2(Screen.width, Screen.height);
                // Records where the drawing sits on screen when the entry is made, as a fraction
                // of screen size measured from the centre. For an 800x600 screen and a rect
                // centred at (600,300): (0.75,0.5) minus (0.5,0.5) gives (0.25,0).
                // RequiredCameraOffset later uses it to restore this framing.
                cam_offset = screen_rect.center.Div(screenSize) - Vector2.one * 0.5f;
            }
            /// <summary>
            /// Taken from the first active drawable only, as CameraSize times PixelSize; 1 when no
            /// drawable is active.
            /// </summary>
            public float camera_size
            {
                get
                {
                    foreach(var drawable in drawables)
                    {
                        if(drawable == null) continue;
                        if(!drawable.gameObject.activeInHierarchy) continue;

                        return drawable.CameraSize * drawable.PixelSize;
                    }
                    return 1.0f;
                }
            }
            /// <summary>
            /// The first active drawable's position plus its CameraDiff. When none is active, the
            /// main camera's current position is used, so the camera does not move.
            /// </summary>
            public Vector3 camera_pos
            {
                get
                {
                    foreach(var drawable in drawables)
                    {
                        if(drawable == null) continue;
                        if(!drawable.gameObject.activeInHierarchy) continue;

                        return drawable.transform.position + drawable.CameraDiff;
                    }
                    return Camera.main.transform.position;
                }
            }
            /// <summary>
            /// Does nothing on repeat calls unless force is set. Inactive drawables are skipped. If
            /// none is active, is_active stays false and the global marker and eraser scales are
            /// left alone. NextSequence and PrevSequence rely on that to skip such entries.
            /// </summary>
            public void Begin(bool force = false)
            {
                if (is_empty) return;
                if (!force && is_active) return;

                int count = 0;
                ContourDrawable first = null;
                for(var i = 0; i < drawables.Count; ++i)
                {
                    var drawable = drawables[i];
                    if (drawable == null) continue;
                    if (!drawable.gameObject.activeInHierarchy) continue;
                    ++count;
                    if (first == null) first = drawable;

                    drawable.gameObject.EnableAllComponents();
                    drawable.DrawingEnabled = true;

                    var looker = drawable.GetComponent<Looker>();
                    if(looker != null)
                    {
                        // The Looker's enabled state is saved on the drawable so that End can
                        // restore it exactly, rather than always turning it back on.
                        drawable.LookerStateSave = looker.enabled;
                        looker.enabled = false;
                    } else 
                        drawable.LookerStateSave = false;

                    if(ContourAnalyzisSettings.DrawingBeginHandler != null)
                        ContourAnalyzisSettings.DrawingBeginHandler(drawable);
                }
                if (count == 0) return;

                var main = ContourAnalyzisSettings.Instance;
                main.MarkerScale = MarkerScale;
                main.EraserScale = EraserScale;
                var emu = MouseEmulator.Instance;
                // Puts the emulated pointer on the first enabled drawable's zone centre, converted
                // to world space.
                var screenPos = first.DrawingZoneBounds.center;
                screenPos = first.transform.TransformPoint(screenPos);
                emu.SetPos(screenPos);
                is_active = true;
            }
            /// <summary>
            /// fade_direction is 1 when stepping forward and -1 when stepping back (see
            /// SequenceIndex). Destroyed drawables are skipped, as in Begin.
            /// </summary>
            public void End(bool force = false, int fade_direction = 0)
            {
                if (is_empty) return;
                if (!force && !is_active) return;

                // Unlike Begin, this loop does not skip inactive drawables. A drawable deactivated
                // while its entry was running still gets drawing turned off and its Looker
                // restored.
                for (var i = 0; i < drawables.Count; ++i)
                {
                    var drawable = drawables[i];
                    if (drawable == null) continue;
                    drawable.DrawingEnabled = false;
                    drawable.FadeDirection = fade_direction;

                    var looker = drawable.GetComponent<Looker>();
                    if (looker != null)
                        looker.enabled = drawable.LookerStateSave;

                    if(ContourAnalyzisSettings.DrawingEndHandler != null)
                        ContourAnalyzisSettings.DrawingEndHandler(drawable);
                }
                is_active = false;
            }
            /// <summary>
            /// Makes AutoWin run once per entry. Stage_Draw.Update calls it every frame while the
            /// time scale is above 1.
            /// </summary>
            bool autowin_requested;
            public void AutoWin()
            {
                if(autowin_requested) return;
                autowin_requested = true;
                foreach(var drawable in drawables)
                {
                    if(drawable == null) continue;
                    if(!drawable.gameObject.activeInHierarchy) continue;
                    drawable.AutoWin();
                }
            }
            /// <summary>
            /// Resets the active drawables only; is_active is not changed, so an entry already
            /// begun stays begun.
            /// </summary>
            public void Reset()
            {
                foreach(var drawable in drawables)
                {
                    if(drawable == null) continue;
                    if(!drawable.gameObject.activeInHierarchy) continue;
                    drawable.ResetDrawable();
                }
            }
        }
        /// <summary>
        /// Static, so every Stage_Draw instance shares one sequence. ClearSequence empties it, and
        /// OnLevelWasLoaded replaces it with a new list.
        /// </summary>
        static List<DrawEntry> draw_sequence = new List<DrawEntry>();
        /// <summary>
        /// Null while sequence_index is -1, which holds after clearing or before anything has been
        /// appended.
        /// </summary>
        static DrawEntry CurrentEntry
        {
            get
            {
                if (SequenceIndex < 0 || SequenceIndex >= SequenceCount)
                    return null;
                return draw_sequence[SequenceIndex];
            }
        }
        /// <summary>
        /// MakeUndrawable has to run before Clear; once the list is cleared, its drawables can no
        /// longer be reached.
        /// </summary>
        public static void ClearSequence()
        {
            MakeUndrawable();
            draw_sequence.Clear();
            sequence_index = -1;
        }
        public static int SequenceCount
        {
            get
            {
                return draw_sequence.Count;
            }
        }
        static bool currently_drawing = false;
        static bool go_further = false;
        static int sequence_index = -1;
        /// <summary>
        /// Moving the index ends the old entry, with fade direction 1 when moving forward and -1
        /// when moving back, and then begins the new one. The value is clamped to the list. Asking
        /// for one past the end sets go_further instead of moving: with a count of 3 and the index
        /// at 2, setting 3 clamps to 2 and returns without ending or beginning anything.
        /// </summary>
        public static int SequenceIndex
        {
            get
            {
                return sequence_index;
            }
            private set
            {
                // Set before the early return, because the overshoot case is exactly the one that
                // returns early.
                go_further = value >= SequenceCount;
                value = Mathf.Clamp(value, 0, SequenceCount - 1);

                if (value == sequence_index) return;

                if (sequence_index >= 0 && sequence_index < SequenceCount)
                {
                    var fade_direction = 1;
                    if (value < sequence_index)
                        fade_direction = -1;
                    draw_sequence[sequence_index].End(false, fade_direction);
                }
                
                sequence_index = value;
                draw_sequence[sequence_index].Begin();
            }
        }
        /// <summary>
        /// Advances only while the current entry's total completeness is at least
        /// RequiredCompleteness, and moves past entries that did not become active when begun. At
        /// the last entry the increment overshoots: the setter records go_further, keeps the index,
        /// and the loop test ends the loop.
        /// </summary>
        public static void NextSequence()
        {
            if (!currently_drawing) return;

            var analyzerSettings = ContourAnalyzisSettings.Instance;
            if (analyzerSettings == null) return;
            do
            {
                if (draw_sequence[SequenceIndex].total_completeness
                    < analyzerSettings.RequiredCompleteness) break;
                ++SequenceIndex;
            } while (!draw_sequence[SequenceIndex].is_active
                && SequenceIndex != SequenceCount - 1);
        }
        /// <summary>
        /// Steps back past entries that fail to become active. If even index 0 is inactive, it
        /// calls NextSequence to move forward again to a usable entry.
        /// </summary>
        public static void PrevSequence()
        {
            if (!currently_drawing) return;

            while (true)
            {
                --SequenceIndex;
                if (draw_sequence[SequenceIndex].is_active)
                    break;
                if (SequenceIndex == 0)
                {
                    NextSequence();
                    break;
                }
            }
        }
        /// <summary>
        /// Covers every entry in the sequence, not just the current one, and includes inactive
        /// drawables.
        /// </summary>
        public static void MakeUndrawable()
        {
            foreach(var entry in draw_sequence)
            {
                foreach(var drawable in entry.drawables)
                {
                    if (drawable == null) continue;
                    drawable.MakeUndrawable();
                }
            }
        }
        /// <summary>
        /// Blocks advancing past the last entry of a sequence marked final, and blocks it while the
        /// current entry is not above the threshold. The test here is at-or-below, while
        /// NextSequence stops only below it. With RequiredCompleteness 0.7 and completeness exactly
        /// 0.7, this reports false even though NextSequence would advance.
        /// </summary>
        public static bool NextIsPossible
        {
            get
            {
                if (!currently_drawing) return false;
                var analyzerSettings = ContourAnalyzisSettings.Instance;
                if (analyzerSettings == null) return false;   
               
                if (flag_final && SequenceIndex >= SequenceCount - 1) return false;
                if(CurrentEntry != null
                    && CurrentEntry.volatile_completeness <= analyzerSettings.RequiredCompleteness)
                    return false;

                return true;
            }
        }
        /// <summary>
        /// A negative MaxUndoSteps means unlimited undo. Otherwise the distance back from the end
        /// is limited. With 5 entries and MaxUndoSteps 2, index 3 gives 5-3=2 and is allowed, while
        /// index 2 gives 3 and is refused.
        /// </summary>
        public static bool PrevIsPossible
        {
            get
            {
                if (!currently_drawing) return false;
                var analyzerSettings = ContourAnalyzisSettings.Instance;
                if (analyzerSettings == null) return false;
                
                if (SequenceIndex == 0) return false;
                if (analyzerSettings.MaxUndoSteps >= 0 &&
                    (SequenceCount - SequenceIndex > analyzerSettings.MaxUndoSteps))
                    return false;

                return true;
            }
        }
        /// <summary>
        /// True when any entry in the sequence is mid-fade, or when the current entry is not yet
        /// fully faded in.
        /// </summary>
        public static bool IsTransitionaryState
        {
            get
            {
                foreach(var entry in draw_sequence)
                if (entry.is_transitionary_state)
                    return true;
                if (CurrentEntry != null)
                {
                    if(!CurrentEntry.is_painting_state)
                    return true;
                }
                return false;
            }
        }
        /// <summary>
        /// Cleared at the start of each Init and set whenever an entry is begun or appended.
        /// </summary>
        public static bool trigger_random_color = false;
        /// <summary>
        /// Per instance. Update compares it with SequenceIndex to detect index changes and restart
        /// the camera easing.
        /// </summary>
        int cached_index = -1;
        /// <summary>
        /// True while ContourAnalyzisSettings holds values that Init overrode. The originals are
        /// kept in the static fields declared further down.
        /// </summary>
        static bool were_global_changes = false;
        /// <summary>
        /// Static and set by the "final" argument. It stops the last entry from ending on
        /// completion, so the stage waits for something else to end it.
        /// </summary>
        static bool flag_final = false;
        /// <summary>
        /// Writes the saved originals back. It also restores ZoneFadeDuration and
        /// DelayBeforeAccept, which Update zeroes while fast-forwarding.
        /// </summary>
        static void RevertGlobalChanges()
        {
            var analyzerSettings = ContourAnalyzisSettings.Instance;
            analyzerSettings.ZoneFadeDuration = ZoneFadeDuration;
            analyzerSettings.DelayBeforeAccept = DelayBeforeAccept;
            analyzerSettings.MarkerScale = MarkerScale;
            analyzerSettings.EraserScale = EraserScale;
            analyzerSettings.NonstopCompletenessCalculations = NonstopCompletenessCalculations;
            analyzerSettings.SufficientCompleteness = SufficientCompleteness;
            analyzerSettings.MarkerBrushPresetID = MarkerBrushPresetID;
            analyzerSettings.EraserBrushPresetID = EraserBrushPresetID;
            analyzerSettings.PaintMode = PaintMode;
        }
        /// <summary>
        /// Drops the sequence without calling MakeUndrawable and replaces the list instead of
        /// clearing it. The saved originals are not written back here.
        /// </summary>
        public static void OnLevelWasLoaded()
        {
            currently_drawing = false;
            draw_sequence = new List<DrawEntry>();
            go_further = false;
            sequence_index = -1;
            were_global_changes = false;
            flag_final = false;
        }
        /// <summary>
        /// With reset, only the current entry's drawables are reset. Without it, the whole sequence
        /// is made undrawable and cleared. Either way, overridden settings are restored and all
        /// static state returns to its initial values.
        /// </summary>
        public static void ForceEndDraw(bool reset)
        {
            if (reset)
            {
                if (CurrentEntry != null)
                    CurrentEntry.Reset();
            }
            else
                ClearSequence();
            if (were_global_changes)
                RevertGlobalChanges();
            OnLevelWasLoaded();
        }
        public static Stage Create(Stage stage, ScenarioEntry source)
        {
            return new Stage_Draw().Setup(stage, source);
        }
        /// <summary>
        /// Snapshot of the settings taken by Init just before it overrides them;
        /// RevertGlobalChanges writes them back.
        /// </summary>
        static float ZoneFadeDuration;
        static float DelayBeforeAccept;
        static float MarkerScale;
        static float EraserScale;
        static bool NonstopCompletenessCalculations;
        static float SufficientCompleteness;
        static int MarkerBrushPresetID;
        static int EraserBrushPresetID;
        static CanvasPainter.PaintModes PaintMode;
        /// <summary>
        /// Positional args 0 and 1 multiply the marker and eraser scale. Named key=value args set
        /// accuracy, brushes, paint mode, nonstop and reset. The bare flags abs, begin, end, final
        /// and auto change mode. For example, "draw 2 0.5 accuracy=0.9" doubles the marker scale,
        /// halves the eraser scale and multiplies SufficientCompleteness by 0.9.
        /// </summary>
        public override void Init(string cmd_name, string[] args)
        {
            var analyzerSettings = ContourAnalyzisSettings.Instance;
            trigger_random_color = false;
            var scale_mul = FloatArgAt(args, 0, 1.0f);
            var scale_mul_eraser = FloatArgAt(args, 1, 1.0f);
            var accuracy = FindFloatArg(args, "accuracy", 1.0f);
            var marker_brush = FindIntArg(args, "marker_brush", analyzerSettings.MarkerBrushPresetID);
            var eraser_brush = FindIntArg(args, "eraser_brush", analyzerSettings.EraserBrushPresetID);
            var paint_mode = FindArg(args, "paint_mode", "").ToLower();
            var nonstop = analyzerSettings.NonstopCompletenessCalculations;
            // Defaults to the current setting, so leaving out "nonstop" keeps whatever is active.
            nonstop = FindIntArg(args, "nonstop", nonstop ? 1 : 0) != 0;
            var abs = ArgsContain(args, "abs");
            var reset = FindIntArg(args, "reset", 0) != 0;
            var begin = ArgsContain(args, "begin");
            var end = ArgsContain(args, "end");
            flag_final = ArgsContain(args, "final");
            flag_auto = ArgsContain(args, "auto");

            // Each channel has an absolute form (R=) and a relative form (R+=). The absolute value
            // is applied first and the offset is then added, so "R=0.5 R+=0.2" gives 0.7. RGB
            // changes happen before the HSV conversion and HSV changes after it.
            var AR = FindArg(args, "R", null);
            var AAR = FindArg(args, "R+", null);
            var AG = FindArg(args, "G", null);
            var AAG = FindArg(args, "G+", null);
            var AB = FindArg(args, "B", null);
            var AAB = FindArg(args, "B+", null);
            var AA = FindArg(args, "A", null);
            var AAA = FindArg(args, "A+", null);
            var AH = FindArg(args, "H", null);
            var AAH = FindArg(args, "H+", null);
            var AS = FindArg(args, "S", null);
            var AAS = FindArg(args, "S+", null);
            var AV = FindArg(args, "V", null);
            var AAV = FindArg(args, "V+", null);

            var entry = new DrawEntry(GatherObjects<GameObject>(), abs);

            if (!end && !entry.is_empty)
            {
                // An earlier change not yet reverted is undone first, so the originals are saved.
                if (were_global_changes)
                    RevertGlobalChanges();
                ZoneFadeDuration = analyzerSettings.ZoneFadeDuration;
                DelayBeforeAccept = analyzerSettings.DelayBeforeAccept;
                MarkerScale = analyzerSettings.MarkerScale;
                EraserScale = analyzerSettings.EraserScale;
                NonstopCompletenessCalculations = analyzerSettings.NonstopCompletenessCalculations;
                SufficientCompleteness = analyzerSettings.SufficientCompleteness;
                MarkerBrushPresetID = analyzerSettings.MarkerBrushPresetID;
                EraserBrushPresetID = analyzerSettings.EraserBrushPresetID;
                PaintMode = analyzerSettings.PaintMode;

                // Overrides are computed from the saved originals, not from the current values, so
                // they do not compound. With an original scale of 1, "draw 2" gives 2, and a later
                // "draw 3" first reverts to 1 and gives 3 rather than 6.
                analyzerSettings.MarkerScale = MarkerScale * scale_mul;
                analyzerSettings.EraserScale = EraserScale * scale_mul_eraser;
                analyzerSettings.NonstopCompletenessCalculations = nonstop;
                analyzerSettings.SufficientCompleteness = SufficientCompleteness * accuracy;
                analyzerSettings.MarkerBrushPresetID = marker_brush;
                analyzerSettings.EraserBrushPresetID = eraser_brush;
                // An empty or unrecognised paint_mode leaves PaintMode as it is.
                switch (paint_mode)
                {
                    case "alpha":
                        analyzerSettings.PaintMode = CanvasPainter.PaintModes.Alpha;
                        break;
                    case "alphamax":
                        analyzerSettings.PaintMode = CanvasPainter.PaintModes.AlphaMax;
                        break;
                    case "add":
                        analyzerSettings.PaintMode = CanvasPainter.PaintModes.Add;
                        break;
                }
                were_global_changes = true;
            }
            else if (were_global_changes)
                RevertGlobalChanges();

            // The entry keeps the scales in force now, and Begin copies them back to the settings.
            // Stepping back to an entry therefore restores that entry's brush sizes.
            entry.MarkerScale = analyzerSettings.MarkerScale;
            entry.EraserScale = analyzerSettings.EraserScale;

            if (!entry.is_empty)
            {
                // Stage_EndDraw sets this flag. The first non-empty draw afterwards starts a fresh
                // sequence instead of adding to the finished one, then clears the flag.
                if (ScenarioPlayer.GetBoolVar("[enddraw]"))
                {
                    ClearSequence();
                    sequence_index = -1;
                    ScenarioPlayer.SetBoolVar("[enddraw]", false);
                }

                if (reset)
                    entry.Reset();

                // Mode choice: "auto" begins the entry outside the sequence, and Update ends it on
                // the first frame. "begin" alone begins it outside the sequence. "end" alone
                // force-ends it. Otherwise, including when both begin and end are given, the entry
                // is appended to the sequence and made current.
                if (flag_auto)
                {
                    auto_draw_entry = entry;
                    entry.Begin();
                    trigger_random_color = true;
                }
                else if (begin && !end)
                {
                    entry.Begin();
                    trigger_random_color = true;
                }
                else if (!begin && end)
                    entry.End(true);
                else
                {
                    draw_sequence.Add(entry);
                    // Going through the setter ends the previously current entry with fade
                    // direction 1 and begins this one.
                    SequenceIndex = SequenceCount - 1;
                    cached_index = SequenceIndex;
                    trigger_random_color = true;

                    // The camera pose at the time of appending. Update eases back to it whenever
                    // the index is on the last entry.
                    cached_camera_pos = Camera.main.transform.position;
                    cached_camera_size = Camera.main.orthographicSize;

                    time_since_index_change = Time.time;
                    starting_pos = cached_camera_pos;
                    starting_size = cached_camera_size;
                    target_pos = cached_camera_pos;
                    target_size = cached_camera_size;
                    splin = new Beldero.Utils.SplineInterpolator
                        (Beldero.Utils.SplineType.Hermite);
                }
            }

            var color = (Color)analyzerSettings.MarkerColor;

            if(AR != null) color.r = ParseFloatDefault(AR, color.r);
            if(AAR != null) color.r += ParseFloatDefault(AAR, 0.0f);

            if(AG != null) color.g = ParseFloatDefault(AG, color.g);
            if(AAG != null) color.g += ParseFloatDefault(AAG, 0.0f);

            if( AB != null) color.b = ParseFloatDefault(AB, color.b);
            if(AAB != null) color.b += ParseFloatDefault(AAB, 0.0f);

            if( AA != null) color.a = ParseFloatDefault(AA, color.a);
            if(AAA != null) color.a += ParseFloatDefault(AAA, 0.0f);

            var colorHSV = (Beldero.Utils.ColorHSV)color;

            if( AH != null) colorHSV.h = ParseFloatDefault(AH, colorHSV.h);
            if(AAH != null) colorHSV.h += ParseFloatDefault(AAH, 0.0f);

            if( AS != null) colorHSV.s = ParseFloatDefault(AS, colorHSV.s);
            if(AAS != null) colorHSV.s += ParseFloatDefault(AAS, 0.0f);

            if( AV != null) colorHSV.v = ParseFloatDefault(AV, colorHSV.v);
            if(AAV != null) colorHSV.v += ParseFloatDefault(AAV, 0.0f);

            colorHSV.Sanitize();
            analyzerSettings.MarkerColor = (Color32)colorHSV;
            
            // An empty entry, or a one-shot begin or end command, finishes immediately.
            // currently_drawing then stays false, which disables NextSequence and PrevSequence.
            is_finished = entry.is_empty;
            is_finished |= begin || end;
            currently_drawing = !is_finished;
        }
        public override void Update()
        {
            // Auto mode ends its entry on the first Update and finishes. Nothing is appended to
            // the sequence.
            if (flag_auto && auto_draw_entry != null)
            {
                auto_draw_entry.End(true);
                is_finished = true;
                if (were_global_changes)
                    RevertGlobalChanges();
                currently_drawing = false;
                return;
            }

            if (CurrentEntry == null)
                is_finished = true;
            if (is_finished) return;

            var analyzerSettings = ContourAnalyzisSettings.Instance;
            // Fast-forward case: with the time scale above 1 and a marker alpha above half of 255,
            // the current entry auto-completes, and fade and accept delays drop to zero until
            // RevertGlobalChanges restores them.
            if (Time.timeScale - 1.0f > float.Epsilon && analyzerSettings.MarkerColor.a > 127)
            {
                CurrentEntry.AutoWin();
                analyzerSettings.ZoneFadeDuration = 0.0f;
                analyzerSettings.DelayBeforeAccept = 0.0f;
            }
            var camera = Camera.main;
            var current_camera_pos = camera.transform.position;
            var current_camera_size = camera.orthographicSize;

            // NextSequence may move the index. The index check below then sees the change in the
            // same frame and starts the camera move.
            if (CurrentEntry.next_on_complete && CurrentEntry.all_complete)
            {
                if (GuiReactionTriggerNext != null)
                    GuiReactionTriggerNext();
                NextSequence();
            }

            // Each index change restarts the easing from wherever the camera is now. The last
            // entry returns to the pose cached when it was appended; any other entry frames its
            // own drawing.
            if (SequenceIndex != cached_index)
            {
                cached_index = SequenceIndex;
                time_since_index_change = Time.time;
                starting_pos = current_camera_pos;
                starting_size = current_camera_size;
                if (SequenceIndex == SequenceCount - 1)
                {
                    target_pos = cached_camera_pos;
                    target_size = cached_camera_size;
                }
                else
                {
                    target_size = CurrentEntry.camera_size;
                    // The target zoom is set for a moment so that RequiredCameraOffset, which
                    // projects through Camera.main, measures the screen rect at the zoom the
                    // camera will reach. Position and size are put back right after.
                    camera.orthographicSize = target_size;
                    var cameraOffset = RequiredCameraOffset();
                    // With no framing correction the target is the entry's stored camera position.
                    // Otherwise the target is the world point under the screen centre shifted by
                    // the needed offset.
                    if (cameraOffset.magnitude <= float.Epsilon)
                    {
                        camera.transform.position = current_camera_pos;
                        target_pos = CurrentEntry.camera_pos;
                    } else
                    {
                        camera.transform.position = current_camera_pos;
                        var camera_cross = cameraOffset;
                        var center = new Vector3(Screen.width, Screen.height) * 0.5f;
                        target_pos = camera.ScreenToWorldPoint(center + camera_cross);
                    }
                    camera.orthographicSize = current_camera_size;
                }
            }
            // Only x and y are eased; the camera keeps its own depth.
            target_pos.z = current_camera_pos.z;

            var cam_time = Time.time - time_since_index_change;
            // Normalised time since the index changed: 0 at the change and 1 after
            // CameraRelaxationTime seconds, clamped.
            cam_time = Mathf.Clamp01(cam_time / analyzerSettings.CameraRelaxationTime);
            var hermite = splin[cam_time];
            // The two blend weights are taken from the spline sample, and start and target pose
            // are combined with them for both position and size.
            var z1 = hermite.x + hermite.y - hermite.w;
            var z2 = hermite.z + 2.0f * hermite.w;

            current_camera_pos = starting_pos * z1 + target_pos * z2;
            current_camera_size = starting_size * z1 + target_size * z2;
            camera.transform.position = current_camera_pos;
            camera.orthographicSize = current_camera_size;

            // The finishing checks run only on the last entry, and only after the camera has
            // settled.
            if (SequenceIndex == SequenceCount - 1
                && cam_time >= 1.0f)
            {
                // Counts when the user asked to go past the end (go_further) and the entry is
                // above the threshold, even though not all drawables report complete. go_further
                // is consumed here.
                bool margin_ok = go_further
                    && CurrentEntry.total_completeness > analyzerSettings.RequiredCompleteness;

                bool i_think_it_done = 
                    (CurrentEntry.all_complete || margin_ok)
                    && !flag_final;
                go_further = false;

                if (
                    CurrentEntry.all_complete
                    && CurrentEntry.drawing_enabled
                    && !flag_final)
                {
                    if (GuiReactionTriggerNext != null)
                        GuiReactionTriggerNext();
                }
                
                // The order matters: is_finished reads can_finish before it is updated. The stage
                // therefore finishes at least one Update after the entry stops drawing, which lets
                // the ending fade start first.
                if (i_think_it_done)
                    CurrentEntry.End();
                if (can_finish) is_finished = true;
                if (!CurrentEntry.is_drawing)
                    can_finish = true;
                if (is_finished)
                    RevertGlobalChanges();
            }

            
            currently_drawing = !is_finished;
        }
        
        /// <summary>
        /// The screen-space shift that puts the drawing back where it sat on screen when its entry
        /// was made. On an 800x600 screen with cam_offset (0.25,0), the offset is 200 pixels; a
        /// rect centred at (700,300) gives (700,300) minus (200,0) minus (400,300), which is
        /// (100,0).
        /// </summary>
        Vector3 RequiredCameraOffset()
        {
            var drawing_screen_rect = CurrentEntry.screen_rect;
            var screenSize = new Vector2(Screen.width, Screen.height);
            var ent_cam_offs = CurrentEntry.cam_offset.Mul(screenSize);

            return (drawing_screen_rect.center - ent_cam_offs - screenSize * 0.5f).To3D();
        }

        /// <summary>
        /// Per-instance camera easing state. Init sets it when appending, and Update resets it on
        /// each index change.
        /// </summary>
        Vector3 cached_camera_pos;
        float cached_camera_size;

        float time_since_index_change;
        Vector3 target_pos;
        Vector3 starting_pos;

        float target_size;
        float starting_size;

        Beldero.Utils.SplineInterpolator splin;

        bool flag_auto;
        DrawEntry auto_draw_entry;

        /// <summary>
        /// Set once the current entry stops drawing on the last step; the next Update then finishes
        /// the stage.
        /// </summary>
        bool can_finish;
    }

    //----------------//
    // SET MOUSE BTNS //
    //----------------//
    [StageAttribute("setmousebtn")]
    public class Stage_SetMouseBtn : Stage
    {
        public static Stage Create(Stage stage, ScenarioEntry source)
        {
            return new Stage_SetMouseBtn().Setup(stage, source);
        }
        /// <summary>
        /// Arg 0 is the button index and arg 1 is the state; any nonzero value presses. Missing or
        /// unparseable args read as 0.
        /// </summary>
        public override void Init(string cmd_name, string[] args)
        {
            int btn = IntArgAt(args, 0);
            bool state = IntArgAt(args, 1) != 0;
            MouseEmulator.Instance.SetButton(btn, state);
            is_finished = true;
        }
    }

    //-------------//
    // FIXED STEPS //
    //-------------//
    [StageAttribute("fixedstep")]
    public class Stage_FixedStep : Stage
    {
        public static Stage Create(Stage stage, ScenarioEntry source)
        {
            return new Stage_FixedStep().Setup(stage, source);
        }
        /// <summary>
        /// A missing or unparseable argument gives 0.02 seconds.
        /// </summary>
        public override void Init(string cmd_name, string[] args)
        {
            Time.fixedDeltaTime = FloatArgAt(args, 0, 0.02f);
            is_finished = true;
        }
    }

    //----------------------//
    // CLEAR ALL TEMP SAVES //
    //----------------------//
    [StageAttribute("clear_tmp_saves")]
    public class Stage_Clear_Tmp_Saves : Stage
    {
        public static Stage Create(Stage stage, ScenarioEntry source)
        {
            return new Stage_Clear_Tmp_Saves().Setup(stage, source);
        }
        public override void Init(string cmd_name, string[] args)
        {
            ScenarioStages.Stage_Draw.ClearSequence();
            ContourDrawable.TemporarySaves_Clear();
            is_finished = true;
        }
        /// <summary>
        /// Found by name in GatherStages and stored as this command's scenario-init hook, so
        /// temporary saves are dropped whenever a scenario starts.
        /// </summary>
        public static void OnScenarioInit()
        {
            ScenarioStages.Stage_Draw.ClearSequence();
            ContourDrawable.TemporarySaves_Clear();
        }
        public static void OnLevelWasLoaded()
        {
            ScenarioStages.Stage_Draw.ClearSequence();
            ContourDrawable.TemporarySaves_Clear();
        }
    }

    //--------------------//
    // MAKE AND LEAVE ALL //
    //--------------------//
    [StageAttribute("enddraw")]
    public class Stage_EndDraw : Stage
    {
        public static Stage Create(Stage stage, ScenarioEntry source)
        {
            return new Stage_EndDraw().Setup(stage, source);
        }
        /// <summary>
        /// Records the progress id, clears the draw sequence, makes the temporary saves final, and
        /// sets "[enddraw]" so that the next draw command starts a new sequence. "reset" is
        /// searched from index 1, so argument 0 is always read as the id.
        /// </summary>
        public override void Init(string cmd_name, string[] args)
        {
            int persId = IntArgAt(args, 0, 0);
            bool reset = ArgsContain(args, "reset", 1);
            EndPers(persId, reset);
            ScenarioStages.Stage_Draw.ClearSequence();
            ContourDrawable.TemporarySaves_MakeFinal();
            ScenarioPlayer.SetBoolVar("[enddraw]", true);
            ScenarioStages.Stage_Draw.MakeUndrawable();
            System.GC.Collect();
            Resources.UnloadUnusedAssets();
            is_finished = true;
        }

        /// <summary>
        /// Loads the stored value into the scenario variable so scripts can read it from the start.
        /// </summary>
        public static void OnScenarioInit()
        {
            ScenarioPlayer.SetIntVar("[endpers]",
                PlayerPrefs.GetInt("[endpers]", 0), false);
        }

        /// <summary>
        /// Keeps the highest id seen unless asked to reset. With 5 stored and 3 given, 5 is kept;
        /// with reset, 3 replaces it. The value goes both to PlayerPrefs and to the scenario
        /// variable.
        /// </summary>
        public static void EndPers(int curr_pers_id, bool reset_pers_id)
        {
            var end_pers = Mathf.Max(curr_pers_id,
                PlayerPrefs.GetInt("[endpers]", 0));
            if (reset_pers_id)
                end_pers = curr_pers_id;
            ScenarioPlayer.SetIntVar("[endpers]", end_pers, false);
            PlayerPrefs.SetInt("[endpers]", end_pers);
            PlayerPrefs.Save();
        }
    }

    //---------------//
    // LOAD USER TEX //
    //---------------//
    [StageAttribute("loadtex")]
    public class Stage_LoadTex : Stage
    {
        /// <summary>
        /// Counts of drawables visited and of those with an existing user painting. Only
        /// loaded_count is used, to set the result variable.
        /// </summary>
        int loaded_count = 0;
        int drawable_count = 0;
        public static Stage Create(Stage stage, ScenarioEntry source)
        {
            return new Stage_LoadTex().Setup(stage, source);
        }
        /// <summary>
        /// "children" defaults to 1, which walks each gathered object's hierarchy. "reset": 0 only
        /// loads, 1 only resets, and any other value resets and then loads. "var=name" stores
        /// whether at least one user painting was found.
        /// </summary>
        public override void Init(string cmd_name, string[] args)
        {
            bool include_children = FindIntArg(args, "children", 1) != 0;
            int reset_type = FindIntArg(args, "reset", 0);
            var varname = FindArg(args, "var", "");

            foreach (var obj in GatherObjects<GameObject>())
            {
                if (!include_children)
                {
                    var drawable = obj.GetComponent<ContourDrawable>();
                    if (drawable != null)
                        LoadTex(drawable, reset_type);
                }
                else
                {
                    obj.transform.WalkHierarchy<ContourDrawable>((drawable) =>
                    {
                        LoadTex(drawable, reset_type);
                    });
                }
            }

            if (!string.IsNullOrEmpty(varname))
                ScenarioPlayer.SetBoolVar(varname, loaded_count != 0, true);
            is_finished = true;
        }
        private void LoadTex(ContourDrawable drawable, int reset_type)
        {
            if (reset_type != 0)
                drawable.ResetDrawable();
            if (reset_type != 1)
                drawable.ForceLoadUserPainting();
            ++drawable_count;
            if (drawable.UserPaintingExists)
                ++loaded_count;
        }
    }

    //-------------//
    // STAGES INFO //
    //-------------//
    [System.AttributeUsage(System.AttributeTargets.Class, AllowMultiple = true)]
    public class StageAttribute : System.Attribute
    {
        /// <summary>
        /// The name scripts use. GatherStages uses it as the registry key, so it must be unique
        /// across all stages.
        /// </summary>
        public string CmdName { get; private set; }
        public bool Foldout { get; private set; }
        public StageAttribute(string name, bool foldout = false)
        {
            CmdName = name;
            Foldout = foldout;
        }
    }
    /// <summary>
    /// One record per registered command name, filled by GatherStages. Creator builds the stage,
    /// and the two optional hooks run on scenario start and level load.
    /// </summary>
    public class StageInfo
    {
        public string CmdName = "";
        public delegate Stage StageCreator(Stage stage, ScenarioEntry source);
        public StageCreator Creator;
        public System.Action OnScenarioInit;
        public System.Action OnLevelWasLoaded;
        public bool Foldout;
    }
}
