/*
 * Opens a per-platform URI by looking up the current MgUnityHelper.platform in a serialized
 * dictionary, passing defaultUri as the fallback.
 */
using System;
using UnityEngine;
using Sirenix.OdinInspector;
using Sirenix.Serialization;

[DisallowMultipleComponent]
public class UriOpenButton : BaseOpenUrlButton { // open Uri button

  [Serializable] // hack for dictionary serialization
  public class CyreDorPlatformAndStringDictionary : SerializableDictionaryBase<CyreDorPlatform, string> { }

  [PropertyOrder(1)]
  [TabGroup("Action")]
  public string defaultUri;
  [ShowInInspector]
  [PropertyOrder(2)]
  [TabGroup("Action")]
  public CyreDorPlatformAndStringDictionary uri {
    get {
      if (_uri == null) {
        _uri = new CyreDorPlatformAndStringDictionary();
      }

      // An empty dictionary is filled with ios and android entries holding defaultUri as it is at
      // that moment. Later edits to defaultUri do not change entries already stored.
      if (_uri.Count < 1) {
        _uri = new CyreDorPlatformAndStringDictionary {
          { CyreDorPlatform.ios, defaultUri },
          { CyreDorPlatform.android, defaultUri }
        };
      }

      return _uri;
    }
    private set {
      _uri = value;
    }
  }
  [HideInInspector]
  [SerializeField]
  private CyreDorPlatformAndStringDictionary _uri;

  // must be overrided on child that implements a BaseOpenUrlButton
  public override string GetUri() {
    return uri.SafeGet(MgUnityHelper.platform, defaultUri);
  }
}
