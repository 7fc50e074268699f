using UnityEngine;
using Sirenix.OdinInspector;

[DisallowMultipleComponent]
public class ReviewButton : BaseOpenUrlButton {

  /// <summary>
  /// Records only the touch and open actions in uaData; unlike the base class, it opens no URI
  /// itself.
  /// </summary>
  protected override void DoTouch() {
    uaData["action"] = "touch";

    // for parentalGateSvc
    if (widgetSettings.parentalGate) {
      GlobalSingletonBehaviour<AppState>.instance.parentalGateSvc.
      CreateUIView(p => {
        uaData["action"] = "open";
      }, (Camera)null);
    } else {
      uaData["action"] = "open";
    }
  }
}
