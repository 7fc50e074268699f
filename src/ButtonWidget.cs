/*
 * Turns a GameObject into a tappable button with a wobble scale effect. Press handlers shrink the
 * widget, Touch gates and starts the action, and LateUpdate drives the wobble through
 * ReactionEffect and then eases the scale back. Subclasses add behavior through the Do* hooks, and
 * DoTouch runs at the end of the wobble, right away, or after a delay when asyncTouch is set. A
 * static counter shared by every instance tracks unfinished touches, so ignoreMultiTouch can
 * refuse overlapping presses across buttons.
 */
using UnityEngine;
using System;
using Sirenix.OdinInspector;

public class ButtonWidget : MonoBehaviour {

  [Serializable]
  public class ButtonWidgetSettings {
    [PropertyOrder(0)]
    public GameObject widget = null;
    [NonSerialized]
    public Collider widgetCollider = null;

    [SerializeField]
    [HideInInspector]
    protected bool _canExecute = true;
    [PropertyOrder(4)]
    [ShowInInspector]
    public bool canExecute {
      get {
        return _canExecute;
      }
      set {
        _canExecute = value;
        if (widgetCollider != null) {
          widgetCollider.enabled = value;
        }
      }
    }
    [PropertyOrder(1)]
    public bool parentalGate = true; // if this button used functions your service  for parental gate
    [PropertyOrder(2)]
    public bool isAudioEffect = true;
    [PropertyOrder(3)]
    public bool useMouseDown = false; // execute Touch on mouse down
    [PropertyOrder(5)]
    [InfoBox("Wobble effect при нажатии", InfoMessageType.Info, null)]
    public bool isTouchEffect = true;
    [ShowIf("isTouchEffect", true)]
    [HideLabel]
    [PropertyOrder(6)]
    public TouchEffectParameters touchEffect = null;
    [PropertyOrder(6)]
    [InfoBox("Дополнительные параметры синхронизации touch", InfoMessageType.Info, null)]
    public bool showAdvncedMode = false;
    [PropertyOrder(7)]
    [ShowIf("showAdvncedMode", true)]
    public int afterTouchSkipFrames = 0;
    [PropertyOrder(8)]
    [ShowIf("showAdvncedMode", true)]
    public bool ignoreMultiTouch = true;
    [PropertyOrder(9)]
    [ShowIf("showAdvncedMode", true)]
    public bool asyncTouch = false;
    [PropertyOrder(10)]
    [ShowIf("showAdvncedMode", true)]
    public int asyncFrameRunTouch = 2;
  }

  protected const bool usingPlayMaker = false;
  protected const bool isNoAndroid = false;
  protected static int __countTouchInProcess = 0; // counter touched buttons

  [HideLabel]
  [PropertyOrder(0)]
  [TabGroup("Widget")]
  [Title("Настройки поведения Widget")]
  public ButtonWidgetSettings widgetSettings = null;
  /// <summary>
  /// _isWidgetTouch stays true from a touch until the ease-back finishes. _isWidgetTouchComplete
  /// becomes true once DoTouch has been dispatched and the counter released, and between the two
  /// moments the widget is easing back.
  /// </summary>
  protected bool _isWidgetTouch = false;
  protected bool _isWidgetTouchComplete = true;
  protected int _countFrame = 0;
  private Vector3 _initialScale = Vector3.one;
  private Vector3 _selectedScale = Vector3.one;
  private Vector3 _deltaScale = Vector3.zero;

  // reaction on touch
  private bool _isReaction = false;
  private float _startTime = 0.0f;

  public static void ResetTouchInProcess() {
    __countTouchInProcess = 0;
  }
  // read only
  public static int countTouchInProcess {
    get { return __countTouchInProcess; }
  }

  // read only
  public bool isWidgetTouch {
    get { return _isWidgetTouch; }
  }

  // read only
  public bool isWidgetTouchComplete {
    get { return _isWidgetTouchComplete; }
  }

  public void RefreshWidgetScale() {
    if (widgetSettings.touchEffect == null) {
      widgetSettings.touchEffect = new TouchEffectParameters();
    }
    // A zero initialScale in touchEffect means the widget's current localScale becomes the resting
    // scale, and a non-zero value overrides it. Any leftover ease-back step is dropped.
    _initialScale = (widgetSettings.touchEffect.initialScale == Vector3.zero) ? widgetSettings.widget.transform.localScale : widgetSettings.touchEffect.initialScale;
    _selectedScale = _initialScale;
    _deltaScale = Vector3.zero;
  }

