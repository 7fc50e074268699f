// Stand-in for the TouchKit gesture kit: a small working kit with the tap, pan, swipe and
// long-press recognisers that the scripts use, fed from Input each frame by its own object.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public enum TKGestureRecognizerState { Possible, Began, RecognizedAndStillRecognizing, Recognized, FailedOrEnded }

[Flags]
public enum TKSwipeDirection { Left = 1, Right = 2, Up = 4, Down = 8, Horizontal = Left | Right, Vertical = Up | Down, All = Horizontal | Vertical }

/// <summary>A screen rectangle in pixels.</summary>
public struct TKRect
{
    public float x, y, width, height;

    public TKRect(float x, float y, float width, float height) { this.x = x; this.y = y; this.width = width; this.height = height; }
    public TKRect(float width, float height, Vector2 center) : this(center.x - width / 2, center.y - height / 2, width, height) { }

    public bool contains(Vector2 p) => p.x >= x && p.x <= x + width && p.y >= y && p.y <= y + height;
}

public abstract class TKAbstractGestureRecognizer
{
    public bool enabled = true;
    public TKRect? boundaryFrame;
    public TKGestureRecognizerState state = TKGestureRecognizerState.Possible;

    protected readonly List<Touch> trackingTouches = new List<Touch>();
    protected static float Cm(float pixels) => pixels / TouchKit.instance.ScreenPixelsPerCm;

    /// <summary>The mean screen point of the tracked touches.</summary>
    public Vector2 touchLocation() {
        if (trackingTouches.Count == 0) return Vector2.zero;
        var sum = Vector2.zero;
        foreach (var t in trackingTouches) sum += t.position;
        return sum / trackingTouches.Count;
    }

    internal void Process(Touch[] touches) {
        if (!enabled) return;
        var began = touches.Where(t => t.phase == TouchPhase.Began && (boundaryFrame == null || boundaryFrame.Value.contains(t.position))).ToList();
        for (int i = 0; i < trackingTouches.Count; i++) {
            int id = trackingTouches[i].fingerId;
            var now = touches.Where(t => t.fingerId == id).ToList();
            if (now.Count > 0) trackingTouches[i] = now[0];
        }
        if (began.Count > 0) {
            if (state == TKGestureRecognizerState.FailedOrEnded || state == TKGestureRecognizerState.Recognized) state = TKGestureRecognizerState.Possible;
            trackingTouches.AddRange(began);
            TouchesBegan(began);
        }
        var moved = trackingTouches.Where(t => t.phase == TouchPhase.Moved).ToList();
        if (moved.Count > 0) TouchesMoved(moved);
        var ended = trackingTouches.Where(t => t.phase == TouchPhase.Ended || t.phase == TouchPhase.Canceled).ToList();
        if (ended.Count > 0) {
            TouchesEnded(ended);
            trackingTouches.RemoveAll(t => ended.Any(e => e.fingerId == t.fingerId));
            if (trackingTouches.Count == 0 && state != TKGestureRecognizerState.Recognized) state = TKGestureRecognizerState.Possible;
        }
        Tick();
    }

    protected virtual void TouchesBegan(List<Touch> touches) { }
    protected virtual void TouchesMoved(List<Touch> touches) { }
    protected virtual void TouchesEnded(List<Touch> touches) { }
    protected virtual void Tick() { }
}

public class TKTapRecognizer : TKAbstractGestureRecognizer
{
    public event Action<TKTapRecognizer> gestureRecognizedEvent;
    readonly float m_maxDuration, m_maxMoveCm;
    float m_start;
    Vector2 m_from;

    public TKTapRecognizer(float maxDurationForTapConsideration, float maxDeltaMovementForTapConsideration) {
        m_maxDuration = maxDurationForTapConsideration;
        m_maxMoveCm = maxDeltaMovementForTapConsideration;
    }

    protected override void TouchesBegan(List<Touch> touches) {
        state = TKGestureRecognizerState.Began;
        m_start = Time.time;
        m_from = touchLocation();
    }
    protected override void TouchesMoved(List<Touch> touches) {
        if (Cm((touchLocation() - m_from).magnitude) > m_maxMoveCm) state = TKGestureRecognizerState.FailedOrEnded;
    }
    protected override void TouchesEnded(List<Touch> touches) {
        if (state != TKGestureRecognizerState.Began || Time.time - m_start > m_maxDuration) return;
        state = TKGestureRecognizerState.Recognized;
        gestureRecognizedEvent?.Invoke(this);
    }
}

public class TKPanRecognizer : TKAbstractGestureRecognizer
{
    public event Action<TKPanRecognizer> gestureRecognizedEvent;
    public event Action<TKPanRecognizer> gestureCompleteEvent;
    public int minimumNumberOfTouches = 1;
    /// <summary>Pixels moved since the last report.</summary>
    public Vector2 deltaTranslation;
    /// <summary>Centimetres moved since the pan began, along x.</summary>
    public float deltaTranslationCm;
    readonly float m_minPanCm;
    Vector2 m_from, m_last;

    public TKPanRecognizer(float minPanDistanceCm = 0.5f) { m_minPanCm = minPanDistanceCm; }

