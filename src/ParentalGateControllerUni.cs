/*
 * Arithmetic parental gate: Awake fills three answer buttons with distinct numbers from 1 to
 * maxValue, picks one of them as the answer, and writes a sum or difference equal to it into the
 * question banner. SelectAnswer compares the chosen button's text with that answer, reports
 * success, close or reject once, and destroys the gate. Global TouchKit gestures stay disabled
 * while the gate exists.
 */
using UnityEngine;

using TMPro;
using System.Linq;

/// <summary>
/// 需要添加GlobalAlwaysOnResource.InitAppResourceInfo
/// 预置 （大家长门版,国内不同详细文字版，合并的最终版为TouchParentalGateController() 协同paraentalGatePrefabs 动态生成
/// </summary>
[DisallowMultipleComponent]
public class ParentalGateControllerUni : BaseParentalGateController {
	public GameObject question;
	public GameObject answers;
    public int maxValue = 10;

	private string _answer = "";
	private bool _answerDone = false;
    private int _trueAnswer = 0;



	public void SelectAnswer(string answer){
		if(_answerDone || _isDestroying){
			return;
		}

		MgAudioHelper.Click();
		_answerDone = true;

		if(answer == _answer){
			OnParentalGateSuccess(this);
		}else{
            if (answer == "Close") {
		        OnParentalGateClose(this);
            } else {
    		    OnParentalGateReject(this);
            }
		}

        Destroy(gameObject);
	}

	void Awake() {
		Random.InitState((int)Time.time);

		AppState.instance.uiViewMode |= CyreDorUIViewMode.ParentalGateView;

		if(question==null){
			question = gameObject.FindChild("questionBanner");
		}

		if(answers==null){
			answers = gameObject.FindChild("buttons");
		}

		GenerateNums ();
		GenerateQuestion ();

		TouchKit.enabledGestureRecognizers(false);	// disable global gesture
	}

    void GenerateNums () {
	    int i = 0;
        int[] records = new int[3] {0, 0, 0};
        int newValue = 0;

        // The loop needs maxValue of at least 3 and three children under answers, each with a
        // TextMeshPro first child; the zeros in records never match a pick, since picks start at
        // 1.
        while (i < 3) {
	        Random.InitState(System.DateTime.Now.Millisecond);
	        newValue = Random.Range (1, maxValue + 1);
	        if (!records.Contains(newValue)) {
				records[i] = newValue;

				var tmpText = answers.transform.GetChild(i).GetChild(0).GetComponent<TextMeshPro>();
		        if (tmpText != null) {
			        tmpText.text = newValue.ToString();
		        }
	            i ++;
	        }
        }

		Random.InitState(System.DateTime.Now.Millisecond);
        _trueAnswer = records[Random.Range(0, 3)];
		_answer = _trueAnswer.ToString();
    }

    void GenerateQuestion () {
	    Random.InitState(System.DateTime.Now.Millisecond);

        int a = 0;
        int b = 0;
        string op = "";
        // Example with maxValue 10: answer 3 may give 7-4=?, and answer 8 may give 5+3=?; in both
        // branches each operand is at least 1.
        if (_trueAnswer <= maxValue / 2) {
            a = Random.Range (_trueAnswer + 1, maxValue + 1);
            b = a - _trueAnswer;
            op = "-";
        } else {
            a = Random.Range (1, _trueAnswer);
            b = _trueAnswer - a;
            op = "+";
        }

		var tmpText = question.GetComponent<TextMeshPro>();
        if (tmpText != null) {
	        tmpText.text = a + op + b + "=?";
        }
    }
		
	void OnDestroy(){
		AppState.instance.uiViewMode &= ~(CyreDorUIViewMode.ParentalGateView);

		TouchKit.enabledGestureRecognizers(true);
	}
}
