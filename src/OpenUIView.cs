/*
 * Opens a UIView prefab when the button widget is touched. DoTouch skips the touch if the widget
 * cannot execute, a UIView is already shown or widgets are locked. Otherwise it sets this widget's
 * mode bit in AppState.uiViewMode and broadcasts BeforeCreateUIView. It may then pass through the
 * parental gate service, and finally runs OnAction, directly or behind a screen fade. DoAction
 * loads the prefab, instantiates it, places it under UIContainer and broadcasts ShowUIView. The
 * mode bit is cleared again when a matching CloseUIView message arrives. That listener is added in
 * DoAwake and removed in DoDestroy.
 */
using System;

using UnityEngine;
using Sirenix.OdinInspector;

using Mage;
using Mage.Effects;

using Debug = Mage.MgDebug;

[DisallowMultipleComponent]
public class OpenUIView : ButtonWidget {
  [TabGroup("Action")]
  [Title("Настройки создания UIView", null, TitleAlignments.Left, true, true)]
  [Tooltip("Родительский объект для загружаемого префаба UIView.")]
  public GameObject UIContainer;
  [InfoBox("Режим отображения UIView", InfoMessageType.Info)]
  [TabGroup("Action")]
  public CyreDorUIViewMode modeUIView;
  [TabGroup("Action")]
  [InfoBox("Эффект перехода", InfoMessageType.Info)]
  public bool fading;
  [TabGroup("Action")]
  public bool autoBindUIContainer = true;

  private bool isUIContainer => UIContainer != null || autoBindUIContainer;

  [TabGroup("Action")]
  public string uriUIView = "UI/infoUIView";
  [Tooltip("Относительно родительский объект UIContainer.")]
  [TabGroup("Action")]
  [ShowIf("isUIContainer", true)]
  public Vector3 positionUIView = Vector3.zero;
  [Tooltip("Относительно родительский объект UIContainer.")]
  [TabGroup("Action")]
  [ShowIf("isUIContainer", true)]
  public Vector3 scaleUIView = Vector3.one;
  [Tooltip("Относительно родительский объект UIContainer.")]
  [TabGroup("Action")]
  [ShowIf("isUIContainer", true)]
  public Quaternion rotationUIView = Quaternion.identity;
  [TabGroup("Action")]
  [ShowIf("fading", true)]
  public float fadingOutTime = 0.5f;
  [ShowIf("fading", true)]
  [TabGroup("Action")]
  public float fadingInTime = 0.5f;

  GameObject _handleView;
  AppState _appState;

  /// <summary>
  /// Returns the cached prefab once one has loaded; a failed load leaves the cache null, so the
  /// next call tries all paths again. Free apps try uriUIView plus the converted free suffix, then
  /// plus "Lite", then the bare path; other app types use only the bare path.
  /// </summary>
  GameObject GetHandleUIView() {
    if (_handleView != null) return _handleView;
    // Для бесплатных приложений в первую очередь пытаемся загрузить
    // вариант UIView для бесплатной версии.
    if (AppSettings.instance.appInfo.activeAppType == CyreDorType.free) {
      _handleView = Resources.Load<GameObject>(uriUIView + CyreDorType.free.ConvertToString());
      if (_handleView == null) _handleView = Resources.Load<GameObject>(uriUIView + "Lite");
      if (_handleView == null) _handleView = Resources.Load<GameObject>(uriUIView);
    }
    else _handleView = Resources.Load<GameObject>(uriUIView);
    return _handleView;
  }

  void OnCloseUIView(CyreDorUIViewMode mode) {
    if (mode != modeUIView) return;
    // Clears only this widget's bits, e.g. a mode of A|B with modeUIView B becomes A.
    _appState.uiViewMode &= ~modeUIView;
  }
  protected override void DoAwake() {
    base.DoAwake();
    _appState = AppState.instance;
    Messenger.AddListener<CyreDorUIViewMode>("CyreDorUIViewEvent.CloseUIView", OnCloseUIView);
    // Привязка контейнера
    if (UIContainer == null && autoBindUIContainer)
      UIContainer = GameObject.Find("UIContainer");
  }
  /// <summary>
  /// Mirrors the guard at the start of DoTouch.
  /// </summary>
  protected override bool DoBreakTouch() => !widgetSettings.canExecute || _appState.isShowUIView || _appState.lockWidgets;
  protected void DoAction() {
    if (_handleView == null) _handleView = GetHandleUIView();
    bool isUIView = _handleView != null;
    if (isUIView) {
      var uiView = Instantiate(_handleView);
      if (UIContainer) {
        // Assigning parent keeps the world transform, so the local position, rotation and scale
        // are set afterwards to override it.
        uiView.transform.parent = UIContainer.transform;
        uiView.transform.localPosition = positionUIView;
        uiView.transform.localRotation = rotationUIView;
        uiView.transform.localScale = scaleUIView;
      }
    }
    // Listeners receive isUIView, which is false when no prefab could be loaded; the broadcast
    // still goes out in that case.
    if (Messenger.eventTable.ContainsKey("CyreDorUIViewEvent.ShowUIView"))
      Messenger.Broadcast<CyreDorUIViewMode, bool>("CyreDorUIViewEvent.ShowUIView",
          modeUIView, isUIView);
  }
  protected void OnAction() {
    if (fading == false) {
      DoAction();
      return;
    }
    // Blocks re-execution for the whole fade. With the default 0.5 s times, DoAction runs at 0.7 s
    // and execution is re-enabled at 0.7 + 1 + 0.5 = 2.2 s.
    widgetSettings.canExecute = false;
    MgScreenFaderController.Run(CyreDorFadingMode.OutContinued, fadingOutTime);
    StartCoroutine(MgCoroutineHelper.WaitThenCallback(fadingOutTime + .2f, () => {
      DoAction();
      MgScreenFaderController.Run(CyreDorFadingMode.In, fadingInTime);
      StartCoroutine(MgCoroutineHelper.WaitThenCallback(1, () => {
        StartCoroutine(MgCoroutineHelper.WaitThenCallback(fadingInTime, () => {
          widgetSettings.canExecute = true;
        }));
      }));
    }));
  }
  protected override void DoTouch() {
    // Fetches AppState here if DoAwake has not set it yet.
    if (_appState == null) _appState = AppState.instance;
    if (!widgetSettings.canExecute || _appState.isShowUIView || _appState.lockWidgets) return;
    // The mode bit is set before the gate, so it stays set while the gate is open; the cancel
    // delegate clears it again.
    _appState.uiViewMode |= modeUIView;
    Messenger.Broadcast<CyreDorUIViewMode>("CyreDorUIViewEvent.BeforeCreateUIView", modeUIView);
    if (widgetSettings.parentalGate) {
      Action<MonoBehaviour> cancel = (MonoBehaviour r) => {
        _appState.uiViewMode &= ~modeUIView;
        Messenger.Broadcast<CyreDorUIViewMode>("CyreDorUIViewEvent.CancelCreateUIView", modeUIView);
      };
      // The same cancel delegate is passed as both trailing callbacks.
      _appState.parentalGateSvc.CreateUIView((MonoBehaviour p) => {
        OnAction();
      }, cancel, cancel);
      return;
    }
    OnAction();
  }
  protected override void DoDestroy() {
    if (Messenger.eventTable.ContainsKey("CyreDorUIViewEvent.CloseUIView"))
      Messenger.RemoveListener<CyreDorUIViewMode>("CyreDorUIViewEvent.CloseUIView", OnCloseUIView);
  }
}
