/*
 * Resolves a URI for the running platform from a per-platform dictionary, using defaultUri as the
 * fallback. GetUri passes the platform key from MgUnityHelper.platform, with defaultUri as the
 * default value, to SafeGet.
 */
using System;
using UnityEngine;

using Sirenix.OdinInspector;

public class UriLabel : MonoBehaviour
{
	[Serializable]
	public class UriLabelSettings
	{	
		[Space(12)]
		public string defaultUri;
		
		[SerializeField][HideInInspector]
		private CyreDorPlatformAndStringDictionary _uri = null;
		[ShowInInspector]
		public CyreDorPlatformAndStringDictionary uri {
			get {
				if(_uri == null)
					_uri = new CyreDorPlatformAndStringDictionary();
				
				// An empty dictionary is replaced with ios and android entries that copy
				// defaultUri as it is at the moment of that access. Later changes to defaultUri do
				// not update them.
				if(_uri.Count < 1){					
					_uri = new CyreDorPlatformAndStringDictionary() {
						{CyreDorPlatform.ios, defaultUri}, 
						{CyreDorPlatform.android, defaultUri}
					};
				}
					
				return _uri;
			}
			private set { _uri = value; }
		}
		
		[Serializable]
		public class CyreDorPlatformAndStringDictionary : SerializableDictionaryBase<CyreDorPlatform, string> { }
	}
	
	[ShowInInspector]
	[Space(16)]
	[Header ("Список uri для платформ")]
	public UriLabelSettings	uriSettings;
	
	public string GetUri ()
	{
		// Platforms without an entry get defaultUri through SafeGet's default argument.
		return uriSettings.uri.SafeGet (MgUnityHelper.platform, uriSettings.defaultUri);
	}
}
