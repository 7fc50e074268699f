/*
 * Runs a horizontal, wrap-around gallery of item boxes that the user scrolls with TouchKit
 * gestures. Start builds one box per child of MainSceneObject and stores each in a
 * SortedDictionary keyed by its truncated local x. Every move goes through UpdateScrollBox. It
 * shifts this transform, wraps far-end boxes to the other end and calls UpdateItemInGallery, which
 * makes the box nearest world x 0 the active one and enlarges boxes near the centre. Coroutines
 * ease the moves and broadcast Messenger events about the active box and its pack, and the premium
 * flag adds or removes lockItem overlays on pack 1 boxes. The pack and item position are saved to
 * PlayerPrefs on disable and restored in Start.
 */
using UnityEngine;
using System.Collections;
using System;
using System.Collections.Generic;
using System.Linq;

#pragma warning disable 0618

/// <summary>
/// The boxes are children of this transform, so changing its local x scrolls the gallery. The live
/// instance is kept in __hInstance so the static isMovingPack and isRunningItem can read its flags.
/// </summary>
public class MiniGalleryController : FullInspector.BaseBehavior {

    /// <summary>
    /// The touch frame built in AddRecognizers spans this many item widths around the gallery
    /// centre.
    /// </summary>
    private const int itemInPack = 3;
    /// <summary>
    /// Pack numbers run from 0 to packCount - 1. OnPackTap ignores any other index, and Start maps
    /// an out-of-range type digit to pack 0.
    /// </summary>
    private const int packCount = 2;
    /// <summary>
    /// Pi / 2, so the scale curve in UpdateItemInGallery peaks at sin(π/2) = 1 when a box sits
    /// exactly at the centre.
    /// </summary>
    private const float PI05 = 1.5707964f;

    [System.NonSerialized]
    private string[] __products = new string[0];

    /// <summary>
    /// Start overwrites this with the child count of MainSceneObject, so the inspector value only
    /// matters before Start runs.
    /// </summary>
    [System.NonSerialized]
    [FullInspector.InspectorCategory("Gallery")]
    public int countDraft = 6;

    [FullInspector.InspectorCategory("Cross App")]
    [FullInspector.InspectorOrder(20)]
    public GameObject newAdsPromo;

    /// <summary>
    /// Item spacing per screen aspect. Start reads the entry for the current aspect and falls back
    /// to AspectOthers.
    /// </summary>
    private Dictionary<CyreDorAspectRatio, float> _itemDistanceByAspect;
    [FullInspector.InspectorCategory("Gallery")]
    public Dictionary<CyreDorAspectRatio, float> ItemDistanceByAspect {
        // Creates the table on demand and always adds an AspectOthers entry seeded from
        // _itemDistance. Start's fallback lookup therefore cannot miss.
        get {
            if (_itemDistanceByAspect == null) {
                _itemDistanceByAspect = new Dictionary<CyreDorAspectRatio, float>();
            }
            if (!_itemDistanceByAspect.ContainsKey(CyreDorAspectRatio.AspectOthers)) {
                _itemDistanceByAspect.Add(CyreDorAspectRatio.AspectOthers, _itemDistance);
            }
            return _itemDistanceByAspect;
        }
        set {
            _itemDistanceByAspect = value;
        }
    }

    /// <summary>
    /// A pan that ends within this many seconds of a recognized swipe is treated as a fling and may
    /// skip several items.
    /// </summary>
    [System.NonSerialized]

    private float timeSwipeReaction = 0.25f;

    /// <summary>
    /// Gap between neighbouring boxes. It is replaced in Start by the per-aspect value and added to
    /// the box width to give _itemWFull.
    /// </summary>
    private float _itemDistance = 240;

    /// <summary>
    /// Pack tags of the rightmost and leftmost boxes, refreshed whenever the range is recalculated.
    /// A non-numeric tag gives 1 here and 0 for _startPack.
    /// </summary>
    private int _endPack = 1;
    /// <summary>
    /// Pack of the active box, parsed from its tag. The value 2 marks a tag that is not a number.
    /// </summary>
    private int _packIndex = 2;
    private bool __firstClickToPack = true;

    //items
    [FullInspector.InspectorCategory("Gallery")]
    [FullInspector.InspectorOrder(1)]
    public Camera workCamera;

    /// <summary>
    /// Box currently nearest world x 0. UpdateItemInGallery picks it, and all the movement, tap and
    /// save code reads from it.
    /// </summary>
    private GameObject _activeItem = null;
    [FullInspector.InspectorCategory("Gallery")]
    public GameObject activeItem {
        get {
            return _activeItem;
        }
        // Runs only when the box really changes. It then updates _packIndex and announces the
        // pack, unless a pack move holds _tapLock; in that case AsyncMovePack sends the
        // announcement once it finishes.
        private set {
            if (value != _activeItem) {
                _activeItem = value;
                if (_activeItem != null) {
                    // TryParse writes 0 into _packIndex when it fails, so the fallback 2 has to be
                    // assigned afterwards.
                    if (!int.TryParse(_activeItem.tag, out _packIndex)) {
                        _packIndex = 2;
                    }
                    if (!_tapLock && Messenger.eventTable.ContainsKey("MiniOnSelectPack")) {
                        Messenger.Broadcast<int>("MiniOnSelectPack", _packIndex);
                    }
                }
            }

        }
    }

    /// <summary>
    /// Ray length for every collider test. Start adds the camera's far clip plane to the 1000 base.
    /// </summary>
    private float _colliderDistance = 1000;

    /// <summary>
    /// When set, the next UpdateItemInGallery rescans every box for __minLocal, __maxLocal and the
    /// end packs. Wrapping sets it because it moves boxes.
    /// </summary>
    private bool __recalcRange = true;

    [FullInspector.InspectorCategory("Gallery")]
    public float activeItemGrowth = 0.2f;

    [FullInspector.InspectorCategory("Gallery")]
    public GameObject[] tkIgnoreBounds;
    [FullInspector.InspectorCategory("Gallery")]
    public GameObject lockItem;

    /// <summary>
    /// Boxes keyed by (int) local x, so enumeration runs left to right and the first key is the
    /// leftmost box. Keys must stay unique, because SortedDictionary.Add throws on a duplicate.
    /// </summary>
    [System.NonSerialized]
    private SortedDictionary<int, GameObject> _items = null;

