using UnityEngine;
using Beldero.Utils;

/// <summary>
/// Restyles a popup for the brand from project settings; brands without a case keep the prefab
/// look.
/// </summary>
public class UniversalBrandStyleSwitcher : MonoBehaviour {
	public Transform Body;
	public Transform CloseButton;
	public Transform BodyStroke;
	public Transform Additional;
	public Transform NoButton;

	// Use this for initialization
	void Start () {
		SetStyle(PrjSettings.instance.brand);
	}

	void SetStyle(CyreDorBrand _brand) {
		// Inspector references win; otherwise children are found by name.
		var _body = Body != null ? Body : transform.Find("body");
		var _closeButton = CloseButton != null ? CloseButton : transform.Find("closeButton");
		var _bodyStroke = BodyStroke != null ? BodyStroke : transform.Find("bodyStroke");
		RoundRectMesh _mesh = null;

		switch(_brand) {
			case CyreDorBrand.BELDERO: {
					_bodyStroke.gameObject.SetActive(true);	// only BELDERO style update

					// The BELDERO case needs at least two children under Additional and two under
					// the close button.
					Additional.GetChild(0).gameObject.SetActive(false);
					Additional.GetChild(1).gameObject.SetActive(true);
					if (Additional.childCount > 2) {
						Additional.GetChild(2).gameObject.SetActive(true);
					}

					// body rrect
					_mesh = _body.GetComponent<RoundRectMesh>();
					_mesh.roundRect.borderRadius = 110f;
					_mesh.roundRect.borderSize = 0f;
					_mesh.roundRect.shadowPosition = new Vector2(0, 0);
					// The body is made 50 units smaller on each axis.
					_mesh.size = new Vector2(_mesh.size.x - 50, _mesh.size.y - 50);

					// cbtn rrect
					_mesh = _closeButton.GetComponent<RoundRectMesh>();
					_mesh.roundRect.gradientColor0 = new Color(0.99f, 0.37f, 0.00f, 1f);
					_mesh.roundRect.gradientColor1 = new Color(0.86f, 0.21f, 0.00f, 1f);
					_closeButton.GetChild(0).gameObject.SetActive(false);	// mgClose
					_closeButton.GetChild(1).gameObject.SetActive(true);	// belderoClose

					// no button rrect
					if (NoButton != null) {
						_mesh = NoButton.GetComponent<RoundRectMesh>();
						_mesh.roundRect.gradientColor0 = new Color(0.99f, 0.37f, 0.00f, 1f);
						_mesh.roundRect.gradientColor1 = new Color(0.86f, 0.21f, 0.00f, 1f);
						_mesh.roundRect.borderColor = new Color(0.98f, 0.00f, 0.00f, 1f);
						NoButton.GetChild(0).GetComponent<Renderer>().material.SetColor("_UnderlayColor", new Color(0.98f, 0.00f, 0.00f, 1f));
					}
				}
				break;
			case CyreDorBrand.MAGE: 
			case CyreDorBrand.TALNETOR: {
					// MAGE and TALNETOR only switch on a fourth Additional child when one exists.
					if (Additional.childCount > 3) {
						Additional.GetChild(3).gameObject.SetActive(true);
					}
				}
				break;
		}
	}
}
