/*
 * Adjusts this object's local position and width once on Awake, depending on whether the current
 * aspect ratio is listed in either array. GetBaseCamSize runs first so that the vertical offset
 * uses the computed UI camera size.
 */
using UnityEngine;

public class MgResizerX : MonoBehaviour
{
	// Use this for initialization
	void Awake()
	{
		Vector3 _pos = this.transform.localPosition;
		CyreDorAspectRatio _aspect = AppState.instance.aspect;
		GetBaseCamSize();

		if (aspectPosCorrect != null)
		{
			for (int i = 0; i < aspectPosCorrect.Length; i++)
			{
				if (_aspect == aspectPosCorrect[i] )
				{
					// Moves y down by the constant base size minus the computed one. Only the
					// first match applies, then the loop stops.
					transform.localPosition = new Vector3(_pos.x, _pos.y - (MgCommonUtils.baseOrtographicSizeToUI - baseUICamSize), _pos.z);
					break;
				}
			}
		}

		if (aspectScaleCorrect != null)
		{
			for (int i = 0; i < aspectScaleCorrect.Length; i++)
			{
				if (_aspect == aspectScaleCorrect[i])
				{
					// The width factor is camera aspect over 1.5, so an aspect of 1.8 widens the x
					// scale by 1.2.
					float _kX = workCamera.aspect/baseUIScale;
					_pos = this.transform.localScale;
					_pos.x = _kX * _pos.x;
					transform.localScale = _pos;
					break;
				}
			}
		}
	}
	
	#region Private functions

	/// <summary>
    /// Gets the base cam size.
    /// </summary>
    private void GetBaseCamSize()
    {

        if (workCamera == null)
        {
            workCamera = Camera.main;
        }

		baseUICamSize = MgCommonUtils.CalcCamSizeToUIView(workCamera);
	}

	#endregion

	#region Private fields

	/// <summary>
    /// The base user interface cam size.
    /// </summary>
    private float baseUICamSize = MgCommonUtils.baseOrtographicSizeToUI;

	/// <summary>
    /// The base user interface scale.
    /// </summary>
    private float baseUIScale = 1.5f;
	#endregion

	#region Public fields

	public Camera workCamera;

	public CyreDorAspectRatio[] aspectPosCorrect;  

	public CyreDorAspectRatio[] aspectScaleCorrect;  

	#endregion
}
