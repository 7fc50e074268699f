/*
 * Opens a prefilled support mail message. GetUri builds an escaped subject and a body of device
 * and build details, caches both, and joins them into a mailto URI. The body is cleared when the
 * UI language change event arrives, so the next touch rebuilds it in Russian or English.
 */
using System;
using System.Text;
using UnityEngine;
using Sirenix.OdinInspector;

[DisallowMultipleComponent]
public class SupportButton : BaseOpenUrlButton {

  private string _subject = string.Empty;
  private string _body = string.Empty;

  public override string GetUri() {
    if (string.IsNullOrEmpty(_subject)) {
      _subject = Uri.EscapeDataString("Support for: " + BundleInfoBindings.bundleProductName);
    }

    if (string.IsNullOrEmpty(_body)) {
      string divider = "--------------------------------------";
      bool isRu = (GlobalSingletonBehaviour<AppState>.instance.currentLang == CyreDorUILang.ru);

      // create body
      StringBuilder strBuilder = new StringBuilder();
      strBuilder.AppendLine(divider);
      strBuilder.AppendLine((isRu) ? "ТЕХНИЧЕСКАЯ ИНФОРМАЦИЯ ДЛЯ СЛУЖБЫ ПОДДЕРЖКИ:" : "TECHNICAL INFORMATION FOR SUPPORT:");
      AddLine(strBuilder, "BUNDLE: ", BundleInfoBindings.bundleIdentifier);
      AddLine(strBuilder, "INTERNAL_NAME: ", AppSettings.instance.appInfo.bundleIdentifier, " (", MgCommonUtils.appVersion, ")");
      AddLine(strBuilder, "OS: ", SystemInfo.operatingSystem, "; ", SystemInfo.deviceModel);
      AddLine(strBuilder, "CPU: ", SystemInfo.processorType);
      AddLine(strBuilder, "GPU: ", SystemInfo.graphicsDeviceName, "; GPU_VER: ", SystemInfo.graphicsDeviceVersion);
      AddLine(strBuilder, "RAM: ", SystemInfo.systemMemorySize, "; GPU_RAM: ", SystemInfo.graphicsMemorySize);
      AddLine(strBuilder, "UNITY_VER: ", Application.unityVersion);
      AddLine(strBuilder, "TOOLKIT_VER: ", AppConfig.mtkVersion);
      strBuilder.AppendLine(divider);
      strBuilder.AppendLine((isRu) ? "ТЕКСТ СООБЩЕНИЯ:" : "ENTER YOUR MESSAGE:");
      strBuilder.AppendLine();
      // The whole body, newlines included, is percent-escaped so that it can sit in the URI query.
      _body = Uri.EscapeDataString(strBuilder.ToString());
    }

    return "mailto:feedback@studio.example?subject=" + _subject + "&body=" + _body;
  }

  /// <summary>
  /// Each call writes one line: " - ", then the items in order, then ";". For example, AddLine(sb,
  /// "CPU: ", x) gives " - CPU: x;".
  /// </summary>
  private void AddLine(StringBuilder stringBuilder, params object[] text) {
    stringBuilder.Append(" - ");
    foreach (object item in text) {
      stringBuilder.Append(item);
    }
    stringBuilder.AppendLine(";");
  }

  protected void OnChangeLangUI(CyreDorUILang newLang) {
    _body = string.Empty;
  }

  protected override void DoAwake() {
    // The listener is added after base.DoAwake and removed before base.DoDestroy, so it is paired
    // with the button's lifetime.
    base.DoAwake();
    Messenger.AddListener<CyreDorUILang>("CyreDorUIViewEvent.LangUI", OnChangeLangUI);
  }

  protected override void DoDestroy() {
    if (Messenger.eventTable.ContainsKey("CyreDorUIViewEvent.LangUI")) {
      Messenger.RemoveListener<CyreDorUILang>("CyreDorUIViewEvent.LangUI", OnChangeLangUI);
    }

    base.DoDestroy();
  }
}
