/*
 * Drives a horizontal strip of equally spaced items from TouchKit gestures by moving this object's
 * local x, so that item n rests at x = n * _itemWFull. Start finds the camera and gathers
 * colliders for ignore zones and for left, centre and right tap targets. It then works out the
 * item pitch, picks an easing function and registers tap, swipe, pan and optional long-press
 * recognizers. A pan drags the strip directly; when it ends, a recent swipe velocity becomes a
 * whole number of items and the strip glides to that slot through coroutines built on _AsyncMove.
 * Shared flags keep moves from overlapping, and progress is reported through Messenger broadcasts.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Sirenix.OdinInspector;
using UnityEngine;

/// <summary>
/// TouchKit gestures for scrolling scroll panel for UI
/// </summary>
[DisallowMultipleComponent]
public class HScrollProxyWidget : MonoBehaviour {
    /// <summary>
    /// Inspector settings for the animated moves: which easing law Start binds to _Fmoving, the
    /// duration range used after a pan, and the parameters that only some laws read.
    /// </summary>
    [Serializable]
    public class MovingData {
        /// <summary>
        /// Drives the ShowIf on power, so it is shown only for the two Power laws.
        /// </summary>
        private bool isPower {
            get {
                return type == TypeMoving.Power || type == TypeMoving.PowerInOut;
            }
        }

        /// <summary>
        /// Drives the ShowIf on amplitude, so it is shown only for the Sin law.
        /// </summary>
        private bool isSin {
            get {
                return type == TypeMoving.Sin;
            }
        }

        /// <summary>
        /// Drives the ShowIf on backCoef, so it is shown for all three Back laws.
        /// </summary>
        private bool isBack {
            get {
                return type == TypeMoving.BackIn || type == TypeMoving.BackOut || type == TypeMoving.BackInOut;
            }
        }

        public TypeMoving type = TypeMoving.CircOut;

        /// <summary>
        /// After a pan the duration is minTime + stepTime * items moved, clamped to [minTime,
        /// maxTime]. Taps and long presses use minTime directly.
        /// </summary>
        public float minTime = 0.4f;
        public float maxTime = 0.8f;
        /// <summary>
        /// Added per item moved. A long-press release also adds it once to minTime for the final
        /// glide.
        /// </summary>
        public float stepTime = 0.1f;

        [ShowIf("isPower")]
        [Tooltip ("Степень для законов движения: 'Power'")]
        public float power = 0.5f;

        [ShowIf("isSin")]
        [Tooltip ("Амплитуда для законов движения: 'Sin'")]
        public float amplitude = 1f;

        [ShowIf("isBack")]
        [Tooltip ("Коэффициент для закона движения 'Back'")]
        public float backCoef = 1.5f;
    }

    /// <summary>
    /// Groups of objects whose colliders Start collects for tap hit tests. OnTap checks the centre
    /// group first; DetectDirMove then checks left (-1) before right (+1).
    /// </summary>
    [Serializable]
    public class TapData {
        public GameObject[] tapLeft;

        public GameObject[] tapCenter;

        public GameObject[] tapRight;
    }

    /// <summary>
    /// Per-aspect world-space areas that GetBoundaryFrame turns into screen rectangles. The pan
    /// frame is used by the pan and swipe recognizers, the tap frame by the tap and long-press
    /// recognizers.
    /// </summary>
    [Serializable]
    public class BoundFrameData {
        [Serializable]
        public class CyreDorAspectRatioAndBoundsDictionary : SerializableDictionaryBase<CyreDorAspectRatio, Bounds> { }

        public CyreDorAspectRatioAndBoundsDictionary toPanFrame;
        public CyreDorAspectRatioAndBoundsDictionary toTapFrame;
    }

    /// <summary>
    /// Easing laws. Start maps each listed value to a Moving* method and sends anything else to
    /// MovingPowInOut.
    /// </summary>
    [Serializable]
    public enum TypeMoving
    {
        Power = 0,
        PowerInOut = 1,

        Sin = 2,

        CircIn = 7,
        CircOut = 8,
        CircInOut = 9,

        SineIn = 10,
        SineOut = 11,
        SineInOut = 12,

        BackIn = 13,
        BackOut = 14,
        BackInOut = 15
    }

    /// <summary>
    /// Tuning data for the strip. The component reads these values in Start and AddRecognizers, and
    /// the easing methods read them each frame.
    /// </summary>
    [Serializable]
    public class HScrollSettings {
        private const bool usingPlayMaker = false;

        #region data for settings
        [ShowIf("sendMoveFinishedEventPM")]
        [LabelText("PMMoveFinishedEvent")]
        [Tooltip ("playMakerMoveFinishedEvent")]
        public string playMakerMoveFinishedEvent = "UI_SP_MoveFinished";

        [ShowIf("usingPlayMaker")]
        [LabelText("PMMoveItemsEventPatern")]
        [Tooltip("playMakerMoveItemsEventPatern")]
        public string playMakerMoveItemsEventPatern = "UI_SP_MoveItems_";

        [ShowIf("usingPlayMaker")]
        [LabelText("PMTapEventPatern")]
        [Tooltip("playMakerTapEventPatern")]
        public string playMakerTapEventPatern = "UI_SP_TAP_ACTIVE_OBJECT_";

        [ShowIf("usingPlayMaker")]
        [LabelText("PMUsingMultiplyItemsInEventPaterns")]
        [Tooltip("playMakerUsingMultiplyItemsInEventPaterns")]
        public bool playMakerUsingMyltiplyItemsInEventPaterns = true;

        [InfoBox("Расстояние между элементами в ленте")]
        [ShowInInspector]
        [PropertySpace (18)]
        [PropertyTooltip("Расстояние между элементами в ленте")]
        public Dictionary<CyreDorAspectRatio, float> ItemDistanceByAspect {
            // Creates the dictionary on first read and makes sure an AspectOthers entry exists, so
            // Start's fallback lookup with that key finds a value.
            get {
                if (_itemDistanceByAspect == null)
                    _itemDistanceByAspect = new Dictionary<CyreDorAspectRatio, float>();

                // The AspectOthers entry is filled once from the private _itemDistance field;
                // later reads keep whatever is stored.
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
        /// Added to the per-aspect item distance to give the pitch between item centres,
        /// _itemWFull.
        /// </summary>
        [InfoBox("Ширина элемента в ленте scroll")]
        [SpaceAttribute (12f)]
        public float itemWidth = 600f;

        [InfoBox("Коэф-нт скорости движения при LongTap для TouchKit")]
        public float scaleLongTapVelocity = 2f;

        [InfoBox("Время через которое срабатывает LongTap (пролистывание при зажатом контроле)")]
        [SpaceAttribute(12f)]
        public float durationLongTap = 0.5f;

        [InfoBox("Коэф-нт замедления скорости swipe TouchKit")]
        [SpaceAttribute(12f)]
        public float scaleSwipeVelocity = 0.5f;

        /// <summary>
        /// A pan that ends more than this many seconds after the last recognised swipe ignores that
        /// swipe's velocity.
        /// </summary>
        [InfoBox("Макс. время для swipe который будет обрабатыватся")]
        public float timeSwipeReaction = 0.25f;

        /// <summary>
        /// Given in screen pixels; AddRecognizers divides it by pixels per centimetre, because the
        /// pan's deltaTranslationCm is compared with it.
        /// </summary>
        [InfoBox("Чувствительность PanTouchKit к короткому толканию для перемещения одного элемента")]
        [SpaceAttribute(10)]
        public float thresholdShortPush = 12f;

        /// <summary>
        /// If empty, or holding a single null entry, Start fills this from objects tagged
        /// "TKIgnoreBound". Pans that start over any of their colliders do not drag the strip.
        /// </summary>
        [InfoBox("Список объектов, коллайдеры которых создают зоны игнорируемые TouchKit")]
        [SpaceAttribute(18)]
        public GameObject[] tkIgnoreBounds;

        [InfoBox("Области BoundaryFrame для TouchKit")]
        [SpaceAttribute(18)]
        public BoundFrameData boundFrameData;

        [InfoBox("Объекты для тапа")]
        [SpaceAttribute(18)]
        public TapData tapObjects;

        [InfoBox("Закон перемещения объектов")]
        [Tooltip("Тип и параметры анимирования перемещения объектов")]
        [SpaceAttribute(18)]
        public MovingData moving;

        [Tooltip("Отпралять сообщение, когда движение завершено")]
        public bool sendMoveFinishedEvent = false;

        /// <summary>
        /// Serialized backing store for ItemDistanceByAspect. It is hidden in the inspector, where
        /// the property is shown instead.
        /// </summary>
        [HideInInspector][SerializeField]
        private Dictionary<CyreDorAspectRatio, float> _itemDistanceByAspect;
        #endregion 

        private float _itemDistance;

        private bool sendMoveFinishedEventPM {
            get {
                return sendMoveFinishedEvent && false;
            }
        }
    }

    /// <summary>
    /// Used for every ScreenPointToRay and WorldToScreenPoint call. Start falls back to Camera.main
    /// when it is unassigned.
    /// </summary>
    [Tooltip ("Камера для расчетов позиций")]
    public Camera workCamera;

    [Header ("Параметры HScroll:")]
    public HScrollSettings settings;

    /// <summary>
    /// A quarter turn, used by _Sine.
    /// </summary>
    private const float PI05 = Mathf.PI / 2f;

    /// <summary>
    /// Local position assigned in Start, so the strip begins at item 0.
    /// </summary>
    private Vector3 _zeroPosition = Vector3.zero;

    /// <summary>
    /// Ray length for collider hit tests. Start adds the camera's far clip plane to it.
    /// </summary>
    private float _colliderDistance = 1000f;

    /// <summary>
    /// Filled once in Start from the settings' GameObjects. Objects without a Collider are skipped,
    /// so list indices can differ from the source array indices.
    /// </summary>
    private List<Collider> _tkIgnoreBoundsCollider = new List<Collider> ();
    private List<Collider> _tapLeftCollider = new List<Collider>();
    private List<Collider> _tapCenterCollider = new List<Collider>();
    private List<Collider> _tapRightCollider = new List<Collider>();

    #region app settings
    private AppState _appState;
    /// <summary>
    /// Aspect read from AppState in Start. It selects the item distance and the boundary frames,
    /// with AspectOthers as the fallback.
    /// </summary>
    private CyreDorAspectRatio _activeAspect;
    #endregion 

    /// <summary>
    /// Default easing law chosen in Start from settings.moving.type. _AsyncMove uses it whenever no
    /// law is passed in.
    /// </summary>
    private Func<Vector3, Vector3, float, Vector3> _Fmoving;

    private float _itemDistance;
    /// <summary>
    /// Pitch between neighbouring item positions: itemWidth + item distance, e.g. 600 + 100 = 700
    /// units.
    /// </summary>
    private float _itemWFull;

    #region gesture recognizers

    private TKTapRecognizer _tapRecognizer;
    private TKSwipeRecognizer _swipeRecognizer;
    private TKPanRecognizer _panRecognizer;
    private TKLongPressRecognizer _longPressRecognizer;

    #endregion

    /// <summary>
    /// Reused buffer so TouchInLockArea can build a Vector3 screen point without a new value each
    /// call.
    /// </summary>
    private Vector3 __touchLocation = Vector3.zero;

    #region local moves
    /// <summary>
    /// Part of lockScroll. MoveItems and the item coroutines hold it while a glide runs, so other
    /// gestures are ignored.
    /// </summary>
    private bool _tapLock;

    /// <summary>
    /// True from MoveItems, or from a long-press release, until the glide finishes. It stops a
    /// second MoveItems or long-press move from starting meanwhile.
    /// </summary>
    private bool _moveItems;
    private bool _itemMoving;
    /// <summary>
    /// Set while a glide is requested or running. A new pan drag clears it, which stops only glides
    /// started with checkSmooth true.
    /// </summary>
    private bool _smoothMoving;
    /// <summary>
    /// Set when the long press is recognised and cleared when it completes.
    /// AsyncMoveLongTapMoveItems keeps scrolling while it stays true.
    /// </summary>
    private bool _longTapMoving;

    private Vector3 _v_cached;
    #endregion 

    /// <summary>
    /// Проверка тача на попадание в область объекта
    /// </summary>
    /// <param name="touchLocation">Тач позиция </param>
    /// <returns></returns>
    private bool TouchInLockArea (Vector2 touchLocation) {
        // Only x and y are copied; z stays at its initial zero.
        __touchLocation.x = touchLocation.x;
        __touchLocation.y = touchLocation.y;

        RaycastHit hit;
        Ray ray = workCamera.ScreenPointToRay (__touchLocation);

        // Returns on the first ignore-zone collider hit, so overlapping zones count once. An empty
        // list always gives false.
        for (int i = 0; i < _tkIgnoreBoundsCollider.Count; i++) {
            if (_tkIgnoreBoundsCollider[i].Raycast (ray, out hit, _colliderDistance)) {
                return true;
            }
        }

        return false;
    }

    /// <summary>
    /// Удаление распознавателей
    /// </summary>
    private void RemoveRecognizers () {
        // Each recognizer is nulled after removal, so repeated calls, such as from AddRecognizers
        // and OnDestroy, skip what is already gone.
        if (_tapRecognizer != null) {
            TouchKit.removeGestureRecognizer (_tapRecognizer);
            _tapRecognizer = null;
        }

        if (_panRecognizer != null) {
            TouchKit.removeGestureRecognizer (_panRecognizer);
            _panRecognizer = null;
        }

        if (_swipeRecognizer != null) {
            TouchKit.removeGestureRecognizer (_swipeRecognizer);
            _swipeRecognizer = null;
        }

        if (_longPressRecognizer != null) {
            TouchKit.removeGestureRecognizer (_longPressRecognizer);
            _longPressRecognizer = null;
        }
    }

    /// <summary>
    ///  Формирование BoundaryFrame для распознавателей 
    /// </summary>
    /// <param name="bounds">Истанчик BoundFrameData.CyreDorAspectRatioAndBoundsDictionary</param>
    /// <param name="multiplyUnits">Мультипликатор Unity units</param>
    /// <returns></returns>
    private TKRect GetBoundaryFrame (IDictionary<CyreDorAspectRatio, Bounds> bounds, Vector2 multiplyUnits) {
        // Lookup order: active aspect, then AspectOthers, then _boundScreen. _boundScreen must be
        // set before this runs.
        CyreDorAspectRatio aspect = _activeAspect;
        if (!bounds.ContainsKey (aspect))
            aspect = CyreDorAspectRatio.AspectOthers;

        Bounds _toBounds = bounds.ContainsKey (aspect) ? bounds[aspect] : _boundScreen;
        // The frame is placed at the screen point of the bounds' centre, with the world size
        // scaled to pixels by multiplyUnits.
        Vector2 v = workCamera.WorldToScreenPoint (_toBounds.center);

        // Zero-size bounds, including the default _boundScreen, give a frame covering the whole
        // screen.
        if (_toBounds.size != Vector3.zero) 
            return new TKRect (_toBounds.size.x * multiplyUnits.x, _toBounds.size.y * multiplyUnits.y, v);

        return new TKRect (0, 0, Screen.width, Screen.height);
    }

    /// <summary>
    /// Добавление распознавателей и обработка событий
    /// </summary>
    private void AddRecognizers () {
        // Clears earlier recognizers first, so calling this again does not register duplicate
        // handlers with TouchKit.
        RemoveRecognizers ();

        float allowableMovementCm = 1.1f;

        #region для swipe
        // swipeStartTime and swipeVelocity are captured locals. The swipe handler writes them, the
        // pan-complete handler reads and resets them, and a tap also zeroes the velocity.
        float swipeStartTime = Time.time;
        // World units per screen pixel along x. It converts pan deltas and swipe speeds into local
        // position changes.
        float unitsPerPixel = TouchKit.instance.pixelsToUnityUnitsMultiplier.x;
        float pixelIsPerCm = TouchKit.instance.ScreenPixelsPerCm;
        float swipeVelocity = 0f;
        #endregion

        #region BoundaryFrame для распознавателей
        const float widthModif = 2f;
        // Screen pixels per world unit for an orthographic camera, since the visible width is 2 *
        // orthographicSize * aspect. Example: 1920 px over 2 * 5 * 1.78 ≈ 17.8 units gives about
        // 108 px per unit.
        Vector2 cameraScreenPointsMultiplier = new Vector2 (
            Screen.width / (widthModif * workCamera.orthographicSize * workCamera.aspect),
            Screen.height / (widthModif * workCamera.orthographicSize)
        );

        var boundFrame = settings.boundFrameData;
        #endregion

        #region Инициализация

        // Converts the pixel threshold to centimetres. At 48 px/cm the default 12 gives 0.25 cm.
        float threshold = settings.thresholdShortPush / pixelIsPerCm;
        #endregion 

        #region tkTap
        _tapRecognizer = new TKTapRecognizer (1f, allowableMovementCm);
        _tapRecognizer.boundaryFrame = GetBoundaryFrame (boundFrame.toTapFrame, cameraScreenPointsMultiplier);

        _tapRecognizer.gestureRecognizedEvent += (r) => {
            swipeVelocity = 0f;
            Vector2 touchLocation = r.touchLocation ();
            OnTap (new Vector3 (touchLocation.x, touchLocation.y));
        };
        #endregion

        #region tkSwipe
        _swipeRecognizer = new TKSwipeRecognizer (TKSwipeDirection.Horizontal, 1f, 1.5f);
        _swipeRecognizer.boundaryFrame = GetBoundaryFrame (boundFrame.toPanFrame, cameraScreenPointsMultiplier);

        // The swipe itself moves nothing. It only stores a signed velocity and a timestamp for the
        // pan-complete handler, with negative values for leftward swipes.
        _swipeRecognizer.gestureRecognizedEvent += (r) => {
            swipeVelocity = 0f;

            if (lockScroll) return;

            if (r.state == TKGestureRecognizerState.Recognized) {
                swipeVelocity = unitsPerPixel * r.swipeVelocity * pixelIsPerCm;
                swipeStartTime = Time.time;
                if (r.completedSwipeDirection == TKSwipeDirection.Left) {
                    swipeVelocity = -swipeVelocity;
                }
            } 
        };
        #endregion

        #region tkPan

        _panRecognizer = new TKPanRecognizer (0.5f);
        _panRecognizer.boundaryFrame = GetBoundaryFrame (boundFrame.toPanFrame, cameraScreenPointsMultiplier);

        // Drags the strip one-to-one with the finger. Clearing _smoothMoving stops any
        // interruptible glide, so it stops fighting the drag.
        _panRecognizer.gestureRecognizedEvent += (r) => {
            if (lockScroll || TouchInLockArea (r.touchLocation ())) return;
            _smoothMoving = false;

            _v_cached = transform.localPosition;
            _v_cached.x += unitsPerPixel * r.deltaTranslation.x;

            transform.localPosition = _v_cached;
        };

        // On release, picks a target slot: first from a fresh swipe, otherwise one item for a
        // short push past the threshold, otherwise the nearest slot.
        _panRecognizer.gestureCompleteEvent += (r) => {
            // Returns without moving if a glide is already running, so the strip may be left
            // between slots until the next gesture.
            if (_itemMoving || _smoothMoving || lockScroll || !gameObject.activeSelf) {
                swipeVelocity = 0f;
                return;
            }

            _v_cached = transform.localPosition;
            int moveItems = 0;

            if (Time.time - swipeStartTime <= settings.timeSwipeReaction) {
                // Example: swipe velocity 2800, scale 0.5 and pitch 700 give round(2) = 2 items to
                // the right.
                moveItems = Mathf.RoundToInt (settings.scaleSwipeVelocity * swipeVelocity / _itemWFull);
            }

            swipeVelocity = 0f;

            if (moveItems == 0 && Mathf.Abs (r.deltaTranslationCm) > threshold) {
                // Pans of exactly zero x translation count as positive and move one item right.
                moveItems = r.deltaTranslation.x >= 0 ? 1 : -1;
            }

            // Duration grows by stepTime per item moved either way, held between minTime and
            // maxTime. With the defaults 0.4, 0.1 and 0.8 a 3-item move takes 0.7 s.
            float time = Mathf.Clamp (settings.moving.minTime + settings.moving.stepTime * Mathf.Abs (moveItems), settings.moving.minTime, settings.moving.maxTime);
            // Target is relative to the nearest slot, not the start slot: from x = 1450 with pitch
            // 700 and moveItems -1, the target is (2 - 1) * 700 = 700.
            _v_cached.x = (CurrentItemByPos (_v_cached.x) + moveItems) * _itemWFull;
            _smoothMoving = true;

            // AsyncMoveBetweenPoints keeps checkSmooth on, so a new pan can cut this glide short.
            StartCoroutine (AsyncMoveBetweenPoints (transform.localPosition, _v_cached, time));
        };
        #endregion

        #region tkTapLong
        // A long press is registered only when its duration exceeds 0.35 s. Otherwise holding has
        // no scroll effect and only taps move items.
        if (settings.durationLongTap > 0.35f) {
            _longPressRecognizer = new TKLongPressRecognizer (settings.durationLongTap, allowableMovementCm);
            _longPressRecognizer.boundaryFrame = GetBoundaryFrame (boundFrame.toTapFrame, cameraScreenPointsMultiplier);

            _longPressRecognizer.gestureRecognizedEvent += (r) => {
                // Only one long-press scroll at a time. _longTapMoving also tells
                // AsyncMoveLongTapItems when to stop.
                if (_longTapMoving) return;
                _longTapMoving = true;
                Vector2 touchLocation = r.touchLocation ();
                OnLongTap (new Vector3 (touchLocation.x, touchLocation.y));
            };

            _longPressRecognizer.gestureCompleteEvent += (r) => {
                _longTapMoving = false;
            };
        } else {
            _longPressRecognizer = null;
        }

        #endregion

        // The long-press recognizer is added only when it was created above.
        TouchKit.addGestureRecognizer (_panRecognizer);
        TouchKit.addGestureRecognizer (_swipeRecognizer);
        TouchKit.addGestureRecognizer (_tapRecognizer);

        if(_longPressRecognizer != null)
            TouchKit.addGestureRecognizer (_longPressRecognizer);
    }

    /// <summary>
    /// Текущий элемент в ленте.
    /// </summary>
    /// <param name="x">Координата ленты</param>
    /// <returns></returns>
    public int CurrentItemByPos (float x) {
        // Rounds the distance from zero to the nearest slot and restores the sign. With pitch 700,
        // x = -1500 gives -round(2.14) = -2, and x = 349 gives 0.
        return (int)Mathf.Round (Mathf.Abs (x) / _itemWFull) * (int)Mathf.Sign (x);
    }

    /// <summary>
    /// Залочена ли лента
    /// </summary>
    private bool lockScroll {
        get {
            // Any one of these blocks scrolling: a running item glide, app views or a break flag
            // in AppState, a button being pressed, or this object being inactive.
            return _tapLock || _appState.isShowUIView || _appState.isShowDummyView || _appState.breakScroll || ButtonWidget.countTouchInProcess > 0 || ButtonWidgetStd.countTouchInProcess > 0 || !gameObject.activeSelf;
        }
    }

    /// <summary>
    /// Определить направление прокрутки.
    /// </summary>
    /// <param name="mousePos"> Позиция мыши</param>
    /// <returns></returns>
    private int DetectDirMove (Vector3 mousePos) {
        RaycastHit hit;
        // Left targets are tested before right ones, so a point inside both counts as left (-1).
        // No hit gives 0.
        for (int i = 0; i < _tapLeftCollider.Count; i++) {
            if (_tapLeftCollider[i].Raycast (workCamera.ScreenPointToRay (mousePos), out hit, _colliderDistance)) {
                return -1;
            }
        }

        for (int i = 0; i < _tapRightCollider.Count; i++) {
            if (_tapRightCollider[i].Raycast (workCamera.ScreenPointToRay (mousePos), out hit, _colliderDistance)) {
                return 1;
            }
        }

        return 0;
    }

    /// <summary>
    /// Передвинуть над активный элемент с анимацией.
    /// </summary>
    /// <param name="countItem">Колличество</param>
    /// <param name="timeInSecond">Время анимации в сек</param>
    public void MoveItems (int countItem, float timeInSecond = 0.5f, int moveType = 0) {
        // Ignored while any glide runs, for a zero count, or when inactive. Callers get no signal
        // that the request was dropped.
        if (_smoothMoving || _moveItems || countItem == 0 || !gameObject.activeSelf) return;

        _tapLock = true;
        _itemMoving = true;
        var _v_start = transform.localPosition;
        var _v_end = _v_start;

        // moveType 0 snaps to a slot, and any other value offsets by whole pitches from the exact
        // current x. From x = 1450 with pitch 700 and +1, these give 2100 and 2150.
        _v_end.x = moveType == 0 ? _itemWFull * (CurrentItemByPos (_v_start.x) + countItem) :
                                   (_v_start.x) + _itemWFull * countItem;

        _moveItems = true;

       _smoothMoving = true;

        // The broadcast carries the item index before the move and the requested count, and is
        // sent only when a listener is registered.
        if (Messenger.eventTable.ContainsKey("mg_uiSPTapNavItem"))
            Messenger.Broadcast("mg_uiSPTapNavItem", CurrentItemByPos(transform.localPosition.x), countItem);

        // AsyncMoveItem runs with checkSmooth off, so pans cannot cut this glide short; lockScroll
        // already blocks them through _tapLock.
        StartCoroutine (AsyncMoveItem (transform.localPosition, _v_end, timeInSecond));
    }

    /// <summary>
    /// LongTap: двигать ленту пока удерживается длинный тап.
    /// </summary>
    /// <param name="mousePos"> Позиция мыши для определения направления.</param>
    private void OnLongTap (Vector3 mousePos) {
        // Returns early while a glide runs; _longTapMoving then stays set until the press
        // completes.
        if (_itemMoving || _smoothMoving || !gameObject.activeSelf) return;

        if (lockScroll) return;

        int countItem = DetectDirMove (mousePos);

        if (countItem != 0) {
            StartCoroutine (AsyncMoveLongTapItems (countItem, settings.moving.minTime));
        }
    }

    /// <summary>
    /// Обработка тапа по ленте
    /// </summary>
    /// <param name="mousePos"> Позиция мыши/тача</param>
    private void OnTap (Vector3 mousePos) {
        if (_itemMoving || _smoothMoving || lockScroll || !gameObject.activeSelf) return;
        RaycastHit hit;

        // Returns before the direction checks when the centre array is null, so left and right
        // taps also do nothing in that case.
        if (settings.tapObjects.tapCenter == null) return;

        for (int i = 0; i < _tapCenterCollider.Count; i++) {
            if (_tapCenterCollider[i].Raycast (workCamera.ScreenPointToRay (mousePos), out hit, _colliderDistance)) {
                // The second argument is the index in the collected centre-collider list, which
                // can differ from the tapCenter array index when entries lack colliders.
                if (Messenger.eventTable.ContainsKey("mg_uiSPTapActiveItem"))
                    Messenger.Broadcast("mg_uiSPTapActiveItem", CurrentItemByPos(transform.localPosition.x), i);
                return;
            }
        }

        int countItem = DetectDirMove (mousePos);

        if (countItem != 0) {
            MoveItems (countItem, settings.moving.minTime);
        }
    }

    #region Moving Laws
    /// <summary>
    /// Power law: with the default 0.5 it is a square root, fast at the start; values above 1 start
    /// slowly.
    /// </summary>
    private float _Pow (float t) {
        return Mathf.Pow (t, settings.moving.power);
    }

    private Vector3 MovingPow (Vector3 start, Vector3 move, float time) {
        return move * _Pow (time) + start;
    }

    private Vector3 MovingPowInOut (Vector3 start, Vector3 move, float time) {
        // Runs the power curve over double speed in each half, mirrored in the second, so both
        // halves meet at 0.5 when time = 0.5.
        return move * ((time < 0.5f) ? (0.5f * _Pow (2f * time)) : (1.0f - 0.5f * _Pow (2f * (1f - time)))) + start;
    }

    private float _Sin (float t) {
        // Rises to amplitude at t = 0.5 and returns to 0 at t = 1, so the curve goes out and back
        // instead of rising steadily toward the end.
        return settings.moving.amplitude * Mathf.Sin (t * Mathf.PI);
    }

    private Vector3 MovingSin (Vector3 start, Vector3 move, float time) {
        return move * _Sin (time) + start;
    }

    private float _Back (float t) {
        float b = settings.moving.backCoef;
        // Back law: 0 at t = 0 and 1 at t = 1, but negative for t below b/(b + 1). With b = 1.5, t
        // = 0.3 gives 0.09 * (-0.75) ≈ -0.07, a small pull away from the target.
        return t * t * ((b + 1f) * t - b);
    }

    private Vector3 MovingBackIn (Vector3 start, Vector3 move, float time) {
        return move * _Back (time) + start;
    }

    private Vector3 MovingBackOut (Vector3 start, Vector3 move, float time) {
        // The Out variants mirror the In curve, 1 - f(1 - t), so Back overshoots past the end near
        // the finish.
        return move * (1f - _Back (1f - time)) + start;
    }

    private Vector3 MovingBackInOut (Vector3 start, Vector3 move, float time) {
        return move * ((time < 0.5f) ? (0.5f * _Back (2f * time)) : (1.0f - 0.5f * _Back (2f * (1f - time)))) + start;
    }

    private float _Circ (float t) {
        // Equals 1 - sqrt(1 - t²), a quarter circle that starts flat and steepens toward t = 1.
        return 1f - Mathf.Sin (Mathf.Acos (t));
    }

    private Vector3 MovingCircIn (Vector3 start, Vector3 move, float time) {
        return move * _Circ (time) + start;
    }

    private Vector3 MovingCircOut (Vector3 start, Vector3 move, float time) {
        return move * (1f - _Circ (1f - time)) + start;
    }

    private Vector3 MovingCircInOut (Vector3 start, Vector3 move, float time) {
        return move * ((time < 0.5f) ? (0.5f * _Circ (2f * time)) : (1f - 0.5f * _Circ (2f * (1f - time)))) + start;
    }

    private float _Sine (float t) {
        // Reaches 0 at t = 0 and 1 at t = 1, starting slowly; at t = 0.5 it gives about 0.29.
        return 1f - Mathf.Sin ((1f - t) * PI05);
    }

    private Vector3 MovingSineIn (Vector3 start, Vector3 move, float time) {
        return move * _Sine (time) + start;
    }

    private Vector3 MovingSineOut (Vector3 start, Vector3 move, float time) {
        return move * (1f - _Sine (1f - time)) + start;
    }

    private Vector3 MovingSineInOut (Vector3 start, Vector3 move, float time) {
        return move * ((time < 0.5f) ? (0.5f * _Sine (2f * time)) : (1f - 0.5f * _Sine (2f * (1f - time)))) + start;
    }

    private Vector3 MovingForLongTap (Vector3 start, Vector3 move, float time) {
        // Linear in time.
        return move * time + start;
    }

    private Vector3 MovingForLongTapEnd (Vector3 start, Vector3 move, float time) {
        // Quadratic ease-out used for the final long-press glide: t = 0.5 already covers 75% of
        // the distance.
        return move * (1f - Mathf.Pow (1f - time, 2)) + start;
    }
    #endregion 

    private void UpdateScrollBox (Vector3 newPosition) {
        transform.localPosition = newPosition;
    }

    /// <summary>
    /// Движение виджета с анимацией.
    /// </summary>
    /// <param name="start">Откуда двигаться</param>
    /// <param name="end">Куда двигаться</param>
    /// <param name="time">время анимации</param>
    /// <param name="checkSmooth">Проверка смузинга</param>
    /// <param name="Fmoving">Законы Мувинга</param>
    /// <returns></returns>
    private IEnumerator _AsyncMove (Vector3 start, Vector3 end, float time, bool checkSmooth = true, Func<Vector3, Vector3, float, Vector3> Fmoving = null) {
        // Jumps to start first, so the glide begins from exactly where the caller measured.
        UpdateScrollBox (start);

        if (Fmoving == null)
            Fmoving = _Fmoving;

        float t = 0;
        Vector3 move = (end - start);
        // Progress t grows by smoothDeltaTime / time each frame, so t reaches 1 after about time
        // seconds.
        float multiplyTime = 1f / time;

        // The direction decides which side of end counts as overshooting, so each branch mirrors
        // the other.
        if (end.x - start.x < 0) {
            while (t < 1) {
                // A pan drag clears _smoothMoving; when checkSmooth is on, the glide stops here
                // and the final snap to end is skipped.
                if (checkSmooth && !_smoothMoving) { yield break; }

                t += Time.smoothDeltaTime * multiplyTime;
                var v_ = Fmoving (start, move, t);
                // When the law passes the target, e.g. a Back curve, the strip instead closes half
                // the remaining gap twice (50%, then 75%) and then snaps to end.
                if (v_.x < end.x) {
                    Vector3 deltaJump = 0.5f * (end - transform.localPosition);
                    for (int i = 0; i < 2; i++) {
                        UpdateScrollBox (transform.localPosition + deltaJump);
                        yield return null;
                        if (checkSmooth && !_smoothMoving) { yield break; };
                    }

                    break;
                }

                UpdateScrollBox (v_);

                yield return null;
            }
        } else {
            while (t < 1) {
                if (checkSmooth && !_smoothMoving) { yield break; }

                t += Time.smoothDeltaTime * multiplyTime;
                var v_ = Fmoving (start, move, t);
                if (v_.x > end.x) {
                    Vector3 deltaJump = 0.5f * (end - transform.localPosition);
                    for (int i = 0; i < 2; i++) {
                        UpdateScrollBox (transform.localPosition + deltaJump);
                        yield return null;
                        if (checkSmooth && !_smoothMoving) { yield break; };
                    }


                    break;
                }

                UpdateScrollBox (v_);

                yield return null;
            }
        }

        // Reached after normal completion or an overshoot, and guarantees the strip rests exactly
        // on end.
        UpdateScrollBox (end);
    }

    private IEnumerator AsyncMoveBetweenPoints (Vector3 start, Vector3 end, float time) {
        // Skips the move when a pan has already cleared _smoothMoving before this coroutine first
        // runs.
        if (!_smoothMoving) yield break;

        IEnumerator asyncMove = _AsyncMove (start, end, time);

        while (asyncMove.MoveNext ())
            yield return asyncMove.Current;

        // Runs even when a pan stopped the glide early, so the finished broadcast is also sent for
        // interrupted glides.
        _smoothMoving = false;

        if (settings.sendMoveFinishedEvent && Messenger.eventTable.ContainsKey("mg_uiSPMoveFinished"))
            Messenger.Broadcast("mg_uiSPMoveFinished");
    }

    /// <summary>
    /// Плавное перемещение элемента к цели
    /// </summary>
    /// <param name="end">Конечная точка</param>
    /// <param name="time">Время анимации</param>
    /// <returns></returns>
    private IEnumerator AsyncMoveItem (Vector3 start, Vector3 end, float time) {

        // Bails out and clears only _moveItems when nothing requested the glide.
        if (!_smoothMoving) {
            _moveItems = false;
            yield break;
        }

        _tapLock = true;
        _itemMoving = true;

        IEnumerator asyncMove = _AsyncMove (start, end, time, false);

        while (asyncMove.MoveNext ())
            yield return asyncMove.Current;

        // Releases all move flags together at the end, which reopens gestures through lockScroll.
        _tapLock = false;
        _itemMoving = false;
        _moveItems = false;
        _smoothMoving = false;

        if (settings.sendMoveFinishedEvent && Messenger.eventTable.ContainsKey("mg_uiSPMoveFinished"))
            Messenger.Broadcast("mg_uiSPMoveFinished");
    }

    /// <summary>
    /// Плавно перемещать лету при долгом таче, а затем остановить на ближайшем элементе, анимированно.
    /// </summary>
    /// <param name="countItem"></param>
    /// <param name="timeInSecond"></param>
    /// <returns></returns>
    private IEnumerator AsyncMoveLongTapItems (int countItem, float timeInSecond) {
        if (_smoothMoving || _moveItems || countItem == 0) yield break;

        Vector3 _v = transform.localPosition;
        float time = settings.moving.minTime;
        float unitsPerPixel = TouchKit.instance.pixelsToUnityUnitsMultiplier.x;
        // Constant velocity in units per second, signed by countItem. With unitsPerPixel 1, scale
        // 1 and pitch 700 over 0.4 s, that is 1750 units per second, one pitch per cycle.
        float speed = unitsPerPixel * settings.scaleLongTapVelocity * (countItem * _itemWFull / time);
        float multiplyTime = 1f / time;

        // Starting above 1 makes the first pass take the else branch, which resets t and
        // broadcasts at once.
        float t = 2;
        do {
            // Each cycle of about minTime seconds scrolls at constant speed, then broadcasts the
            // current item again while the press is held.
            if (t < 1) {
                t += Time.smoothDeltaTime * multiplyTime;
                _v.x += speed * Time.smoothDeltaTime;

                UpdateScrollBox (_v);
            } else {
                t = 0;

                if (Messenger.eventTable.ContainsKey("mg_uiSPLongTapNavItem"))
                    Messenger.Broadcast("mg_uiSPLongTapNavItem", CurrentItemByPos(transform.localPosition.x), countItem);
            }

            yield return null;
        } while (_longTapMoving);

        _v = transform.localPosition;
        // After release the strip glides one further slot past the nearest slot in the scroll
        // direction.
        _v.x = _itemWFull * (CurrentItemByPos (_v.x) + countItem);

        _smoothMoving = true;
        _moveItems = true;

        if (Messenger.eventTable.ContainsKey("mg_uiSPLongTapNavItem"))
            Messenger.Broadcast("mg_uiSPLongTapNavItem", CurrentItemByPos(transform.localPosition.x), countItem);

        // The final glide takes minTime + stepTime and eases out with MovingForLongTapEnd.
        StartCoroutine (AsyncLongTapMoveItem (transform.localPosition, _v, time + settings.moving.stepTime, lastItem: true));
    }

    private IEnumerator AsyncLongTapMoveItem (Vector3 start, Vector3 end, float time, bool lastItem = false) {
        if (!_smoothMoving) {
            _moveItems = false;
            yield break;
        }

        // The law is passed explicitly, so the configured _Fmoving is not used for long-press
        // glides.
        Func<Vector3, Vector3, float, Vector3> moveF = MovingForLongTap;
        if(lastItem) {
            moveF = MovingForLongTapEnd;
        }

        _tapLock = true;
        _itemMoving = true;

        // checkSmooth is off here, so pans cannot interrupt the final long-press glide.
        IEnumerator asyncMove = _AsyncMove (start, end, time, false, moveF);

        while (asyncMove.MoveNext ())
            yield return asyncMove.Current;

        _tapLock = false;
        _itemMoving = false;
        _moveItems = false;
        _smoothMoving = false;

        if (settings.sendMoveFinishedEvent && Messenger.eventTable.ContainsKey("mg_uiSPMoveFinished"))
            Messenger.Broadcast("mg_uiSPMoveFinished");
    }

    #region MonoBehaviour
    /// <summary>
    /// Initialisation order matters: the camera is needed for _colliderDistance and the ray tests,
    /// and _boundScreen must be set before AddRecognizers reads it.
    /// </summary>
    private void Start () {
        _appState = AppState.instance;
        _activeAspect = _appState.aspect;

        if(workCamera == null) {
            workCamera = Camera.main;
        }

        // Adds the far clip plane so rays reach colliders anywhere in the camera's range, e.g.
        // 1000 + 1000 = 2000 units.
        _colliderDistance += workCamera.farClipPlane;

        #region Инициализация массивов коллайдеров игнорирующих свайп
        if (settings.tkIgnoreBounds == null) {
            settings.tkIgnoreBounds = new GameObject[0];
        }

        // An empty list, or one holding a single null slot, is replaced by every object tagged
        // "TKIgnoreBound".
        if (settings.tkIgnoreBounds.Length < 1) {
            settings.tkIgnoreBounds = GameObject.FindGameObjectsWithTag ("TKIgnoreBound");
        } else if (settings.tkIgnoreBounds.Length == 1 && settings.tkIgnoreBounds[0] == null) {
            settings.tkIgnoreBounds = GameObject.FindGameObjectsWithTag ("TKIgnoreBound");
        }

        if (settings.tkIgnoreBounds != null) {
            for (int i = 0; i < settings.tkIgnoreBounds.Length; i++) {
                Collider c = settings.tkIgnoreBounds[i].GetComponent<Collider>();
                if (c != null) _tkIgnoreBoundsCollider.Add(c);
            }
        }

        if (settings.tapObjects.tapLeft != null) {
            for (int i = 0; i < settings.tapObjects.tapLeft.Length; i++) {
                Collider c = settings.tapObjects.tapLeft[i].GetComponent<Collider>();
                if (c != null) _tapLeftCollider.Add(c);
            }
        }

        if (settings.tapObjects.tapCenter != null) {
            for (int i = 0; i < settings.tapObjects.tapCenter.Length; i++) {
                Collider c = settings.tapObjects.tapCenter[i].GetComponent<Collider>();
                if (c != null) _tapCenterCollider.Add(c);
            }
        }

        if (settings.tapObjects.tapRight != null) {
            for (int i = 0; i < settings.tapObjects.tapRight.Length; i++) {
                Collider c = settings.tapObjects.tapRight[i].GetComponent<Collider>();
                if (c != null) _tapRightCollider.Add(c);
            }
        }
        #endregion

        _activeAspect = _appState.aspect;
        var act = _activeAspect;
        // Falls back to the AspectOthers entry, which the ItemDistanceByAspect getter always adds.
        if (!settings.ItemDistanceByAspect.ContainsKey(_activeAspect))
            act = CyreDorAspectRatio.AspectOthers;

        _itemDistance = settings.ItemDistanceByAspect[act];
        // The item pitch is fixed here; later aspect changes do not update it.
        _itemWFull = settings.itemWidth + _itemDistance;

        transform.localPosition = _zeroPosition;

        // The chosen law applies to pan glides and MoveItems. Long-press glides pass their own
        // laws.
        switch (settings.moving.type) {
        case TypeMoving.Power: _Fmoving = MovingPow; break;
        case TypeMoving.PowerInOut: _Fmoving = MovingPowInOut; break;
        case TypeMoving.Sin: _Fmoving = MovingSin; break;
        case TypeMoving.CircIn: _Fmoving = MovingCircIn; break;
        case TypeMoving.CircOut: _Fmoving = MovingCircOut; break;
        case TypeMoving.CircInOut: _Fmoving = MovingCircInOut; break;
        case TypeMoving.SineIn: _Fmoving = MovingSineIn; break;
        case TypeMoving.SineOut: _Fmoving = MovingSineOut; break;
        case TypeMoving.SineInOut: _Fmoving = MovingSineInOut; break;
        case TypeMoving.BackIn: _Fmoving = MovingBackIn; break;
        case TypeMoving.BackOut: _Fmoving = MovingBackOut; break;
        case TypeMoving.BackInOut: _Fmoving = MovingBackInOut; break;
        default: _Fmoving = MovingPowInOut; break;
        }

        // A zero-size bounds makes GetBoundaryFrame fall back to a full-screen frame when an
        // aspect has no entry.
        _boundScreen = new Bounds (Vector3.zero, Vector3.zero);
        AddRecognizers ();
    }

    private Bounds _boundScreen;

    /// <summary>
    /// Unregisters the recognizers from TouchKit so their handlers stop once this component is
    /// destroyed.
    /// </summary>
    private void OnDestroy () {
        RemoveRecognizers ();
    }
    #endregion 
}
