/*
 * Scales this object's transform once, in Awake, enlarging it more as the reported screen size
 * drops from inchFrom toward inchTo.
 */
using UnityEngine;



public class Caltavel_Buttons_Scaler : MonoBehaviour {
	public float inchFrom = 8;
	public float inchTo = 4;
	public float multiplier = 1.5f;

	void Awake () {
		float screenSize =  SysUtilsProxy.screenSize ;
		screenSize = Mathf.Clamp(screenSize, Mathf.Min(inchTo, inchFrom), Mathf.Max(inchFrom, inchTo));

		// With the defaults 8, 4 and 1.5, a 6-inch screen gives 1 + 2 * 0.5 / 4 = 1.25, an 8-inch
		// screen gives 1 and a 4-inch screen gives 1.5.
		float factor = 1 + ((inchFrom - screenSize) * (multiplier - 1) / (inchFrom - inchTo));
		transform.localScale *= factor;
	}
}
