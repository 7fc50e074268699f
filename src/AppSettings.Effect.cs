using Mage;
using Mage.Effects;
using System;
using UnityEngine;

/// <summary>
/// ScriptableObject: настройки для фейдинга и т.д.
/// </summary>
public partial class AppSettings : ScriptableObject
{
	/// <summary>
	/// Default parameters for screen fading and for the dimmed backgrounds of the parental gate and
	/// the cross-promotion banner.
	/// </summary>
	[Serializable]
	public class EffectSettings
	{
		/// <summary>
		///  Параметры по умолчанию для ScreenFading 
		/// </summary>
		[Tooltip("Параметры по умолчанию для ScreenFading")]
		public FadingParams fading;
		/// <summary>
		///  Параметры по умолчанию для фона затемнения Parental Gate 
		/// </summary>
		[Tooltip("Параметры по умолчанию для фона затемнения Parental Gate")]
		public BackScreenParams parentalGateBackScreen;

		[Tooltip("Параметры по умолчанию для фона затемнения банера Cross Promotion")]
		public BackScreenParams crossPromoBannerBackScreen;

	}
}
