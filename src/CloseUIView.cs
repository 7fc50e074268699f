using UnityEngine;

/// <summary>
/// A button that closes the UI view it belongs to: it clears the view's mode in AppState,
/// broadcasts "CyreDorUIViewEvent.CloseUIView" with that mode and destroys the view.
/// </summary>
public class CloseUIView : ButtonWidget {

    /// <summary>
    /// The view to close; when empty, the outermost object above this one inside the UI container.
    /// </summary>
    public GameObject UIView;

    public CyreDorUIViewMode modeUIView = CyreDorUIViewMode.InfoView;

    protected override void DoAwake() {
        if (UIView == null) {
            var container = AppState.instance.uiContainer;
            var view = transform;
            while (view.parent != null && (container == null || view.parent.gameObject != container)) {
                view = view.parent;
            }
            UIView = view.gameObject;
        }
    }

    protected override void DoTouch() {
        AppState.instance.uiViewMode &= ~modeUIView;
        Messenger.Broadcast<CyreDorUIViewMode>("CyreDorUIViewEvent.CloseUIView", modeUIView);
        Destroy(UIView);
    }
}
