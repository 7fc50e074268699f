using UnityEngine;

/// <summary>
/// [Obsolete] use an image instead. It causes new render pass.
/// </summary>
[RequireComponent(typeof(Renderer))]
[DisallowMultipleComponent]
public class ParentalGateBackScreen : MonoBehaviour {
	/// <summary>
	/// The shared material instance is recoloured to the configured backdrop colour only when its
	/// shader exposes _Color.
	/// </summary>
	void Awake() {
		Renderer rend = GetComponent<Renderer>();

		if(rend!=null && rend.material.HasProperty("_Color")) {
			rend.material.color = AppSettings.instance.effect.parentalGateBackScreen.color;
		}
	}
}