    List<int> _crossPack = new List<int>();

    [FullInspector.InspectorCategory("Gallery")]
    public GameObject[] sourceBoxes;

    private AppState _appState = null;

    /// <summary>
    /// Single live controller, set in Start and cleared in OnDestroy. While it is null both static
    /// properties return false and the setter does nothing.
    /// </summary>
    private static MiniGalleryController __hInstance;
    public static bool isMovingPack {
        get {
            if (__hInstance != null) {
                return __hInstance._isMovingPack;
            }
            return false;
        }
    }
    public static bool isRunningItem {
        get {
            if (__hInstance != null) {
                return __hInstance._isRunningItem;
            }
            return false;
        }
        set {
            if (__hInstance != null) {
                __hInstance._isRunningItem = value;
            }
        }
    }
    private TKTapRecognizer _tapRecognizer;
    private TKSwipeRecognizer _swipeRecognizer;
    private TKPanRecognizer _panRecognizer;
    /// <summary>
    /// Distance between box centres: box width plus _itemDistance. Neighbours are looked up as key
    /// ± (int)_itemWFull.
    /// </summary>
    private float _itemWFull;
    private float _galerryH;
    private Vector2 _multiplyUnits;
    private Bounds _galleryBounds;
    private int _startPack;
    private int _itemIndex;
    private Vector3 __touchLocation = Vector3.zero;

    private bool _smoothIsMoving;
    private float _lastTimeOfStartActScenario;
    /// <summary>
    /// Width of one box. It is also the radius around the centre within which boxes are scaled up.
    /// </summary>
    private float _x1;

    /// <summary>
    /// __galleryShift is the whole ring length (int width × count) that a wrapped box jumps.
    /// __galleryLength is the span from the first to the last box centre.
    /// </summary>
    private int __galleryShift;
    private float __galleryLength;
    /// <summary>
    /// Smallest and largest local x among the boxes, refreshed only while __recalcRange is set.
    /// </summary>
    private float __minLocal;
    private float __maxLocal;

    private bool _isMovingPack;
    private bool _isRunningItem;
    private GameObject uiContainer;
    private RaycastHit __hit;
    private Vector3 _v_cached;
    /// <summary>
    /// Blocks taps, pans and pack selection while set. Pack animations and the first OnPackTap hold
    /// it.
    /// </summary>
    private bool _tapLock;
    private bool _iapEnable;
    private CyreDorUILang _currLang;
    private bool _islangChanged;

    /// <summary>
    /// Subscribes the lock refresh to auth changes and applies it once at once. The pack-tap
    /// listener is added only after the delay given to WaitThenCallback.
    /// </summary>
    protected override void Awake() {
        AlvitroSDK.AlvitroHelper.AuthEvent += bugolockUpdate;
        bugolockUpdate(AlvitroSDK.AlvitroHelper.IsPremiumAccount);
        AlvitroSDK.AlvitroGlobal.ShowSDKUI(true);



        base.Awake();
        StartCoroutine(MgCoroutineHelper.WaitThenCallback(3, () => {
            Messenger.AddListener<int, int>("MiniOnClickPack", OnPackTap);
        }));
    }

    #region TRects
    /// <summary>
    /// Casts a ray from the screen point through workCamera against each collider in
    /// tkIgnoreBounds. Any hit means the touch lies on an excluded area, and the pan handler
    /// ignores it.
    /// </summary>
    private bool TouchInLockArea(Vector2 touchLocation) {
        __touchLocation.x = touchLocation.x;
        __touchLocation.y = touchLocation.y;

        // __touchLocation is a reused field; its z stays 0, so the ray starts at the camera plane.
        Ray ray = workCamera.ScreenPointToRay(__touchLocation);
        for (int i = 0; i < tkIgnoreBounds.Length; i++) {
            if (tkIgnoreBounds[i] != null) {
                if (tkIgnoreBounds[i].GetComponent<Collider>().Raycast(ray, out __hit, _colliderDistance)) {
                    return true;
                }
            }
        }
        return false;
    }
    #endregion
    #region Recognizers
    /// <summary>
    /// Unregisters each recognizer from TouchKit and clears the field, so a second call or a later
    /// AddRecognizers finds nothing to remove twice.
    /// </summary>
    void RemoveRecognizers() {
        if (_tapRecognizer != null) {
            TouchKit.removeGestureRecognizer(_tapRecognizer);
            _tapRecognizer = null;
        }
        if (_panRecognizer != null) {
            TouchKit.removeGestureRecognizer(_panRecognizer);
            _panRecognizer = null;
        }
        if (_swipeRecognizer != null) {
            TouchKit.removeGestureRecognizer(_swipeRecognizer);
            _swipeRecognizer = null;
        }
    }

