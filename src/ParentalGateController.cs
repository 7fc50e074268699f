/*
 * Gesture-based parental gate: a two-finger downward swipe passes it, and a single-finger tap
 * anywhere, including inside the close button bounds, rejects it. Awake sets the ParentalGateView
 * bit and fills in a default camera and collider. One frame later, AsyncInit turns on multi-touch,
 * disables all global TouchKit recognizers and adds this gate's own two. OnDestroy removes them
 * and restores the multi-touch setting and the global recognizers.
 */
using UnityEngine;
using System.Collections;

/// <summary>
/// 需要添加GlobalAlwaysOnResource.InitAppResourceInfo
/// 预置 （大家长门版,国内不同详细文字版，合并的最终版为TouchParentalGateController() 协同paraentalGatePrefabs 动态生成
/// </summary>
[DisallowMultipleComponent]
public class ParentalGateController : BaseParentalGateController {
    public Camera workCamera; // main
    public BoxCollider closeBtnBound; // MgSelectedButtonBGWidget
    
    
    private bool _isMoving = false;
    private float _startPosY = 0f;
    private int _magnitudeMoving = 0;

    private TKPanRecognizer _recognizer;
    private TKTapRecognizer _recognizerTap;
    private bool __multiTouchState;



    void Awake() {
		// Set value.
		_magnitudeMoving = Screen.height / 30;
		if (_magnitudeMoving<16) {
			_magnitudeMoving = 16;
		} else if (_magnitudeMoving > 32) {
			_magnitudeMoving = 32;
		}



		AppState.instance.uiViewMode |= CyreDorUIViewMode.ParentalGateView;

		if(workCamera==null){
			workCamera = Camera.main;
		}

		if(closeBtnBound == null){
			closeBtnBound = GetComponent<BoxCollider>();
		}

		StartCoroutine(AsyncInit());
	}

	IEnumerator AsyncInit(){
		yield return null;

		__multiTouchState = Input.multiTouchEnabled;
		Input.multiTouchEnabled = true;

		// ---------------------------------------------------------------------
		// global recognizers
		// ---------------------------------------------------------------------

		// 2-finger pan
		_recognizer = new TKPanRecognizer(0.5f);
		_recognizer.minimumNumberOfTouches = 2;
		_recognizer.gestureRecognizedEvent += (r) => {
			if(_isMoving){
				return;
			}

			_isMoving = true;
			_startPosY = Input.mousePosition.y;
		};

		_recognizer.gestureCompleteEvent += (r) => {
			if(_isDestroying){
				return;
			}

			if(_isMoving){
				_isMoving = false;

				// Input.mousePosition y grows upward, so a positive difference means the fingers
				// moved down by more than the threshold.
				if(_startPosY - Input.mousePosition.y > _magnitudeMoving){
					DoAction(true);
					return;
				}
			}

			_startPosY = 0f;
		};

		// 1-finger tap
		_recognizerTap = new TKTapRecognizer(0.7f, 6f);
		_recognizerTap.boundaryFrame = new TKRect(0f, 0f, Screen.width, Screen.height);
		_recognizerTap.gestureRecognizedEvent += (r) => {
			if(_isDestroying){
				return;
			}

			Vector2 tl = r.touchLocation();
			if(closeBtnBound.bounds.IntersectRay(workCamera.ScreenPointToRay(new Vector3(tl.x, tl.y)))){
				if (r.state == TKGestureRecognizerState.Recognized) {
					DoAction(false);
				}
				return;
			}

			// Outside the close button, a tap counts only when exactly one touch is down;
			// otherwise the recognizer is marked failed.
			if(Input.touchCount != 1){
				r.state = TKGestureRecognizerState.FailedOrEnded;
				return;
			}
			if (r.state == TKGestureRecognizerState.Recognized) {
				DoAction(false);
			}
		};

		TouchKit.enabledGestureRecognizers(false);
		TouchKit.addGestureRecognizer(_recognizer);
		TouchKit.addGestureRecognizer(_recognizerTap);

		_recognizer.enabled = true;
		_recognizerTap.enabled = true;
	}

	void OnDestroy() {
		AppState.instance.uiViewMode &= ~(CyreDorUIViewMode.ParentalGateView);

		if(_recognizerTap!=null){
			TouchKit.removeGestureRecognizer(_recognizerTap);
			_recognizerTap = null;
		}

		if(_recognizer!=null){
			TouchKit.removeGestureRecognizer(_recognizer);
			_recognizer = null;
		}
		Input.multiTouchEnabled = __multiTouchState;
		TouchKit.enabledGestureRecognizers(true);
	}
}