  public void UpdateWidgetScale(Vector3 widgetLocalScale) {
    widgetSettings.widget.transform.localScale = widgetLocalScale;
    RefreshWidgetScale();
  }

  public void UpdateWidgetScale(Vector3 widgetLocalScale, Vector3 effectInitialScale) {
    widgetSettings.widget.transform.localScale = widgetLocalScale;
    widgetSettings.touchEffect.initialScale = effectInitialScale;
    RefreshWidgetScale();
  }

  // must be overrided on child that implements an ButtonWidget
  protected virtual void DoAwake() {}

  // must be overrided on child that implements an ButtonWidget
  protected virtual void DoStart() {}

  // must be overrided on child that implements an ButtonWidget
  protected virtual bool DoBreakTouch() {
    return !widgetSettings.canExecute;
  }

  // must be overrided on child that implements an ButtonWidget
  protected virtual void DoTouch() {}

  // must be overrided on child that implements an ButtonWidget
  protected virtual void DoDestroy() {}

  protected void Touch() {
    // reject call if is touch in process
    if (widgetSettings.ignoreMultiTouch && __countTouchInProcess > 0) {
      return;
    }

    // A second touch on the same button is refused until its wobble has finished.
    if (_isWidgetTouch && !_isWidgetTouchComplete) {
      return;
    }

    // can not execute
    if (DoBreakTouch()) {
      return;
    }

    // audio effect
    if (widgetSettings.isAudioEffect) {
      MgAudioHelper.Click();
    }

    // A touch while the last one still eases back starts from the resting scale.
    if (_isWidgetTouch && widgetSettings.widget) {
      widgetSettings.widget.transform.localScale = _initialScale;
    }

    // touch begin
    _isWidgetTouch = true;
    _isWidgetTouchComplete = false;
    ++__countTouchInProcess;

    if (widgetSettings.isTouchEffect) {
      // The resting scale is re-read at each touch, so scale changes made while idle become the
      // new rest.
      _initialScale = widgetSettings.widget.transform.localScale;
      _startTime = Time.time;
      _isReaction = true;

      // With asyncTouch, DoTouch starts with the wobble: at once when asyncFrameRunTouch is zero
      // or less, otherwise through MgCoroutineHelper.WaitThenCallback. ReactionEffect then skips
      // it. asyncTouch has no effect when isTouchEffect is off.
      if (widgetSettings.asyncTouch) {
        if (widgetSettings.asyncFrameRunTouch <= 0) {
          DoTouch();
        } else {
          StartCoroutine(MgCoroutineHelper.WaitThenCallback(widgetSettings.asyncFrameRunTouch, new Action(() => {
            DoTouch();
          })));
        }
      }
    } else {
      // not anime
      DoTouch();

      // сообщается о завершении touch
      _isWidgetTouchComplete = true;

      // The shared counter is clamped at zero, since ResetTouchInProcess can zero it while touches
      // are still running.
      --__countTouchInProcess;
      if (__countTouchInProcess < 0) {
        __countTouchInProcess = 0;
      }
    }
  }

  protected void ReactionEffect() {
    Vector3 endValue = Vector3.Scale(_initialScale, widgetSettings.touchEffect.extraScale);
    // t is the elapsed fraction of touchEffect.duration, and the target is the resting scale
    // multiplied per axis by extraScale. WobbleReaction receives both, may write a new scale into
    // endValue, and reports whether the effect goes on.
    float t = (Time.time - _startTime) / widgetSettings.touchEffect.duration;
    _isReaction = widgetSettings.touchEffect.WobbleReaction(t, ref endValue);

    if (_isReaction) {
      if (widgetSettings.widget) {
        widgetSettings.widget.transform.localScale = endValue;
      }
    } else {
      // When the wobble ends, the distance from rest is split into afterTouchSkipFrames equal
      // steps for LateUpdate to undo. For example, scale 1.2, rest 1.0 and four frames give a step
      // of 0.05 per frame. With zero frames, the full 0.2 is kept, but LateUpdate snaps straight
      // to rest instead.
      _deltaScale = widgetSettings.widget.transform.localScale - _initialScale;

      if (widgetSettings.afterTouchSkipFrames > 0) {
        _deltaScale = (1.0F / widgetSettings.afterTouchSkipFrames) * _deltaScale;
      }

      if (!widgetSettings.asyncTouch) {
        DoTouch();
      }

      // сообщается о завершении touch
      _isWidgetTouchComplete = true;

      --__countTouchInProcess;
      if (__countTouchInProcess < 0) {
        __countTouchInProcess = 0;
      }
    }
  }

