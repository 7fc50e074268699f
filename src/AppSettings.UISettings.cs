/*
 * Holds UI language settings and Resources path prefixes. The supported-language table fills
 * itself lazily with every CyreDorUILang value and marks English as supported. While
 * multi-language mode is on, defaultLang accepts only languages ticked in that table, and turning
 * the mode on resets the default to English. Both setters clear the cached defaultLangStr so it is
 * rebuilt from _defaultLang. Resource URIs are constant folder prefixes, with uriClick appending
 * the click sound name.
 */
using Mage;
using Mage.Effects;
using Sirenix.OdinInspector;
using System;
using UnityEngine;

/// <summary>
/// ScriptableObject: настройки UI:
/// язык, Resources
/// </summary>
public partial class AppSettings : ScriptableObject
{
	[Serializable]
	public class UISettings
	{
		/// <summary>
		/// Must equal the number of CyreDorUILang values; supportedLang refills itself whenever it
		/// holds fewer entries than this.
		/// </summary>
		private const int langCount = 19;
		
		[SerializeField, HideInInspector]
		private bool _isMultiLang = true;

		[ShowInInspector]
		[InfoBox("!R", InfoMessageType.None)]
		public bool isMultiLang
		{
			get { return _isMultiLang; }
			private set
			{
				// Turning multi-language mode on forces English as the default and clears the
				// cached text so defaultLangStr recomputes.
				_isMultiLang = value;
				if (_isMultiLang)
				{
					_defaultLang = CyreDorUILang.en;
					_defaultLangStr = String.Empty;
				}
			}
		}

		[InfoBox("!R", InfoMessageType.None)]
		[ShowInInspector]
		public CyreDorUILang defaultLang
		{
			get { return _defaultLang; }
			private set
			{
				// Clears the cache before validating, so even a rejected value makes
				// defaultLangStr recompute from the unchanged _defaultLang.
				_defaultLangStr = String.Empty;
				if (_isMultiLang)
				{
					// In multi-language mode the value must not be none and must be ticked in
					// supportedLang; reading supportedLang here may first refill it.
					if (value != CyreDorUILang.none && supportedLang[value])
					{ 
						_defaultLang = value; 
					}
					else
					{
						Debug.LogError(MgUnityExtension.AddTime("AppSettings:DefaultLang: '") + value + "' is not suppoerted lang!");
					}
				}
				else
				{
					// Single-language mode accepts any value except none and does not consult
					// supportedLang.
					if (value != CyreDorUILang.none)
					{ 
						_defaultLang = value; 
					}
				}
			}
		}
		[SerializeField, HideInInspector]
		private CyreDorUILang _defaultLang = CyreDorUILang.en;

		public string defaultLangStr
		{
			get 
			{ 
				// Recomputed whenever the cache is empty, which the isMultiLang and defaultLang
				// setters arrange by clearing it.
				if (string.IsNullOrEmpty(_defaultLangStr))
				{
					_defaultLangStr = _defaultLang.ConvertToString();
				}
				return _defaultLangStr;
			}
		}
		private string _defaultLangStr = string.Empty;


		/// <summary>
		/// Список поддерживаемых языков
		/// </summary>
		[SerializeField, HideInInspector]
		[DictionaryDrawerSettings(IsReadOnly = true)]
		private CyreDorUILangAndBoolDictionary _supportedLang;
		[Serializable]
		public class CyreDorUILangAndBoolDictionary : SerializableDictionaryBase<CyreDorUILang, bool> {}

		[ShowIf("_isMultiLang", true)]
		[ShowInInspector]
		public CyreDorUILangAndBoolDictionary supportedLang
		{
			// Refills when null or holding fewer than langCount entries: every missing enum value
			// is added as false and existing flags are kept; for example, a saved table of 17
			// entries gains the two missing languages, unticked.
			get 
			{
				// при каждом новом поддерживаемом языке нужно добавлять
				if (_supportedLang == null || _supportedLang.Count < langCount)
				{
					if (_supportedLang == null)
						_supportedLang = new CyreDorUILangAndBoolDictionary();

					// все остальные enum типа CyreDorUILang
					foreach (CyreDorUILang entry in Enum.GetValues(typeof(CyreDorUILang)))
					{
						if (!_supportedLang.ContainsKey(entry))
						{
							_supportedLang.Add(entry, false);
						}
					}
					// Each refill ticks English again, so English is supported after any refill
					// even if it had been saved as false.
					_supportedLang[CyreDorUILang.en] = true;
				}
				return _supportedLang; 
			}
			private set 
			{
				// Accepts only a non-null table with exactly langCount entries; any other value
				// leaves the current table in place.
				if (value != null && value.Count == langCount) _supportedLang = value;
				return; 
			}			
		}

		[InfoBox("Сайт: домашняя страница", InfoMessageType.Info)]
		[ShowInInspector]
		public string uriHome
		{
			get
			{
				return
					"https://www.homepage.example";
			}
		}

		[Obsolete("AppSettings.UI.Nested.cs - use property uriHome")]
		public string UrlHome { get { return uriHome; } }

		/// <summary>
		/// File path in Resources
		/// </summary>
		[InfoBox("Путь к текстовым assets в Resources", InfoMessageType.Info)]
		[ShowInInspector]
		public string uriTexts { get { return "UI/Texts/"; } }

		[Obsolete("AppSettings.UI.Nested.cs - use property uriTexts")]
		public string UriTexts { get { return uriTexts; } }

		/// <summary>
		/// File path in Resources
		/// </summary>
		[InfoBox("Путь к текстурам в Resources", InfoMessageType.Info)]
		[ShowInInspector]
		public string uriTextures { get { return "UI/Textures/"; } }

		[Obsolete("AppSettings.UI.Nested.cs - use property uriTextures")]
		public string UriTextures { get { return uriTextures; } }

		/// <summary>
		/// File path in Resources
		/// </summary>
		[InfoBox("Путь к звуковым эффектам в Resources", InfoMessageType.Info)]
		[ShowInInspector]
		public string uriSounds { get { return "UI/Sounds/"; } }
		
		[Obsolete("AppSettings.UI.Nested.cs - use property uriSounds")]
		public string UriSounds { get { return uriSounds; } }

		/// <summary>
		/// Uri для одноразового клика 
		/// </summary>
		[SerializeField, HideInInspector]
		private string _clickName = "SingleClick";

		[InfoBox("Имя аудиофайла клика", InfoMessageType.Info)]
		[ShowInInspector]
		public string clickName
		{
			get { return _clickName; }
			private set 
			{ 
				// Null or empty names fall back to the default click sound name.
				if (!string.IsNullOrEmpty(value))
				{
					_clickName = value;
				}
				else
				{
					_clickName = "SingleClick";
				}
			}
		}

		[ShowInInspector]
		public string uriClick
		{
			// Joins the sound folder and clickName, giving UI/Sounds/SingleClick with the
			// defaults.
			get { return uriSounds + clickName; }
		}

		/// <summary>
		/// The default of -2 matches Unity's SleepTimeout.SystemSetting and -1 matches NeverSleep;
		/// Range only limits the inspector slider.
		/// </summary>
		[PropertyOrder(1)]
		[InfoBox("Screen SleepTimeout.NeverSleep = -1 or SleepTimeout.SystemSetting = -2", InfoMessageType.Info)]
		[Range(-2, 300)]
		public int sleepTimeout = -2;
	}
}