    /// <summary>
    /// The recognizers share the local variables declared below through their closures.
    /// swipeVelocity is written by the swipe handler and read when the pan completes, so all of
    /// them must be created together in one call.
    /// </summary>
    void AddRecognizers() {
        RemoveRecognizers();

        // A pan of less than one item moves to a neighbour only if the active box ends within 45%
        // of an item width from the centre.
        float shortPushRange = 0.45f * _itemWFull;
        float deltaTime = 1.1f;
        float swipeStartTime = Time.time;
        // World units per screen pixel, used to turn pan deltas and swipe speed into x movement.
        float unitsPerPixel = TouchKit.instance.pixelsToUnityUnitsMultiplier.x;
        float pixelIsPerCm = TouchKit.instance.ScreenPixelsPerCm;
        float swipeVelocity = 0;

        // Gallery bounds converted from world units to pixels with _multiplyUnits and centred on
        // the gallery's screen position. Gestures outside this rectangle are not recognized.
        TKRect boundaryFrame = new TKRect(_multiplyUnits.x * _galleryBounds.size.x, _multiplyUnits.y * _galleryBounds.size.y, workCamera.WorldToScreenPoint(_galleryBounds.center));

        _tapRecognizer = new TKTapRecognizer(0.8f, deltaTime);
        _tapRecognizer.boundaryFrame = boundaryFrame;

        // The touch location is a screen point; OnBoxTap raycasts from it. Clearing swipeVelocity
        // stops an earlier swipe from being read as a fling.
        _tapRecognizer.gestureRecognizedEvent += (r) => {
            if (r.state == TKGestureRecognizerState.Recognized) {
                swipeVelocity = 0;
                Vector2 worldMousePos = r.touchLocation();
                OnBoxTap(new Vector3(worldMousePos.x, worldMousePos.y, 0));
            }
        };
        _swipeRecognizer = new TKSwipeRecognizer(TKSwipeDirection.Horizontal, 1f, 1.5f);
        _swipeRecognizer.boundaryFrame = boundaryFrame;
        // Records only the velocity and time of a horizontal swipe, with a negative sign for
        // leftward swipes. The pan completion handler turns them into an item count.
        _swipeRecognizer.gestureRecognizedEvent += (r) => {
            swipeVelocity = 0;
            if (lockItemController) {
                return;
            }

            if (r.state == TKGestureRecognizerState.Recognized) {
                // Swipe speed converted to world units: for example 2 px/cm × 50 px per cm × 0.5
                // units/px = 50 units per second.
                swipeVelocity = unitsPerPixel * r.swipeVelocity * pixelIsPerCm;
                swipeStartTime = Time.time;
                if (r.completedSwipeDirection == TKSwipeDirection.Left) {
                    swipeVelocity = -swipeVelocity;
                }
            }
        };
        // noPan keeps a completion without any pan movement from snapping. panStarting marks the
        // first pan event so prevItem holds the box active when the drag began.
        bool noPan = true;
        bool panStarting = false;
        GameObject prevItem = _activeItem;
        _panRecognizer = new TKPanRecognizer(0.5f);
        _panRecognizer.boundaryFrame = boundaryFrame;

        _panRecognizer.gestureRecognizedEvent += (r) => {
            if (lockItemController || TouchInLockArea(r.touchLocation())) {
                return;
            }
            // Dragging cancels any running AsyncMoveBetweenPoints, which checks _smoothIsMoving
            // every frame.
            _smoothIsMoving = false;
            noPan = false;
            if (!panStarting) {
                panStarting = true;
                prevItem = _activeItem;
            }
            // Moves the gallery directly by the finger's x delta, so wrapping and active-box
            // selection follow the drag.
            _v_cached = transform.localPosition;
            _v_cached.x += unitsPerPixel * r.deltaTranslation.x;

            UpdateScrollBox(_v_cached);
        };
        // On release, the gallery snaps so the active box is centred, moved further by deltaItems
        // items from a fling or a short push.
        _panRecognizer.gestureCompleteEvent += (r) => {
            panStarting = false;
            if (lockItemController || _activeItem == null) {
                return;
            }
            // Ignores releases that had no pan movement, for example a plain tap.
            if (noPan) {
                return;
            }

            int deltaItems = 0;
            // Time since the last recognized swipe. Only a swipe within timeSwipeReaction before
            // release counts as a fling.
            float timeDelta = Time.time - swipeStartTime;
            float timeVelocity = Mathf.Abs(swipeVelocity);

            //fling
            if (timeDelta <= timeSwipeReaction) {
                // Faster flings move proportionally further. With _itemWFull 400, a velocity of
                // 3000 gives round(0.5 × 3000 / 400) = round(3.75) = 4 items, and 5000 gives
                // round(12.5) = 12.
                if (timeVelocity < 4200) {
                    deltaItems = Mathf.RoundToInt(0.5f * swipeVelocity / _itemWFull);
                }
                else if (timeVelocity < 6500) {
                    deltaItems = Mathf.RoundToInt(swipeVelocity / _itemWFull);
                }
                else {
                    deltaItems = Mathf.RoundToInt(1.5f * swipeVelocity / _itemWFull);
                }
            }
            // Velocity is used up once read, so a later pan without a swipe cannot reuse it.
            swipeVelocity = 0;
            float timeMovement = 0.5f;
            //short push
            if (deltaItems == 0) {
                // Short push: the drag ended near the centre, the finger was still moving, and the
                // active box moved less than one item since the drag began. The gallery then steps
                // one item in the direction of the last delta.
                if (Mathf.Abs(_activeItem.transform.position.x) < shortPushRange
                   && Mathf.Abs(r.deltaTranslation.x) >= 1f
                   && Mathf.Abs(prevItem.transform.position.x - _activeItem.transform.position.x) < _itemWFull) {
                    deltaItems = (int)Mathf.Sign(r.deltaTranslation.x);
                }
            }
            else {
                // Longer flings animate longer: 4 items gives 0.4 + 0.4 = 0.8 s. Leftward flings
                // have a negative count and clamp to 0.5 s.
                timeMovement = Mathf.Clamp(0.4f + 0.1f * deltaItems, 0.5f, 0.8f);
            }

            _v_cached = transform.localPosition;
            // Subtracting the active box's world x brings it to the centre, and deltaItems ×
            // _itemWFull adds the fling or push offset.
            _v_cached.x = _v_cached.x - _activeItem.transform.position.x + deltaItems * _itemWFull;

            // Set before the coroutine starts, because AsyncMoveBetweenPoints exits at once when
            // this flag is false.
            _smoothIsMoving = true;
            noPan = true;
            StartCoroutine(AsyncMoveBetweenPoints(transform.localPosition, _v_cached, timeMovement));
        };

        TouchKit.addGestureRecognizer(_panRecognizer);
        TouchKit.addGestureRecognizer(_swipeRecognizer);
        TouchKit.addGestureRecognizer(_tapRecognizer);
    }

