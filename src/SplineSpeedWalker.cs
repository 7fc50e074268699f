using System;
using UnityEngine;

// A class for storing start speed, start scale and curve index at the start of a specific curve.
[Serializable]
public class WalkerCurveData {

	// The index of a curve.
	public int curveIndex;

	public float startSpeed = 10f;

	public float startScale = 1f;

	public WalkerCurveData() {
		// Default constructor.
		curveIndex = 0;
		startSpeed = 10f;
		startScale = 1f;
	}

	public WalkerCurveData(int index, float speed, float scale) {
		// Constructor.
		curveIndex = index;
		startSpeed = speed;
		startScale = scale;
	}
}

/// <summary>
/// Moves an object along a spline.
/// </summary>
public class SplineSpeedWalker : MonoBehaviour {

	public BezierSpline spline;                           //Spline to walk on.
	public float sharedSpeed;                             // Speed on all curves except for the ones with seperate start speeds in specialSettings.
	public bool relativeScale;                            // Should the initial value be multiplied with the starting scale values?
	public float sharedScale;                             // If relative scale is false, what value should we set scale to?
	public WalkerCurveData[] specialSettings;             // List of curves and their seperate settings that are unique (Sets an index and start speed override).
	public bool autoStart;                                // Auto-Run the effect on Start().
	WalkerCurveData[] _curves;                            // All curves and their settings.

	/// Current progress of how far the object is in the curve.
	[HideInInspector]
	public float _progress;
	bool _isRunning;                                      // Running the effect indicator.
	bool _isPaused;                                       // Pause indicator.
	float _polylineLength;                                // Rough length of the current curve.

	/// <summary>
	/// The curve index.
	/// </summary>
	[HideInInspector]
	public int _curveIndex;
	float _speed;                                         // Final movement speed.
	float _baseScale;                                     // Base scale if relative scaling is true.
	float _scale;                                         // Final scale size.
	float _timer;                                         // Time from last time the script is started.
	Transform _transform;                                 // Pointer to this game object's transform to avoid constant calls to transform.

	/// <summary>
	/// Runs the effect.
	/// </summary>
	public void RunEffect() {

		_curveIndex = 0;                                    //Get the index and curve length.
		_polylineLength = spline.GetPolylineLength(_curveIndex);
		_speed = _curves[_curveIndex].startSpeed;           //Get the speed.
		_progress = 0;                                      //Reset progress.
		Vector3 pos = spline.GetPoint(_curveIndex, _progress); //Get position of the curve.
		// Keeps the object's own depth; only x and y follow the spline.
		pos.z = _transform.position.z;
		_transform.position = pos;
		_baseScale = relativeScale ? _transform.localScale.x : 1f; //Get the scale.
		// This first scale ignores _baseScale; Update applies it from the next frame on.
		_transform.localScale = new Vector3(_curves[_curveIndex].startScale, _curves[_curveIndex].startScale, _transform.localScale.z);
		_isPaused = false;                                  //Reset pause flag.
		_isRunning = true;                                  //Set running flag to true.
		_timer = 0;
	}

	/// <summary>
	/// Pause the movement.
	/// </summary>
	public void Pause() {
		_isPaused = true;                                   //Pause with the flag, so it resumes where it was left.
	}

	/// <summary>
	/// Unpause the movement.
	/// </summary>
	public void Unpause() {
		_isPaused = false;                                  //Unpause with the flag.

		// Unpausing a stopped walker restarts it from the first curve rather than resuming.
		if (!_isRunning) {                                  //If is stopped, run fully.
			RunEffect();
		}
	}

	/// <summary>
	/// Stop the movement.
	/// </summary>
	public void Stop() {
		_isRunning = false;                                 //Stop completely, the object stays where it is.
	}

	/// <summary>
	/// Setting the factory defaults from itself.
	/// </summary>
	void Reset() {
		spline = null;
		//Settings.
		relativeScale = true;
		sharedSpeed = 1;
		sharedScale = 1;
		specialSettings = new WalkerCurveData[0];
		autoStart = false;
	}

	/// <summary>
	/// Prepares everything.
	/// </summary>
	void Start() {

		if (spline == null) {                                      //If spline is not set, disable the script.
			enabled = false;
			return;
		}

		// One entry per curve plus one, so index i+1 always exists when Update lerps from curve i
		// toward the next curve's start values.
		_curves = new WalkerCurveData[spline.CurveCount + 1];      //Fill out all the curves with relative factory settings.
		for (int i = 0; i < spline.CurveCount + 1; i++) {
			_curves[i] = new WalkerCurveData(i, sharedSpeed, sharedScale);
		}

		for (int i = 0; i < specialSettings.Length; i++) {         //If there are any special settings, then override for certain curves.
			// Out-of-range indices are ignored silently; a valid override replaces the entry by
			// reference, so its own curveIndex field is not checked against the slot.
			if (specialSettings[i].curveIndex >= 0 && specialSettings[i].curveIndex < spline.CurveCount + 1) {
				_curves[specialSettings[i].curveIndex] = specialSettings[i];
			}
		}

		// RunEffect reads _transform, so it must be cached before autoStart runs.
		_transform = transform;                                    //Set up the transform pointer.
		if (autoStart) {                                           // Auto-play the effect.
			RunEffect();
		}
	}

	/// <summary>
	/// Main update method for running the effect.
	/// </summary>
	void Update() {
		if (!_isRunning || _isPaused) {                            //If not running or paused, do nothing.
			return;
		}

		// Progress advances by speed per frame, not per second, so frame rate changes movement
		// rate. Example: speed 10 on a 500-unit curve adds 0.02 per frame, 50 frames per curve.
		_progress += (_speed / _polylineLength);                   //Figure out and add to progress.
		_timer += Time.deltaTime;                                  //count up frame times.

		if (_progress > 1) {                                       //If progress is over 1, we need to progress to next curve.
			_curveIndex++;                     //Move to the next curve.
			// Reaching the last curve clamps to its end point and stops, leaving the object at the
			// spline end.
			if (_curveIndex >= this.spline.CurveCount) {             //If our index is over curve count, end movement at end of spline.
				_progress = 1;
				_curveIndex--;
				_isRunning = false;
			} else {                           //If index is not over, update length and carry the remaining progress over.
				// Leftover distance past the end is carried into the next curve. Example: progress
				// 1.05 on a 200-unit curve leaves 10 units, which is 0.1 on a 100-unit next curve.
				float remainder = (_progress - 1) * _polylineLength;
				_polylineLength = spline.GetPolylineLength(_curveIndex);
				_progress = remainder / _polylineLength;
			}
		}

		Vector3 pos = spline.GetPoint(_curveIndex, _progress);          //Update position according to curve.
		pos.z = _transform.position.z;
		_transform.position = pos;
		// Scale blends from this curve's start scale to the next curve's, multiplied by the scale
		// captured in RunEffect when relativeScale is on.
		float scale = (Mathf.Lerp(_curves[_curveIndex].startScale, _curves[_curveIndex + 1].startScale, _progress) * _baseScale);
		_transform.localScale = new Vector3(scale, scale, _transform.localScale.z);
		// Speed for the next frame is blended the same way, so speed changes smoothly across each
		// curve.
		_speed = Mathf.Lerp(_curves[_curveIndex].startSpeed, _curves[_curveIndex + 1].startSpeed, _progress);
	}
}
