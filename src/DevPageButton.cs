/*
 * Opens the URI returned by MgCommonUtils.GetAppsDevUri when touched.
 */
using UnityEngine;
using Sirenix.OdinInspector;

public class DevPageButton : BaseOpenUrlButton {
  public override string GetUri() {
    return MgCommonUtils.GetAppsDevUri();
  }
}