    #endregion
    #region UpdateState
    /// <summary>
    /// Moves the gallery to newPosition and first wraps boxes when the visible window nears an end
    /// of the ring. The boxes stay a continuous row while the container's x grows without limit.
    /// </summary>
    void UpdateScrollBox(Vector3 newPosition) {
        #region limitation
        Vector3 v_cached = base.transform.localPosition;
        // Moving right means the content slides right, so boxes from the right end are moved to
        // the left end.
        if (newPosition.x > v_cached.x) {
            // Triggers when the container has moved far enough right that the leftmost box nears
            // the right end of the row.
            if (newPosition.x + __maxLocal >= (__galleryLength - _itemWFull)) {
                __recalcRange = true;
                // Keeps the three leftmost boxes and moves every box to the right of them left by
                // the ring length. With 6 boxes of width 400 at keys -1200…800, the boxes at 0,
                // 400 and 800 move to -2400, -2000 and -1600.
                int modifyForward = (int)__minLocal + 2 * (int)_itemWFull; // __minLocal
                SortedDictionary<int, GameObject> newItems = new SortedDictionary<int, GameObject>();

                foreach (int key in _items.Keys) {
                    if (key > modifyForward) {
                        Vector3 v_iModify = _items[key].transform.localPosition;
                        v_iModify.x -= __galleryShift;
                        _items[key].transform.localPosition = v_iModify;
                    }
                    // Every box is re-keyed by its new local x, so the sorted order again matches
                    // left to right.
                    newItems.Add((int)_items[key].transform.localPosition.x, _items[key]);
                }
                _items.Clear();
                _items = null;
                _items = newItems;
            }
        }
        else if (newPosition.x < v_cached.x) {
            // Mirror of the forward case: when moving left, boxes from the left end wrap to the
            // right end.
            if (-newPosition.x - __minLocal >= (__galleryLength - _itemWFull)) {
                __recalcRange = true;

                // Keeps the three rightmost boxes and moves every box left of them right by
                // __galleryShift.
                int modifyBackward = (int)__maxLocal - 2 * (int)_itemWFull; //__maxLocal
                SortedDictionary<int, GameObject> newItems = new SortedDictionary<int, GameObject>();

                foreach (int key in _items.Keys) {
                    if (key < modifyBackward) {
                        Vector3 v_iModify = _items[key].transform.localPosition;
                        v_iModify.x += __galleryShift;
                        _items[key].transform.localPosition = v_iModify;
                    }
                    newItems.Add((int)_items[key].transform.localPosition.x, _items[key]);
                }
                _items.Clear();
                _items = null;
                _items = newItems;
            }
        }
        #endregion
        // Sets the position only after wrapping, then selects the active box and rescales the
        // boxes against it.
        base.transform.localPosition = newPosition;
        UpdateItemInGallery();
    }

    #endregion

    /// <summary>
    /// Keeps the box with the smallest |world x| as the active box and scales each box by its
    /// distance from the centre. It expects at least one box in _items, because the first key is
    /// read directly.
    /// </summary>
    void UpdateItemInGallery() {
        // Sorted keys make the first key the leftmost box. It seeds the min/max scan and is the
        // fallback active box.
        int key0 = 0;
        foreach (int key in _items.Keys) {
            key0 = key;
            break;
        }
        // Assigning through the property also sets _packIndex and may broadcast the selected pack.
        if (_activeItem == null) {
            activeItem = _items[key0];
        }
        // Seeds the range scan with the first box so that the loop below only widens it.
        if (__recalcRange) {
            __minLocal = _items[key0].transform.localPosition.x;
            if (!int.TryParse(_items[key0].tag, out _startPack)) {
                _startPack = 0;
            }

            __maxLocal = _items[key0].transform.localPosition.x;
            if (!int.TryParse(_items[key0].tag, out _endPack)) {
                _endPack = 1;
            }
        }

        // Each box nearer the centre than the current active one replaces it, so after the loop
        // the nearest box is active.
        foreach (GameObject item in _items.Values) {
            float x;
            if (__recalcRange) {
                x = item.transform.localPosition.x;
                if (x < __minLocal) {
                    __minLocal = x;
                    if (!int.TryParse(item.tag, out _startPack)) {
                        _startPack = 0;
                    }
                }
                if (x > __maxLocal) {
                    __maxLocal = x;
                    if (!int.TryParse(item.tag, out _endPack)) {
                        _endPack = 1;
                    }
                }
            }
            // Uses world x here, so "centre" means world x 0, not the container's local origin.
            x = item.transform.position.x;
            if (Mathf.Abs(_activeItem.transform.position.x) > Mathf.Abs(x)) {
                activeItem = item;
            }
            float scale = 1f;

            // Within one box width of the centre the scale rises along a sine curve. With _x1 160
            // and |x| 80, sin(0.5 × π/2) ≈ 0.707 gives 1 + 0.2 × 0.707 ≈ 1.14; at x = 0 it gives
            // 1.2.
            if (Mathf.Abs(x) < _x1) {
                scale += activeItemGrowth * Mathf.Sin((_x1 - Mathf.Abs(x)) / _x1 * PI05);
            }
            item.transform.localScale = new Vector3(scale, scale, 1);
        }
        __recalcRange = false;
    }

    #region Async Controll IE

    /// <summary>
    /// Every 5 to 7.5 s of idle time it announces the active box again through MiniOnActiveItem. It
    /// stops once _isRunningItem is set.
    /// </summary>
    IEnumerator AsyncRunActiveScenario() {
        yield return null;
        // A new random interval is drawn after each announcement, so the gaps vary.
        float timeInterval = UnityEngine.Random.Range(5f, 7.5f);
        while (!_isRunningItem) {
            yield return new WaitForSeconds(1f);
            if (Time.time - _lastTimeOfStartActScenario > timeInterval && _activeItem) {
                // Waits until no snap animation is running and no lock is active, so the
                // announcement names the box that will actually stay centred.
                while (_smoothIsMoving || lockItemController) {
                    yield return null;
                }
                // The flag may have been set during the wait. continue then reaches the loop test,
                // which ends the coroutine.
                if (_isRunningItem) {
                    continue;
                }
                if (Messenger.eventTable.ContainsKey("MiniOnActiveItem")) {
                    // The first child of a box is its content unless the lock overlay sits there,
                    // in which case the content is the second child.
                    GameObject toSend = _activeItem.transform.GetChild(0).gameObject;
                    if (toSend.name.Contains("lockItem")) {
                        toSend = _activeItem.transform.GetChild(1).gameObject;
                    }
                    Messenger.Broadcast<GameObject>("MiniOnActiveItem", toSend);
                }
                _lastTimeOfStartActScenario = Time.time;
                timeInterval = UnityEngine.Random.Range(5f, 7.5f);
            }
        }
    }

