/// <summary>
/// Button on an arithmetic parental gate that sends its answer string to the
/// ParentalGateControllerUni on parentalGateController when pressed. At Start it reads that string
/// from its first child's TextMeshPro text, or uses "Close" for a close button, which the
/// controller reports as a close rather than a reject.
/// </summary>
public class ParentalGateSelectAnswer : BaseSelectedButtonWidget {
	public UnityEngine.GameObject parentalGateController;

	private string _answer = string.Empty;
    private ParentalGateControllerUni _controller;
    
    public bool isCloseButton = false;

	#region Base MgSelectedButtonBaseWidget

	override protected void DoAction(){
		if (_controller != null) {
			_controller.SelectAnswer(_answer);
		}
	}

	#endregion


	#region Internal Event

	private void TouchAction() {
		MgAudioHelper.Click();
		DoAction();
	}

	#endregion

    #region Monobehaviour functions
    // Use this for initialization
    void Start () {
	    if (parentalGateController != null) {
	        _controller = parentalGateController.GetComponent<ParentalGateControllerUni>();
        }
	
        if (isCloseButton) {
            _answer = "Close";
        } else {
	        TMPro.TextMeshPro tmp = null;
	        if (gameObject.transform.childCount > 0) {
				tmp = gameObject.transform.GetChild(0).GetComponent<TMPro.TextMeshPro>();
	        }
	        
            if (tmp != null) {
                _answer = tmp.text;
            }
        }
	}
	#endregion
}