  // кэширует компоненты ...
  [System.Diagnostics.CodeAnalysis.SuppressMessage("Style", "IDE0051:Удалите неиспользуемые закрытые члены", Justification = "<Ожидание>")]
  private void Awake() {
    _countFrame = 0;
    _isWidgetTouch = false;
    _isWidgetTouchComplete = true;

    // for default if widgetSettings.widget is empty
    if (widgetSettings == null) widgetSettings = new ButtonWidgetSettings();
    // for default if widgetSettings.widget is empty
    if (widgetSettings.widget == null) widgetSettings.widget = gameObject;
    // remember component from widget
    widgetSettings.widgetCollider = gameObject.GetComponent<Collider>();

    // RefreshWidgetScale runs before DoAwake, so subclasses find the settings, widget and resting
    // scale already set. Start repeats it to pick up scale changes made after Awake.
    RefreshWidgetScale();

    DoAwake();
  }

  [System.Diagnostics.CodeAnalysis.SuppressMessage("Style", "IDE0051:Удалите неиспользуемые закрытые члены", Justification = "<Ожидание>")]
  private void Start() {
    RefreshWidgetScale();

    DoStart();
  }

  [System.Diagnostics.CodeAnalysis.SuppressMessage("Style", "IDE0051:Удалите неиспользуемые закрытые члены", Justification = "<Ожидание>")]
  private void OnMouseDownMT() {
    // can not execute
    if (!widgetSettings.canExecute) {
      return;
    }

    // With useMouseDown the action fires on press. Otherwise the press only shrinks the widget to
    // the resting scale multiplied per axis by selectedScale and waits for the release.
    if (widgetSettings.useMouseDown) {
      Touch();
    } else {
      _selectedScale = Vector3.Scale(_initialScale, widgetSettings.touchEffect.selectedScale);
      if (widgetSettings.widget) {
        widgetSettings.widget.transform.localScale = _selectedScale;
      }
    }

    _isPressed = true;
  }

  [System.Diagnostics.CodeAnalysis.SuppressMessage("Style", "IDE0051:Удалите неиспользуемые закрытые члены", Justification = "<Ожидание>")]
  private void OnMouseExitMT() {
    // Leaving restores the resting scale unless a wobble is running, since the wobble owns the
    // scale until it ends.
    if (!widgetSettings.useMouseDown && !_isReaction) {
      if (widgetSettings.widget) {
        widgetSettings.widget.transform.localScale = _initialScale;
      }
    }

    _isPressed = false;
  }

  private bool _isPressed = false;

  [System.Diagnostics.CodeAnalysis.SuppressMessage("Style", "IDE0051:Удалите неиспользуемые закрытые члены", Justification = "<Ожидание>")]
  private void OnMouseUpAsButtonMT() {
    // A release fires Touch only when the press began on this button and never left it. In
    // useMouseDown mode the release does nothing.
    if (!widgetSettings.useMouseDown && _isPressed) {
      if (widgetSettings.widget) {
        widgetSettings.widget.transform.localScale = _initialScale;
      }

      Touch();
    }
  }

  // LateUpdate is called every frame, if the MonoBehaviour is enabled.
  [System.Diagnostics.CodeAnalysis.SuppressMessage("Style", "IDE0051:Удалите неиспользуемые закрытые члены", Justification = "<Ожидание>")]
  private void LateUpdate() {
    // After a completed touch, each frame subtracts one ease-back step. Once _countFrame reaches
    // afterTouchSkipFrames, the widget is set exactly to rest and the button accepts new touches.
    // This block runs before ReactionEffect, so the ease-back begins the frame after the wobble
    // ends.
    if (_isWidgetTouch && _isWidgetTouchComplete) {
      if (_countFrame >= widgetSettings.afterTouchSkipFrames) {
        _countFrame = 0;
        _isWidgetTouch = false;

        if (widgetSettings.widget) {
          widgetSettings.widget.transform.localScale = _initialScale;
        }
      } else {
        widgetSettings.widget.transform.localScale -= _deltaScale;
        ++_countFrame;
      }
    }

    if (_isReaction) {
      ReactionEffect();
    }
  }

  // OnDestroy
  [System.Diagnostics.CodeAnalysis.SuppressMessage("Style", "IDE0051:Удалите неиспользуемые закрытые члены", Justification = "<Ожидание>")]
  private void OnDestroy() {
    // A button destroyed mid-touch releases its share of the global counter, which would otherwise
    // keep ignoreMultiTouch buttons refusing touches.
    if (!_isWidgetTouchComplete) {
      --__countTouchInProcess;
      if (__countTouchInProcess < 0) {
        __countTouchInProcess = 0;
      }
    }

    DoDestroy();
  }
}