    /// <summary>
    /// Eases the gallery from start to end over time seconds and stops early if a new pan clears
    /// _smoothIsMoving.
    /// </summary>
    IEnumerator AsyncMoveBetweenPoints(Vector3 start, Vector3 end, float time) {
        if (!_smoothIsMoving) {
            yield break;
        }
        float t = 0;
        Vector3 move = end - start;
        // Refreshes wrapping and active-box selection before the first frame of the animation.
        UpdateScrollBox(transform.localPosition);
        while (t < 1) {
            if (!_smoothIsMoving) {
                yield break;
            }
            t += Time.deltaTime * (1f / time);
            // sin(acos(1 − t)) equals sqrt(2t − t²), an ease-out curve: at t = 0.5 the gallery is
            // already 0.866 of the way.
            UpdateScrollBox(move * Mathf.Sin(Mathf.Acos(1f - t)) + start);
            yield return null;
        }
        // Lands exactly on end, because the last step may overshoot t = 1. Then it resets the idle
        // timer and announces the new box and pack.
        UpdateScrollBox(end);
        _smoothIsMoving = false;
        _lastTimeOfStartActScenario = Time.time;
        if (Messenger.eventTable.ContainsKey("MiniOnActiveItem")) {
            GameObject toSend = _activeItem.transform.GetChild(0).gameObject;
            if (toSend.name.Contains("lockItem")) {
                toSend = _activeItem.transform.GetChild(1).gameObject;
            }
            Messenger.Broadcast<GameObject>("MiniOnActiveItem", toSend);
        }

        if (Messenger.eventTable.ContainsKey("MiniOnSelectPack")) {
            Messenger.Broadcast<int>("MiniOnSelectPack", _packIndex);
        }
    }

    /// <summary>
    /// Same easing as AsyncMoveBetweenPoints, but it cannot be cancelled. It holds _tapLock and
    /// _isMovingPack throughout and releases them before announcing the result.
    /// </summary>
    IEnumerator AsyncMovePack(Vector3 start, Vector3 end, float time) {
        // The callers set these flags already; setting them again keeps the coroutine correct when
        // it is started on its own.
        _tapLock = true;
        _isMovingPack = true;
        float t = 0;
        UpdateScrollBox(transform.localPosition);
        Vector3 move = end - start;
        while (t < 1) {
            t += Time.deltaTime * (1f / time);
            UpdateScrollBox(move * Mathf.Sin(Mathf.Acos(1f - t)) + start);
            yield return null;
        }
        UpdateScrollBox(end);
        _lastTimeOfStartActScenario = Time.time;
        _tapLock = false;
        _isMovingPack = false;
        // The activeItem setter was silenced by _tapLock during the move, so the pack is announced
        // here once.
        if (Messenger.eventTable.ContainsKey("MiniOnActiveItem")) {
            GameObject toSend = _activeItem.transform.GetChild(0).gameObject;
            if (toSend.name.Contains("lockItem")) {
                toSend = _activeItem.transform.GetChild(1).gameObject;
            }
            Messenger.Broadcast<GameObject>("MiniOnActiveItem", toSend);
        }

        if (Messenger.eventTable.ContainsKey("MiniOnSelectPack")) {
            Messenger.Broadcast<int>("MiniOnSelectPack", _packIndex);
        }
    }
    #endregion
    /// <summary>
    /// True while a pack animation holds _tapLock or AppState shows a UI view. It reads _appState,
    /// which Start assigns.
    /// </summary>
    private bool lockItemController{
        get {
            if (_tapLock || _appState.isShowUIView) {
                return true;
            }
            return false;
        }
    }

    /// <summary>
    /// A tap on the active box opens its OpenUIView, starts a purchase for a locked box, or starts
    /// the item. A tap on an adjacent box scrolls one item toward it.
    /// </summary>
    void OnBoxTap(Vector3 mousePos) {
        if (lockItemController || _activeItem == null) {
            return;
        }

        RaycastHit hit;
        Ray ray = workCamera.ScreenPointToRay(mousePos);

        // Tests the ray against the active box's collider only; neighbours are checked in the
        // branch below.
        if (_activeItem.GetComponent<Collider>().Raycast(ray, out hit, _colliderDistance)) {
            OpenUIView ouv = _activeItem.GetComponentInChildren<OpenUIView>();
            if (ouv != null) {
                ouv.Invoke("DoTouch", 0);
            }
            else if (Messenger.eventTable.ContainsKey("MiniOnStartGame")) {
                MgAudioHelper.Click();
                GameObject toSend = null;
                // Any active lock overlay turns the tap into a purchase request for the box's pack
                // and stops the start broadcast.
                foreach (Transform tc in _activeItem.transform) {
                
                    toSend = tc.gameObject;
                    if (toSend.name.Contains("lockItem") && toSend.activeSelf) {
                        int currGet;
                        if (int.TryParse(_activeItem.tag, out currGet)) {
                            GetPurchases(currGet);
                        }
                        return;
                    }
                }
                // With no lock present, the first child is the content to start.
                toSend = _activeItem.transform.GetChild(0).gameObject;
                Messenger.Broadcast<GameObject>("MiniOnStartGame", toSend);

                // Hides the SDK interface once an item starts; Awake showed it.
                AlvitroSDK.AlvitroGlobal.ShowSDKUI(false);


            }
        }
        else if (!_isMovingPack && !_smoothIsMoving) {
            // Neighbour keys are found by adding or subtracting (int)_itemWFull to the active key.
            // This relies on keys being spaced exactly that far apart.
            int activeItemsPosX = (int)_activeItem.transform.localPosition.x;
            Vector3 vMovePack = base.transform.localPosition;
            // Tapping the right neighbour moves the container left by one item, so that neighbour
            // becomes centred.
            if (_items.ContainsKey(activeItemsPosX + (int)_itemWFull) && _items[activeItemsPosX + (int)_itemWFull].GetComponent<Collider>().Raycast(ray, out hit, _colliderDistance)) {
                _tapLock = true;
                _isMovingPack = true;
                vMovePack.x -= _itemWFull;
                StartCoroutine(AsyncMovePack(base.transform.localPosition, vMovePack, 0.5f));
            }
            else if (_items.ContainsKey(activeItemsPosX - (int)_itemWFull) && _items[activeItemsPosX - (int)_itemWFull].GetComponent<Collider>().Raycast(ray, out hit, _colliderDistance)) {
                _tapLock = true;
                _isMovingPack = true;
                vMovePack.x += _itemWFull;
                StartCoroutine(AsyncMovePack(base.transform.localPosition, vMovePack, 0.5f));
            }
        }
    }

