/*
 * Works out a factor once, in Awake, that grows from 1 toward multiplier as the screen size
 * shrinks, and multiplies it into the SpriteGUIWidget's NormalizationScale rather than into the
 * transform.
 */
using UnityEngine;

public class Caltavel_GUI_Scaler : MonoBehaviour {
	public float inchFrom = 8;
	public float inchTo = 4;
	public float multiplier = 1.5f;

	void Awake () {
		float screenSize =  SysUtilsProxy.screenSize ;
		// Clamping holds the factor between 1 and multiplier for screens outside the inch range.
		screenSize = Mathf.Clamp (screenSize, Mathf.Min (inchTo, inchFrom), Mathf.Max (inchFrom, inchTo));

		float factor = 1 + ((inchFrom - screenSize) * (multiplier - 1) / (inchFrom - inchTo));

		SpriteGUIWidget sprite = GetComponent<SpriteGUIWidget> ();
		// Objects without a SpriteGUIWidget are left unscaled.
		if (sprite == null) return;
			
		sprite.NormalizationScale *= factor;
	}
}
