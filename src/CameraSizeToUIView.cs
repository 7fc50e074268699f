/*
 * Sets the orthographic size of this object's camera, or of the main camera if it has none, to the
 * computed UI size on Awake.
 */
using UnityEngine;

public class CameraSizeToUIView : MonoBehaviour 
{
    private Camera _cam;
	private void Awake()
    {
        _cam = this.gameObject.GetComponent<Camera>();
        if(_cam == null)
        {
            _cam = Camera.main;
        }

        _cam.orthographicSize = MgCommonUtils.CalcCamSizeToUIView(_cam);
	}
}