    /// <summary>
    /// Scrolls so that item p_itemIndex of pack p_packIndex reaches the centre. The first call
    /// jumps there instantly; later calls animate.
    /// </summary>
    void OnPackTap(int p_packIndex, int p_itemIndex) {
        // Only packs 0 to packCount - 1 are accepted, and any other index returns without moving.
        if (p_packIndex < 0 || p_packIndex >= packCount) {
            return;
        }
        if (lockItemController || _smoothIsMoving || _activeItem == null) {
            return;
        }

        // Wraps and refreshes first, so the local positions read below are current.
        UpdateScrollBox(base.transform.localPosition);
        Vector3 v_movePack = base.transform.localPosition;
        // Target x is taken from the first box with the pack tag found under this transform. If
        // none is found, the target stays the current position.
        GameObject[] packBufItems = GameObject.FindGameObjectsWithTag(p_packIndex.ToString());
        if (packBufItems != null)
            if (packBufItems.Length > 0) {
                for (int i = 0; i < packBufItems.Length; i++) {
                    if (packBufItems[i].transform.parent == this.transform) {
                        // Negating the box's local x and subtracting p_itemIndex widths puts that
                        // box's p_itemIndex-th successor at the container's origin.
                        v_movePack.x = -packBufItems[i].transform.localPosition.x - p_itemIndex * _itemWFull;
                        break;
                    }
                }
            }


        // The first call, from Start, restores the saved position without animation and then
        // blocks taps for the delay given to WaitThenCallback.
        if (__firstClickToPack) {
            __firstClickToPack = false;
            UpdateScrollBox(v_movePack);
            _tapLock = true;
            StartCoroutine(MgCoroutineHelper.WaitThenCallback(4, () => {
                _tapLock = false;
            }));
        }
        else {
            GameObject toSend = _activeItem.transform.GetChild(0).gameObject;
            if (toSend.name.Contains("lockItem")) {
                toSend = _activeItem.transform.GetChild(1).gameObject;
            }
            // The third character of the content's name is read as the item index; a non-digit
            // gives 0.
            if (!int.TryParse(toSend.name[2].ToString(), out _itemIndex)) {
                _itemIndex = 0;
            }
            _tapLock = true;
            _isMovingPack = true;
            // When the requested pack is the other pack of the two, the gallery scrolls straight
            // there. Higher item indices animate faster: index 2 gives 0.8 − 0.2 = 0.6 s.
            if (_itemIndex >= 0 && (_packIndex + 1) % 2 == p_packIndex) {
                        StartCoroutine(AsyncMovePack(base.transform.localPosition, v_movePack, 0.8f - _itemIndex * 0.1f));
            }
            else {
                Vector3 vpackstart = v_movePack;
         
                
                // Otherwise it first jumps three items to one side of the target and then animates
                // back in 0.8 s, so the move is always visible.
                vpackstart.x = (p_packIndex > _packIndex) ? v_movePack.x + 3 * _itemWFull : v_movePack.x - 3 * _itemWFull;
                UpdateScrollBox(vpackstart);
                StartCoroutine(AsyncMovePack(vpackstart, v_movePack, 0.8f));
            }
        }
    }

    #region CrossText AlvitroAds Lock
    /// <summary>
    /// True means a pack needs no lock. With the premium flag set every pack is open; without it
    /// only pack 1 is locked.
    /// </summary>
    private bool alvitroLockControl(int i) {
        if (alvitroLock) {
            return true;
        }
        return i != 1;
    }

    /// <summary>
    /// Rebuilds _items from boxes tagged "0" or "1" whose parent is named galleryController, keyed
    /// by truncated local x.
    /// </summary>
    private void findAllItems()
    {
        if (_items==null)
        {
            _items = new SortedDictionary<int, GameObject>();
        }else
        {
            _items.Clear();
        }
            GameObject[] bufItems = GameObject.FindGameObjectsWithTag("0");
            foreach (GameObject go in bufItems)
            {
                string name_p = go.transform.parent.name;
                if (name_p.Equals("galleryController"))
                {
                    _items.Add((int)go.transform.localPosition.x, go);
                }
            }
            bufItems = GameObject.FindGameObjectsWithTag("1");
            foreach (GameObject go in bufItems)
            {
                string name_p = go.transform.parent.name;
                if (name_p.Equals("galleryController"))
                {
                    _items.Add((int)go.transform.localPosition.x, go);
                }
            }
    }

    private bool alvitroLock = false;
    /// <summary>
    /// Ignores its argument and compares the stored lock flag with the current premium flag. It
    /// does nothing until the flag changes, so the call in Awake has no effect for a non-premium
    /// account.
    /// </summary>
    void bugolockUpdate(bool flag) {
        if (alvitroLock == AlvitroSDK.AlvitroHelper.IsPremiumAccount) {
            return;
        }
        alvitroLock = AlvitroSDK.AlvitroHelper.IsPremiumAccount;
        int packId = 0;
        findAllItems();
        // Losing premium adds a lockItem copy to each pack 1 box that does not have one yet, so
        // repeated calls never stack overlays.
        if (!alvitroLock) {
            foreach (var box in _items) {
                if (int.TryParse(box.Value.tag, out packId)) {
                    if (!alvitroLockControl(packId)) {
                        var crossItem = box.Value.transform.gameObject;
                        GameObject alvitro_lock = null;
                        foreach (Transform tran in crossItem.transform) {
                            if (tran.name.Contains("lockItem")) {
                                alvitro_lock = tran.gameObject;
                            }
                        }
                        // The copy gets the template's name, so later name checks for "lockItem"
                        // find it, and the template's local pose relative to the box.
                        if (!alvitro_lock)
                        {
                            alvitro_lock = Instantiate(lockItem, Vector3.zero, Quaternion.identity) as GameObject;
                            if (alvitro_lock)
                            {
                                alvitro_lock.name = lockItem.name;
                                alvitro_lock.transform.parent = crossItem.transform;
                                alvitro_lock.transform.localPosition = lockItem.transform.localPosition;
                                alvitro_lock.transform.localRotation = lockItem.transform.localRotation;
                            }
                        }
                    }
                }
            }
        } 
        else {
            // Gaining premium removes every lockItem child from every box.
            foreach (var box in _items) {
                if (int.TryParse(box.Value.tag, out packId)) {
                    // Overlays are collected first and destroyed afterwards, so the child
                    // enumeration finishes before any removal.
                    Stack<GameObject> stack = new Stack<GameObject>();
                    foreach (Transform tran in box.Value.transform) {
                        if (tran.name.Contains("lockItem")) {
                            stack.Push(tran.gameObject); 
                        }
                    }
                    while (stack.Count > 0) {
                        Destroy(stack.Pop());
                    }
                }
            }
        }
    }

