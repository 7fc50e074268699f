/*
 * Base for buttons that open a URI when touched. Subclasses supply the address through GetUri, and
 * DoTouch passes it to MgCommonUtils.OpenUriWithAudit, optionally behind the parental gate. uaData
 * holds an action label that goes from create to touch to open, and is replaced with destroy on
 * teardown.
 */
using System.Collections.Generic;
using UnityEngine;
using Sirenix.OdinInspector;

public class BaseOpenUrlButton : ButtonWidget {
  [TitleAttribute("Настройка кнопки перехода по ссылке")]
  [TabGroup("Action")]
  [PropertyTooltip("Если false то позволяет блокировать обработку Touch через AppState.instance.lockWidgets.")]
  public bool ignoreLockWidget = false;
  protected string _uaOpenUrlEvent = "BaseOpenUrlButton";
  protected string _fullName = "empty";

  // must be overrided on child that implements a BaseOpenUrlButton
  public virtual string GetUri() { return string.Empty; }
  protected Dictionary<string, System.Object> uaData;

  protected override void DoAwake() {
    _uaOpenUrlEvent = GetType().Name;
    _fullName = gameObject.GetFullName();

    // for track create button
    uaData = new Dictionary<string, System.Object> {
      { "action", "create" },
      { "sender", _fullName }
    };
  }

  protected override void DoDestroy() {
    uaData = new Dictionary<string, System.Object> {
      { "action", "destroy" }
    };
  }

  // must be overrided on child that implements an ButtonWidget
  protected override bool DoBreakTouch() {
    // && binds tighter than ||, so this reads (!ignoreLockWidget && lockWidgets) || !canExecute. A
    // global widget lock blocks the touch unless ignoreLockWidget is set, and a non-executable
    // widget always blocks it.
    return !ignoreLockWidget && GlobalSingletonBehaviour<AppState>.instance.lockWidgets || !widgetSettings.canExecute;
  }

  protected override void DoTouch() {
    // check uri
    string uri = GetUri();
    // An empty URI, which is what the base GetUri returns, ends the touch before the action label
    // changes.
    if (string.IsNullOrEmpty(uri)) {
      return;
    }

    uaData["action"] = "touch";

    // for parentalGateSvc
    if (widgetSettings.parentalGate) {
      GlobalSingletonBehaviour<AppState>.instance.parentalGateSvc.
      CreateUIView(p => {
        uaData["action"] = "open";
        MgCommonUtils.OpenUriWithAudit(this, uri);
      }, (Camera)null);
    }
    else {
      uaData["action"] = "open";
      MgCommonUtils.OpenUriWithAudit(this, uri);
    }
  }

}
