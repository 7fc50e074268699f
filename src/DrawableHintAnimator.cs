/*
 * Animates a hint hand that traces a drawable's paint paths to show how to draw it. SetDrawable
 * stores the drawable and its paths. Update waits out the hint delay, then calls Restart to clear
 * path usage and pick a first path. Each frame the hand then moves a screen-relative distance
 * through waypoints from CurrentWaypoint, WrappedPointID and SelectNextWaypoint, and
 * FindNearestPath picks each next unused path. When the paths run out, the hand heads back to its
 * initial position and hides; with UseFade, long jumps fade out and back in, and progress can
 * drive the MouseEmulator singleton and is announced through Messenger broadcasts.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using Beldero.Utils;
using Object = UnityEngine.Object;

[MonoBehaviourSingleton(OnlyActive = true, AutoCreate = false)]
public class DrawableHintAnimator : MonoBehaviourSingleton<DrawableHintAnimator>
{
    //===============================================================================

    public float painting_pause = 0.25f;
    [Header("Delay to start animation seq")]
    public float wait_initial = 5f;
    public float wait_usual = 10f;

    /// <summary>
    /// When false, SetDrawable resets the wait to wait_initial for every new drawable.
    /// </summary>
    public bool wait_intial_only_once = true;

    [Header("Mouse drive")]
    public bool DriveMouse;
    /// <summary>
    /// DontHide keeps the renderer enabled when HideHand is called without force, and AlwaysHide
    /// keeps it disabled on ShowHand; either way hand_is_hidden still records the logical state
    /// that Update relies on.
    /// </summary>
    [Header("Hand visibility")]
    public bool DontHide;

    public bool AlwaysHide;
    /// <summary>
    /// On first initialisation this replaces the settings' drawing zone material with a copy whose
    /// three colours have zero alpha.
    /// </summary>
    public bool HideZone;


    /// <summary>
    /// ForceAppear restarts the hint at once and sets the drawable's press time to -1;
    /// ForceDisappear hides a visible hand on every frame.
    /// </summary>
    public bool ForceAppear;
    public bool ForceDisappear;

    [Header("Moving")]
    public float attraction_max = 0.5f;

    public float attraction = 10f;
    /// <summary>
    /// Fraction of the smaller world-space screen side travelled per second.
    /// </summary>
    public float speed = 0.5f;
    /// <summary>
    /// Rounded to an int. Above zero, user presses delay or stop the hint; at zero they are ignored
    /// until a Restart runs with path_counter above zero.
    /// </summary>
    public float ReactToUser = 1f;
    private bool react_to_user = true;

    [Header("Misc")]
    public bool OnTopOfEverything = true;

    /// <summary>
    /// With UseFade, a waypoint farther than FadeDistance world units is reached by fading out over
    /// FadeTime seconds, jumping, then fading in over another FadeTime.
    /// </summary>
    public bool UseFade = true;
    public float FadeTime = 0.3f;
    public float FadeDistance = 20f;

    //===============================================================================

    private float wait_period;

    /// <summary>
    /// fade_direction is non-zero while a fade runs; fade_time_start is the moment it began,
    /// possibly back-dated within a frame.
    /// </summary>
    private int fade_direction;
    private float fade_time_start;

    //===============================================================================

    public Vector2 initial_pos = new Vector2(0.5f, -0.05f);
    /// <summary>
    /// initial_pos is in screen fractions: (0.5, -0.05) on a 1920x1080 screen maps to pixel (960,
    /// -54), just below the bottom centre, and then to world space on the drawable's z.
    /// </summary>
    private Vector3 AbsInitialPos
    {
        get
        {
            Vector3 p = new Vector3(initial_pos.x * Screen.width, initial_pos.y * Screen.height);
            Vector3 pw = Camera.main.ScreenToWorldPoint(p);
            pw.z = drawable_tfm.position.z; //Share widget's "plane"
            return pw;
        }
    }

    [Header("Playmaker Events (optional)")]
    public bool UsePlaymakerEvent;

    public string PlaymakerEventSetDrawable = "SetDrawable";
    public string PlaymakerEventIterationStart = "IterationStart";
    public string PlaymakerEventIterationEnd = "IterationEnd";

    public void SetDrawable(ContourDrawable drawable)
    {
        // Re-read for every new drawable, so a reaction turned on by Restart is reset here.
        react_to_user = Mathf.RoundToInt(ReactToUser) > 0;

        if (!wait_intial_only_once)
        {
            wait_period = wait_initial;
        }

        // Counts drawables set; from the second one on, Update stops the hint whenever a press is
        // recorded.
        drawable_counter++;

        // The renderer is fetched before hiding because HideHand uses it.
        InitHandRenderer();
        HideHand();

        // The parameter shadows the field, so only the field is cleared here. An early return
        // below leaves the animator idle, since Update stops while the field is null.
        this.drawable = null;
        drawable_tfm = null;
        paint_paths = null;
        used_paths = null;

        // The fields were just cleared, so this message carries no drawable.
        Broadcast("SetDrawable");

        if (drawable == null || !drawable.ShowHintAnimation)
        {
            return;
        }

        ContourDerivativeInfo di = drawable.deriv_info;
        if (di == null)
            return;

        ContourMetadata md = di.Metadata;
        if (md == null)
            return;

        List<PaintPath> pp = md.PaintPaths;
        if (pp == null)
            return;
        if (pp.Count == 0)
            return;

        // Only a drawable with the hint enabled and at least one paint path is stored;
        // time_since_hint starts the wait timer now.
        this.drawable = drawable;
        drawable_tfm = drawable.transform;
        drawable_rect = drawable.DrawingZoneFullRect;
        paint_paths = pp;
        used_paths = new bool[pp.Count];
        time_since_hint = Time.time;
        is_paused = 0;
    }

    private ContourDrawable drawable;
    private Transform drawable_tfm;
    /// <summary>
    /// drawable_rect maps the normalised path points into the drawable's local space; used_paths
    /// marks paths already traced in this sequence.
    /// </summary>
    private Rect drawable_rect;
    private List<PaintPath> paint_paths;
    private bool[] used_paths;

    /// <summary>
    /// current_path_id is -1 when no path is left, point_id_offset is the walk's starting point,
    /// point_counter counts the points stepped, and point_direction is +1 or -1.
    /// </summary>
    private int current_path_id;
    private int path_counter;
    private int point_id_offset;
    private int point_counter;
    private int point_direction;

    private int drawable_counter;

    /// <summary>
    /// Picks the next path from the hand's position and marks it used. The position is moved into
    /// the drawable's local space and normalised by drawable_rect, the same space as the path
    /// points.
    /// </summary>
    private void FindNearestPath()
    {
        var min_dist = float.PositiveInfinity;
        var best_path_id = -1;
        var best_point_id = 0;

        Vector2 local_pos = drawable_tfm.worldToLocalMatrix.MultiplyPoint3x4(transform.position).To2D();
        local_pos = (local_pos - drawable_rect.min()).Div(drawable_rect.size());

        // With an explicit order, indices are 1-based and signed, so -3 means path 2 walked back
        // from its last point; only the first unused entry is taken.
        if (drawable.PaintPath_HasOrder)
        {
            foreach(int signed_i in drawable.PaintPath_Indices())
            {
                int i = Mathf.Abs(signed_i)-1;
                if (!used_paths[i])
                {
                    int sign = Math.Sign(signed_i);
                    FindClosestPoint(i, sign, local_pos, ref min_dist, ref best_path_id, ref best_point_id);
                    break;
                }
            }
        }
        else
        {
            // Otherwise every unused path competes, and the start point nearest the hand wins.
            for (int i = 0; i < paint_paths.Count; i++)
            {
                if (!used_paths[i])
                {
                    FindClosestPoint(i, 0, local_pos, ref min_dist, ref best_path_id, ref best_point_id);
                }
            }
        }

        current_path_id = best_path_id;
        point_id_offset = best_point_id;
        point_counter = 0;

        // If no path remains, current_path_id stays -1, which sends the hand back to
        // AbsInitialPos.
        if (current_path_id >= 0)
        {
            used_paths[current_path_id] = true;
            path_counter++;
        }
    }

    /// <summary>
    /// Updates the best candidate by squared distance. A looped path may start at any point, while
    /// an open path starts only at an end, with point_direction set to walk away from it. A
    /// non-zero sign forces that end and overwrites the best whatever the distance.
    /// </summary>
    private void FindClosestPoint(int i, int sign, Vector2 p0, 
                                     ref float best_dist, ref int best_path_id, ref int best_point_id)
    {
        float dist0;
        int point_id;
        Vector2 diff;

        PaintPath p = paint_paths[i];

        if (p.looped)
        {
            for (point_id = 0; point_id<p.Points.Count; point_id++)
            {
                diff = p.Points[point_id] - p0;
                dist0 = diff.sqrMagnitude;
                if (dist0 < best_dist)
                {
                    best_dist = dist0;
                    best_path_id = i;
                    best_point_id = point_id;
                    point_direction = sign == 0 ? 1 : sign;
                }
            }
            return;
        }

        if (sign < 0)
        {
            point_id = p.Points.Count-1;
            diff = p.Points[point_id] - p0;
            dist0 = diff.sqrMagnitude;
            best_dist = dist0;
            best_path_id = i;
            best_point_id = point_id;
            point_direction = -1;
            return;
        }

        if (sign > 0)
        {
            point_id = 0;
            diff = p.Points[point_id] - p0;
            dist0 = diff.sqrMagnitude;
            best_dist = dist0;
            best_path_id = i;
            best_point_id = point_id;
            point_direction = 1;
            return;
        }

        point_id = 0;
        diff = p.Points[point_id] - p0;
        dist0 = diff.sqrMagnitude;
        if (dist0 < best_dist)
        {
            best_dist = dist0;
            best_path_id = i;
            best_point_id = point_id;
            point_direction = 1;
        }

        point_id = p.Points.Count - 1;
        diff = p.Points[point_id] - p0;
        dist0 = diff.sqrMagnitude;
        if (dist0 < best_dist)
        {
            best_dist = dist0;
            best_path_id = i;
            best_point_id = point_id;
            point_direction = -1;
        }
    }

    //===============================================================================

    private Renderer hand_renderer;

    /// <summary>
    /// Called from Start, SetDrawable and Restart, and always resets any fade. The forced hide, the
    /// wait reset and the zone material swap run only the first time hand_renderer is found.
    /// </summary>
    private void InitHandRenderer()
    {
        bool initialized_before = hand_renderer != null;
        hand_renderer = GetComponentInChildren<Renderer>();
        // Reading material gives this renderer its own instance, so raising its render queue
        // affects only the hand.
        if (OnTopOfEverything)
        {
            hand_renderer.material.renderQueue = 5002;
        }
        fade_direction = 0;
        if (!initialized_before)
        {
            HideHand(force: true);
            wait_period = wait_initial;

            if (HideZone)
            {
                // The copy has all three zone colours made fully transparent and is then assigned
                // back to the shared settings.
                var m = MonoBehaviourSingleton<ContourAnalyzisSettings>.Instance.DrawingZoneMaterial.CopyMaterial().MarkGC();

                //effect color
                Color cG = m.GetColor("_ColorG");
                Color cB = m.GetColor("_ColorB");
                //bg color
                Color cA = m.GetColor("_ColorA");

                m.SetColor("_ColorG", cG.SetA(0));
                m.SetColor("_ColorB", cB.SetA(0));
                m.SetColor("_ColorA", cA.SetA(0));

                MonoBehaviourSingleton<ContourAnalyzisSettings>.Instance.DrawingZoneMaterial = m;
            }

        }
    }

    void Start()
    {
        InitHandRenderer();
    }

    //===============================================================================

    private int restart_counter;

    /// <summary>
    /// has_prev_waypoint and has_next_waypoint decide whether a fade shows the hand before and
    /// after a jump.
    /// </summary>
    private bool hand_is_hidden;
    private bool has_prev_waypoint;
    private bool has_next_waypoint;

    /// <summary>
    /// Scales the path point by drawable_rect into local space, then m, the drawable's
    /// local-to-world matrix, takes it into world space.
    /// </summary>
    private Vector3 CurrentWaypoint(Matrix4x4 m)
    {
        // With no path left the target is the home position. Without fades the pause state becomes
        // 2, and a pending pause of state 1 has its end moved to painting_pause from now.
        if (current_path_id < 0)
        {
            if (DriveMouse && DontHide)
            {
                drawable = null;
            }

            if (!UseFade)
            {
                if (is_paused == 1)
                {
                    time_to_unpause = Time.time + painting_pause;
                }
                is_paused = 2;
            }

            return AbsInitialPos;
        }

        PaintPath path = paint_paths[current_path_id];
        Vector3 pos = (path.Points[WrappedPointID(path)].Mul(drawable_rect.size()) + drawable_rect.min()).To3D();
        pos = m.MultiplyPoint3x4(pos);
        return pos;
    }

    /// <summary>
    /// Walks from point_id_offset in point_direction and wraps. With 10 points, offset 7 and
    /// counter 3, forward gives 10 % 10 = 0 and backward gives 7 - 3 = 4.
    /// </summary>
    private int WrappedPointID(PaintPath path = null)
    {
        if (path == null)
            path = paint_paths[current_path_id];
        int id = point_counter % path.Points.Count;
        if (point_direction < 0)
            id = -id;
        id = point_id_offset + id;
        if (id < 0)
            id += path.Points.Count;
        id %= path.Points.Count;
        return id;
    }

    //returns False if path ended
    private bool SelectNextWaypoint()
    {
        // No path: hide, use wait_usual before the next sequence, and report the end.
        if (current_path_id < 0)
        {
            HideHand();
            wait_period = wait_usual;

            if (DriveMouse)
            {
                drawable = null;
            }

            has_next_waypoint = false;
            return false;
        }

        // Without fades, the hand stops for painting_pause seconds on reaching the first path's
        // start point.
        if (!UseFade && path_counter <= 1 && point_counter == 0)
        {
            time_to_unpause = Time.time + painting_pause;
            is_paused = 1;
        }

        PaintPath path = paint_paths[current_path_id];
        // Capped at the point count; reaching it means every point was visited, so the next path
        // is chosen from this position.
        point_counter = Mathf.Min(point_counter + 1, path.Points.Count);
        if (point_counter == path.Points.Count)
        {
            FindNearestPath();
        }
        has_prev_waypoint = true;
        has_next_waypoint = current_path_id >= 0;
        return current_path_id >= 0;
    }

    private float time_since_hint;
    private float time_to_unpause;
    private int is_paused;

    /// <summary>
    /// Starts a new sequence: clears the used paths, places the hand, picks the first path and
    /// shows the hand. With DriveMouse and DontHide, restarts after the first keep the hand where
    /// it is.
    /// </summary>
    private void Restart()
    {
        if (path_counter > 0 && Mathf.RoundToInt(ReactToUser) == 0)
        {
            react_to_user = true;
        }

        restart_counter++;
        for (int i = 0; i < used_paths.Length; i++)
            used_paths[i] = false;
        path_counter = 0;
        if (restart_counter <= 1 || !DriveMouse || !DontHide)
        {
            transform.position = AbsInitialPos;
        }
        FindNearestPath();
        InitHandRenderer();
        ShowHand();
        is_paused = 0;
        has_prev_waypoint = false;
        has_next_waypoint = true;
    }

    private void Stop()
    {
        drawable = null;
        HideHand();
        has_prev_waypoint = false;
        has_next_waypoint = false;
    }

    private void HideHand(bool force = false)
    {
        if (!DontHide || force) 
            hand_renderer.enabled = false;
        hand_is_hidden = true;
    }

    private void ShowHand(bool force = false)
    {
        if (!AlwaysHide || force)
            hand_renderer.enabled = true;
        hand_is_hidden = false;
    }

    /// <summary>
    /// Sends only when a listener is registered for the prefixed name, passing the drawable's game
    /// object or null.
    /// </summary>
    private void Broadcast(string evt_name)
    {
        string message = "DrawableHintAnimator_" + evt_name;
        if (Messenger.eventTable.ContainsKey(message))
        {
            Messenger.Broadcast(message, drawable_tfm ? drawable_tfm.gameObject : null);
        }
    }

    /// <summary>
    /// Each frame: stop without an enabled drawable, decide from the last press and the waits
    /// whether the hint may show, then advance the hand.
    /// </summary>
    void Update()
    {
        if (drawable == null)
        {
            if (DriveMouse)
            {
                MonoBehaviourSingleton<MouseEmulator>.Instance.SetButton(0, false);
            }
            Stop();
            return;
        }
        else if (!drawable.DrawingEnabled)
        {
            Stop();
            return;
        }

        if (ForceAppear)
        {
            drawable.TimeSinceMousePress = -1;
        }

        // Compared against Time.time below; -1 or less means no press counts.
        float no_hint_if_wait_after = drawable.TimeSinceMousePress;

        if (DriveMouse)
        {
            MonoBehaviourSingleton<MouseEmulator>.Instance.UserInput = false;
            no_hint_if_wait_after = -1;
        }

        if (!react_to_user)
            no_hint_if_wait_after = -1;

        // From the second drawable on, any recorded press stops the hint; on the first one it only
        // switches the delay to wait_usual.
        if (drawable_counter > 1)
        {
            if (no_hint_if_wait_after > 0)
            {
                Stop();
                return;
            }
        }
        else
        {
            if (no_hint_if_wait_after > 0)
            {
                wait_period = wait_usual;
            }
        }

        if (hand_is_hidden)
        {
            // A hidden hand restarts once wait_period has passed since the later of the last hint
            // frame and the last press: last hint at 20 s, no press and a 10 s wait restart it
            // after 30 s.
            float no_hint_until = Mathf.Max(time_since_hint, no_hint_if_wait_after) + wait_period;
            if (ForceAppear || Time.time > no_hint_until)
            {
                Restart();
                Broadcast("IterationStart");
            }
            else
            {
                return;
            }
        }
        else
        {
            // A visible hand refreshes the hint time and hides if a press happened within the last
            // wait_period seconds.
            time_since_hint = Time.time;
            float no_hint_until = no_hint_if_wait_after + wait_period;
            if (ForceDisappear || Time.time <= no_hint_until)
            {
                HideHand();
                Broadcast("IterationEnd");
                return;
            }
        }

        bool sent_down = false;
        bool sent_up = false;

        // Movement is frozen until time_to_unpause.
        if (Time.time >= time_to_unpause)
        {
            //screen size
            Vector3 screen_zero = Camera.main.ScreenToWorldPoint(Vector3.zero);
            Vector3 screen_h = Camera.main.ScreenToWorldPoint(new Vector3(Screen.width, 0));
            Vector3 screen_v = Camera.main.ScreenToWorldPoint(new Vector3(0, Screen.height));
            Vector3 screen_dh = screen_h - screen_zero;
            Vector3 screen_dv = screen_v - screen_zero;

            float time = Time.time;
            float dt = Time.deltaTime;
            // Travel budget for this frame: a smaller screen side of 10 world units, speed 0.5 and
            // dt 0.02 give 0.1 units.
            float displacement = Mathf.Min(screen_dv.magnitude, screen_dh.magnitude) * speed * dt;
            float displacement_left = displacement;

            Vector3 pos = transform.position;
            Matrix4x4 m = drawable_tfm.localToWorldMatrix;

            // The budget may be spent across several waypoints in one frame, and each arrival
            // takes the next target.
            while (displacement_left > 0)
            {
                Vector3 tgt = CurrentWaypoint(m);
                pos.z = tgt.z;
                Vector3 delta = tgt - pos;
                float dd = delta.magnitude;

                if (UseFade)
                {
                    if (fade_direction != 0)
                    {
                        // Timeline in FadeTime units: from 0 to 1 the hand fades out in place,
                        // from 1 to 2 it sits at the target and fades in, and after that the
                        // leftover time resumes movement.
                        float t = (time - fade_time_start) / FadeTime;
                        Material mat = hand_renderer.material;
                        if (t < 1)
                        {
                            if (has_prev_waypoint)
                                mat.color = mat.color.SetA(1-t);
                            else
                                mat.color = mat.color.SetA(0);
                            break;
                        }
                        if (t < 2)
                        {
                            pos = tgt;
                            if (has_next_waypoint)
                                mat.color = mat.color.SetA(t - 1);
                            else
                                mat.color = mat.color.SetA(0);
                            break;
                        }
                        pos = tgt;
                        // Time past the fade's end; the budget and dt are scaled to it, so
                        // FadeTime 0.3 and t 2.2 leave 0.06 s of motion.
                        float op_left = (t-2)*FadeTime;
                        float mul = op_left / dt;
                        displacement *= mul;
                        displacement_left *= mul;
                        dt = op_left;
                        fade_direction = 0;
                        continue;
                    }
                    else if (dd > FadeDistance)
                    {
                        /*
                        The remaining displacement is time_since_fade_start*speed
                        Counting from when fade is complete,
                        when remaining displacement is displacement_left.
                        */
                        dt *= displacement_left / displacement;
                        // Back-dating by the unspent share of the frame makes the fade clock
                        // include it.
                        fade_time_start = time - dt;
                        displacement = displacement_left;
                        fade_direction = -1;
                        continue;
                    }
                }

                // Reaching the target presses the emulated button and takes dd from the budget.
                // Running out of paths releases the button and ends this frame's motion.
                if (dd <= displacement_left)
                {
                    sent_down = true;

                    pos = tgt;
                    displacement_left -= dd;

                    if (!SelectNextWaypoint())
                    {
                        displacement_left = 0;
                        sent_up = true;
                    }
                }
                else
                {
                    // Otherwise the whole remaining budget is spent moving toward the target.
                    pos += delta * (displacement_left / dd);
                    displacement_left = 0;
                }
            }

            transform.position = pos;
        }

        if (sent_up)
        {
            Broadcast("IterationEnd");
        }

        // The emulated mouse follows the hand, with its button held only on frames where a
        // waypoint was reached.
        if (DriveMouse)
        {
            MonoBehaviourSingleton<MouseEmulator>.Instance.SetPos(transform.position);
            MonoBehaviourSingleton<MouseEmulator>.Instance.SetButton(0, sent_down);
        }

        if (!DriveMouse)
        {
            // Without DriveMouse, the emulator follows the hand only while the user holds neither
            // mouse button.
            if (!InputMT.GetMouseButton(0) && !InputMT.GetMouseButton(1))
            {
                MonoBehaviourSingleton<MouseEmulator>.Instance.SetPos(transform.position);
            }
        }
    }
}