    /// <summary>
    /// Replaces each sourceBoxes entry with a live copy under this transform's parent, and puts
    /// lock overlays on those copies. Start clones these copies, so the gallery boxes inherit the
    /// overlays.
    /// </summary>
    void OnUnLockProducts() {
        GameObject box;
        for (int i = 0; i < sourceBoxes.Length; i++) {
            box = Instantiate(sourceBoxes[i], Vector3.zero, Quaternion.identity) as GameObject;
            if (box) {
                box.name = sourceBoxes[i].name;
                // The copy replaces the array entry, so later code works with the scene instance,
                // not the original reference.
                box.transform.parent = base.transform.parent;
                sourceBoxes[i] = box;
            }
        }

        int packId = 0;
        // Syncs the lock flag with the premium state here, so a later bugolockUpdate only reacts
        // to real changes.
        alvitroLock = AlvitroSDK.AlvitroHelper.IsPremiumAccount;
        foreach (var crossItem in sourceBoxes) {
            if (int.TryParse(crossItem.tag, out packId)) {
                if (!alvitroLockControl(packId)) {
                    box = Instantiate(lockItem, Vector3.zero, Quaternion.identity) as GameObject;
                    if (box) {
                        box.name = lockItem.name;
                        box.transform.parent = crossItem.transform;
                        box.transform.localPosition = lockItem.transform.localPosition;
                        box.transform.localRotation = lockItem.transform.localRotation;
                    }
                }
            }
        }
    }
    #endregion

    /// <summary>
    /// Starts the SDK auth flow for any pack. bugolockUpdate, subscribed to AuthEvent in Awake,
    /// refreshes the overlays.
    /// </summary>
    void GetPurchases(int productIdx) {
        AlvitroSDK.AlvitroHelper.Auth();
    }

    private void LoadPromo() {
    }

    /// <summary>
    /// Shows button_noAds only when the IsBtnAdsShow preference is non-zero; missing objects are
    /// skipped.
    /// </summary>
    private void InitializeCat() {
        GameObject.Find("Cross_full");
        GameObject noAdBtn = GameObject.Find("button_noAds");
        if (PlayerPrefs.GetInt("IsBtnAdsShow", 0) == 0 && noAdBtn != null) {
            noAdBtn.SetActive(false);
        }
        else if (PlayerPrefs.GetInt("IsBtnAdsShow", 0) != 0 && noAdBtn != null) {
            noAdBtn.SetActive(true);
        }
    }
    /// <summary>
    /// Order matters: the source copies must exist before boxes are cloned, and geometry must be
    /// known before AddRecognizers builds its touch frame. The active box must be chosen before
    /// OnPackTap reads it.
    /// </summary>
    void Start() {
        Application.targetFrameRate = 60;
        // Creates the source copies (with lock overlays) before any box is cloned from them.
        OnUnLockProducts();
        _appState = GlobalSingletonBehaviour<AppState>.instance;
        __recalcRange = true;
        __hInstance = this;

        // Without a saved value, a paid app starts at pack 2, which OnPackTap rejects, so the
        // gallery stays where Start placed it; other apps start at pack 0.
        var paidApp = AppSettings.instance.appInfo.activeAppType == CyreDorType.paid;
        int packIndex = PlayerPrefs.GetInt("MG_packIdx", paidApp ? 2 : 0);
        _itemIndex = PlayerPrefs.GetInt("MG_boxIdx", 0);

        if (workCamera == null) {
            workCamera = Camera.main;
        }
        // The raycast reach grows with the camera's far plane, so colliders anywhere within it can
        // be hit.
        _colliderDistance += workCamera.farClipPlane;
        if (tkIgnoreBounds == null || tkIgnoreBounds.Length < 1) {
            tkIgnoreBounds = GameObject.FindGameObjectsWithTag("TKIgnoreBound");
        }
        if (tkIgnoreBounds == null) {
            tkIgnoreBounds = new GameObject[0];
        }
        CyreDorAspectRatio aspect = _appState.aspect;
        if (!ItemDistanceByAspect.ContainsKey(aspect)) {
            aspect = CyreDorAspectRatio.AspectOthers;
        }
        _itemDistance = ItemDistanceByAspect[aspect];

        #region gallery
        // Every box is assumed to have the size of the first source box, whose renderer bounds
        // give the width and height.
        Bounds itemBounds = sourceBoxes[0].GetComponent<Renderer>().bounds;
        _x1 = itemBounds.size.x;
        // With a 160-wide box and a distance of 240, the boxes are placed 400 units apart.
        _itemWFull = _x1 + _itemDistance;
        _galerryH = itemBounds.size.y + 64;
        _galleryBounds = new Bounds(itemBounds.center, new Vector3(itemInPack * _itemWFull, _galerryH, 0));

        // Pixels per world unit for an orthographic camera: Screen.height / (2 ×
        // orthographicSize), and the same for width using the aspect.
        _multiplyUnits = new Vector2(Screen.width / (2f * workCamera.orthographicSize * workCamera.aspect), Screen.height / (2f * workCamera.orthographicSize));
        _items = new SortedDictionary<int, GameObject>();
        GameObject mainObj = GameObject.Find("MainSceneObject");
        // One box per child of MainSceneObject; the inspector value of countDraft is replaced
        // here.
        countDraft = mainObj.transform.childCount;
        // With 6 boxes of width 400, the row spans 2000 units between the end centres and a
        // wrapped box jumps 2400.
        __galleryLength = _itemWFull * (countDraft - 1);
        __galleryShift = (int)_itemWFull * countDraft;

        Vector3 vPos = Vector3.zero;

        // Integer division places the row about the origin: 6 boxes start at −3 × 400 = −1200, and
        // 5 boxes start at −2 × 400 = −800.
        vPos.x = -(countDraft / 2 * _itemWFull); //change start position of items
        for (int i = 0; i < countDraft; i++) {
            GameObject itemData = mainObj.transform.GetChild(i).gameObject;
            // The first character of the data child's name picks the source box. Convert.ToInt32
            // throws on a non-digit, and digits outside the pack range fall back to 0.
            int type = Convert.ToInt32(itemData.name[0].ToString());
            if (type < 0 || type >= packCount) {
                type = 0;
            }
            // The box is keyed by its x before it is parented, and that key matches the local
            // position set just below.
            GameObject createItem = Instantiate(sourceBoxes[type], Vector3.zero, Quaternion.identity);
            createItem.name = sourceBoxes[type].name + i;
            _items.Add((int)vPos.x, createItem);
            createItem.transform.parent = this.transform;
            createItem.transform.localPosition = vPos;
            vPos.x += _itemWFull;

            // Clones the data object into the box at its origin. An empty "sandBox" child is added
            // to the clone.
            GameObject child = Instantiate(itemData, Vector3.zero, Quaternion.identity);
            child.transform.parent = createItem.transform;
            child.transform.localPosition = Vector3.zero;

            new GameObject("sandBox").transform.parent = child.transform;

            // Links the clone back to its data object and pack; the clone must carry a
            // MiniItemController.
            MiniItemController miniItem = child.GetComponent<MiniItemController>();
            miniItem.source = itemData;
            miniItem.packIndex = type;


            // Looker components are removed from the clone and its inactive children, and the
            // clone is then activated.
            foreach (Looker o in child.GetComponentsInChildren<Looker>(true)) {
                DestroyObject(o);
            }
            child.SetActive(true);
        }
        #endregion

        InitializeCat();

        LoadPromo();

        _lastTimeOfStartActScenario = Time.time;
        __firstClickToPack = true;
        // Gestures are enabled only after _itemWFull and the gallery bounds are known.
        AddRecognizers();
        UpdateItemInGallery();
        // Restores the saved pack and item position; as the first call, it jumps there without
        // animation.
        OnPackTap(packIndex, _itemIndex);
        StartCoroutine(AsyncRunActiveScenario());
    }

