/*
 * Opens its view by adding modeUIView to the app's uiViewMode flags and broadcasting the
 * before-create event, then runs OnAction either at once or through the parental gate. If the gate
 * ends through either of its other two callbacks, the flag is removed again and a cancel event is
 * broadcast.
 */
using UnityEngine;

/// <summary>
/// Виджет открывает меню по умолчанию. Игнорирует настройку uiViewMode.
/// </summary>
public class OpenClearMenu : OpenUIView
{
    private AppState _appState;

    protected override void DoAwake()
    {
        _appState = GlobalSingletonBehaviour<AppState>.instance;
        base.DoAwake();
    }

    protected override void DoTouch()
    {
        // The app state is fetched again here when DoAwake left it null.
        if (_appState == null)
            _appState = GlobalSingletonBehaviour<AppState>.instance;
        if (!widgetSettings.canExecute || _appState.lockWidgets)
            return;
        _appState.uiViewMode |= modeUIView;
        Messenger.Broadcast("CyreDorUIViewEvent.BeforeCreateUIView", modeUIView);
        if (widgetSettings.parentalGate)
        {
            System.Action<MonoBehaviour> cancel = r =>
            {
                _appState.uiViewMode &= ~modeUIView;
                Messenger.Broadcast("CyreDorUIViewEvent.CancelCreateUIView", modeUIView);
            };
            _appState.parentalGateSvc.CreateUIView(p =>
            {
                OnAction();
            }, cancel, cancel);
        }
        else
        {
            OnAction();
        }
    }

    protected override bool DoBreakTouch()
    {
        // Touches are never blocked at this stage; DoTouch does its own checks.
        return false;
    }
}
