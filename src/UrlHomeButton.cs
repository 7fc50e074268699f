/*
 * Opens the home URI from AppSettings.instance.ui.uriHome when touched.
 */
using Mage;
using Sirenix.OdinInspector;

public class UrlHomeButton : BaseOpenUrlButton {
  public string uri = string.Empty;

  public override string GetUri() {
    return AppSettings.instance.ui.uriHome;
  }
}