    /// <summary>
    /// Saves the active pack and the item digit from the active content's name, so Start can
    /// restore the position next time.
    /// </summary>
    void OnDisable() {
        if (_activeItem != null) {
            GameObject toSend = _activeItem.transform.GetChild(0).gameObject;
            if (toSend.name.Contains("lockItem")) {
                toSend = _activeItem.transform.GetChild(1).gameObject;
            }
            // Same rule as in OnPackTap: the third character of the name, or 0 if it is not a
            // digit.
            if (!int.TryParse(toSend.name[2].ToString(), out _itemIndex)) {
                _itemIndex = 0;
            }
        }
        else {
            _itemIndex = 0;
        }
        PlayerPrefs.SetInt("MG_packIdx", _packIndex);
        PlayerPrefs.SetInt("MG_boxIdx", _itemIndex);
        PlayerPrefs.Save();
    }
    /// <summary>
    /// Detaches everything Awake and Start registered, so a destroyed controller gets no more auth,
    /// pack-tap or gesture callbacks.
    /// </summary>
    void OnDestroy() {
        __hInstance = null;
        AlvitroSDK.AlvitroHelper.AuthEvent -= bugolockUpdate;
        if (Messenger.eventTable.ContainsKey("MiniOnClickPack")) {
            Messenger.RemoveListener<int, int>("MiniOnClickPack", OnPackTap);
        }
        RemoveRecognizers();
    }

    #region Rests
    int _maxKey = 0;
    int _minKey = 0;
    /// <summary>
    /// Finds the smallest and largest keys. It leaves the old values unchanged when _items is null
    /// or empty.
    /// </summary>
    void MaxMinKeys() {
        if (_items == null) {
            return;
        }
        if (_items.Count == 0) {
            return;
        }

        // The first entry seeds both bounds before the full scan.
        foreach (KeyValuePair<int, GameObject> g in _items) {
            _minKey = g.Key;
            _maxKey = g.Key;
            break;
        }

        foreach (KeyValuePair<int, GameObject> g in _items) {
            if (g.Key > _maxKey) {
                _maxKey = g.Key;
            }
            else if (g.Key < _minKey) {
                _minKey = g.Key;
            }
        }
    }

    /// <summary>
    /// Removes the first box of the given pack whose right neighbour (the leftmost box, for the
    /// rightmost one) belongs to another pack. Every box to its right then moves one item left, and
    /// the ring shrinks by one width.
    /// </summary>
    private void RemoveCrossItem(int pack) {
        MaxMinKeys();
        foreach (KeyValuePair<int, GameObject> cur in _items) {
            if (cur.Value.tag == pack.ToString()) {
                bool hasPack = false;
                // Looks up the right neighbour by key + (int)_itemWFull, so the keys must be
                // spaced exactly that far apart.
                if (cur.Key != _maxKey) {
                    hasPack = (_items[cur.Key + (int)_itemWFull].tag == pack.ToString());
                }
                else {
                    // The rightmost box wraps to the leftmost. With tags 0,0,0,1,1,1 at keys
                    // −1200…800 and pack 1, the boxes at 0 and 400 have pack-1 neighbours, so the
                    // box at 800 is removed.
                    hasPack = (_items[_minKey].tag == pack.ToString());
                }

                if (!hasPack) {
                    int key = cur.Key;
                    SortedDictionary<int, GameObject> newDict = new SortedDictionary<int, GameObject>();
                    foreach (KeyValuePair<int, GameObject> g in _items) {
                        if (g.Key < key) {
                            newDict.Add(g.Key, g.Value);
                        }
                        else if (g.Key > key) {
                            // Both the key and the world position move left by one width, keeping
                            // the keys consistent with the positions.
                            newDict.Add(g.Key - (int)_itemWFull, g.Value);
                            g.Value.transform.position -= (Vector3.right * _itemWFull);
                        }
                    }
                    Destroy(_items[key]);
                    _items = newDict;

                    // The wrap thresholds in UpdateScrollBox shrink with the row, so wrapping
                    // stays aligned after the removal.
                    __galleryLength -= _itemWFull;
                    __galleryShift -= (int)_itemWFull;
                    break;
                }
            }
        }
    }
    #endregion
}
