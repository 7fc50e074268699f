/*
 * Base for parental gate dialogs that report a pass, reject or close outcome through both C#
 * events and Messenger broadcasts, then destroy their own game object. Each outcome path clears
 * the ParentalGateView bit in AppState.uiViewMode, fires the matching On method, sets
 * _isDestroying and calls Destroy. Subclasses set that bit when they start and call DoAction or
 * the On methods, and the Escape key closes the gate in any subclass.
 */
using UnityEngine;

public class BaseParentalGateController : MonoBehaviour {
	protected CloseUIView _closeUIView;

	// Fix a bug: double click on ParentalGate causes a double area creation warning
	protected bool _isDestroying = false;
	public bool IsDestroying {
		get { return _isDestroying; }
	}

	public event System.Action<MonoBehaviour> parentalGateSuccessEvent;
	public event System.Action<MonoBehaviour> parentalGateRejectEvent;
	public event System.Action<MonoBehaviour> parentalGateCloseEvent;


	/// <summary>
	/// Used by gesture-driven subclasses to end the gate; the click sound plays only on the reject
	/// branch.
	/// </summary>
	public void DoAction(bool passParentalGate) {
		AppState.instance.uiViewMode &= ~(CyreDorUIViewMode.ParentalGateView);

		if (passParentalGate) {
			OnParentalGateSuccess(this);
		} else {
			MgAudioHelper.Click();
			OnParentalGateReject(this);
		}

		_isDestroying = true;
		Destroy(gameObject);
	}

	public void RejectParentalGate() {
		if (_isDestroying) {
			return;
		}

		AppState.instance.uiViewMode &= ~(CyreDorUIViewMode.ParentalGateView);

		OnParentalGateReject(this);
		_isDestroying = true;

        MgAudioHelper.Click();
		Destroy(gameObject);
	}


	public void CloseParentalGate(){
		if (_isDestroying) {
			return;
		}

		AppState.instance.uiViewMode &= ~(CyreDorUIViewMode.ParentalGateView);

		OnParentalGateClose(this);
		_isDestroying = true;

		MgAudioHelper.Click();
		Destroy(gameObject);
	}

	protected void OnParentalGateSuccess(MonoBehaviour sender) {
		if (parentalGateSuccessEvent != null) {
			parentalGateSuccessEvent(sender);
		}

		// The broadcast is made only when some listener has registered the key in
		// Messenger.eventTable.
		if(Messenger.eventTable.ContainsKey("mg_pgSuccess")){
			Messenger.Broadcast("mg_pgSuccess");
		}
	}

	protected void OnParentalGateClose(MonoBehaviour sender){
		if (parentalGateCloseEvent != null) {
			parentalGateCloseEvent(this);
		}

		if(Messenger.eventTable.ContainsKey("mg_pgClose")){
			Messenger.Broadcast("mg_pgClose");
		}
	}

	protected void OnParentalGateReject(MonoBehaviour sender){
		if (parentalGateRejectEvent != null) {
			parentalGateRejectEvent(this);
		}

		if(Messenger.eventTable.ContainsKey("mg_pgReject")){
			Messenger.Broadcast("mg_pgReject");
		}
	}


    private void Update() {
        if (Input.GetKeyUp(KeyCode.Escape)) {
            Input.ResetInputAxes();

            CloseParentalGate();
        }
    }
}
