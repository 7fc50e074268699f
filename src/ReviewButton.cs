using UnityEngine;
using Sirenix.OdinInspector;

[DisallowMultipleComponent]
public class ReviewButton : BaseOpenUrlButton {

  /// <summary>
  /// Records the touch and open actions in uaData and opens the review page through
  /// ReviewRequestProxy rather than a URI of its own.
  /// </summary>
  protected override void DoTouch() {
    uaData["action"] = "touch";

    // for parentalGateSvc
    if (widgetSettings.parentalGate) {
      GlobalSingletonBehaviour<AppState>.instance.parentalGateSvc.
      CreateUIView(p => {
        uaData["action"] = "open";
        ReviewRequestProxy.OpenReview();
      }, (Camera)null);
    } else {
      uaData["action"] = "open";
      ReviewRequestProxy.OpenReview();
    }
  }
}