    protected override void TouchesBegan(List<Touch> touches) {
        if (state == TKGestureRecognizerState.Possible) { m_from = m_last = touchLocation(); deltaTranslationCm = 0; }
    }
    protected override void TouchesMoved(List<Touch> touches) {
        if (trackingTouches.Count < minimumNumberOfTouches) return;
        var now = touchLocation();
        if (state == TKGestureRecognizerState.Possible && Cm((now - m_from).magnitude) < m_minPanCm) return;
        state = TKGestureRecognizerState.RecognizedAndStillRecognizing;
        deltaTranslation = now - m_last;
        deltaTranslationCm = Cm(now.x - m_from.x);
        m_last = now;
        gestureRecognizedEvent?.Invoke(this);
    }
    protected override void TouchesEnded(List<Touch> touches) {
        if (state != TKGestureRecognizerState.RecognizedAndStillRecognizing) return;
        state = TKGestureRecognizerState.FailedOrEnded;
        gestureCompleteEvent?.Invoke(this);
    }
}

public class TKSwipeRecognizer : TKAbstractGestureRecognizer
{
    public event Action<TKSwipeRecognizer> gestureRecognizedEvent;
    public TKSwipeDirection completedSwipeDirection;
    /// <summary>Centimetres a second.</summary>
    public float swipeVelocity;
    readonly TKSwipeDirection m_directions;
    readonly float m_minCm, m_maxTime;
    float m_start;
    Vector2 m_from;

    public TKSwipeRecognizer(TKSwipeDirection swipesToDetect, float minimumDistanceCm, float timeToSwipe) {
        m_directions = swipesToDetect;
        m_minCm = minimumDistanceCm;
        m_maxTime = timeToSwipe;
    }

    protected override void TouchesBegan(List<Touch> touches) {
        m_start = Time.time;
        m_from = touchLocation();
    }
    // As in TouchKit, a swipe is recognised in the frame its distance is first reached, or at the end.
    protected override void TouchesMoved(List<Touch> touches) => TouchesEnded(touches);
    protected override void TouchesEnded(List<Touch> touches) {
        if (state == TKGestureRecognizerState.Recognized) return;
        var d = touchLocation() - m_from;
        float time = Math.Max(Time.time - m_start, 1e-3f);
        var dir = Math.Abs(d.x) >= Math.Abs(d.y) ? (d.x < 0 ? TKSwipeDirection.Left : TKSwipeDirection.Right)
                                                 : (d.y < 0 ? TKSwipeDirection.Down : TKSwipeDirection.Up);
        if (time > m_maxTime || Cm(d.magnitude) < m_minCm || (dir & m_directions) == 0) return;
        completedSwipeDirection = dir;
        swipeVelocity = Cm(d.magnitude) / time;
        state = TKGestureRecognizerState.Recognized;
        gestureRecognizedEvent?.Invoke(this);
    }
}

public class TKLongPressRecognizer : TKAbstractGestureRecognizer
{
    public event Action<TKLongPressRecognizer> gestureRecognizedEvent;
    public event Action<TKLongPressRecognizer> gestureCompleteEvent;
    readonly float m_duration, m_maxMoveCm;
    float m_start;
    Vector2 m_from;

    public TKLongPressRecognizer(float minimumPressDuration, float allowableMovementCm) {
        m_duration = minimumPressDuration;
        m_maxMoveCm = allowableMovementCm;
    }

    protected override void TouchesBegan(List<Touch> touches) {
        state = TKGestureRecognizerState.Began;
        m_start = Time.time;
        m_from = touchLocation();
    }
    protected override void TouchesMoved(List<Touch> touches) {
        if (state == TKGestureRecognizerState.Began && Cm((touchLocation() - m_from).magnitude) > m_maxMoveCm) state = TKGestureRecognizerState.FailedOrEnded;
    }
    protected override void Tick() {
        if (state != TKGestureRecognizerState.Began || trackingTouches.Count == 0 || Time.time - m_start < m_duration) return;
        state = TKGestureRecognizerState.RecognizedAndStillRecognizing;
        gestureRecognizedEvent?.Invoke(this);
    }
    protected override void TouchesEnded(List<Touch> touches) {
        if (state != TKGestureRecognizerState.RecognizedAndStillRecognizing) return;
        state = TKGestureRecognizerState.FailedOrEnded;
        gestureCompleteEvent?.Invoke(this);
    }
}

/// <summary>The kit: one object that feeds the registered recognisers from Input each frame.</summary>
public class TouchKit : MonoBehaviour
{
    static TouchKit s_instance;
    readonly List<TKAbstractGestureRecognizer> m_recognizers = new List<TKAbstractGestureRecognizer>();

    public static TouchKit instance {
        get {
            if (s_instance == null) {
                var go = new GameObject("TouchKit");
                DontDestroyOnLoad(go);
                s_instance = go.AddComponent<TouchKit>();
            }
            return s_instance;
        }
    }

    /// <summary>Gesture sizes are in screen pixels.</summary>
    public Vector2 pixelsToUnityUnitsMultiplier => Vector2.one;
    public float ScreenPixelsPerCm => (Screen.dpi > 0 ? Screen.dpi : 160f) / 2.54f;

    public static void addGestureRecognizer(TKAbstractGestureRecognizer recognizer) {
        if (!instance.m_recognizers.Contains(recognizer)) instance.m_recognizers.Add(recognizer);
    }
    public static void removeGestureRecognizer(TKAbstractGestureRecognizer recognizer) => instance.m_recognizers.Remove(recognizer);
    /// <summary>Switches every registered recogniser on or off.</summary>
    public static void enabledGestureRecognizers(bool enabled) {
        foreach (var r in instance.m_recognizers) r.enabled = enabled;
    }

    /// <summary>
    /// Only Input.touches feeds the recognisers in this stub, so the mouse makes no gestures in the
    /// editor, where TouchKit can simulate touches from it.
    /// </summary>
    void Update() {
        var touches = Input.touches;
        foreach (var r in m_recognizers.ToList()) r.Process(touches);
    }
}
