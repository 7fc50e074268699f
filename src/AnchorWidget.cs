/*
 * Positions a widget against a screen edge, a corner, the screen centre or another widget once the
 * camera has settled, then adds a per-aspect-ratio offset and, optionally, a per-aspect-ratio
 * scale factor. Start fills in rendererWidget and schedules ResizeWidget after waitFrameToResize
 * frames through MgCoroutineHelper.WaitThenCallback. ResizeWidget runs _ResizeWidget at most once
 * per component. When relativeWidget has its own AnchorWidget, that one is resized first, so
 * chained widgets settle in dependency order.
 */
using System;
using UnityEngine;

using Sirenix.OdinInspector;

public class AnchorWidget : MonoBehaviour
{
	
	#region AnchorType
	[Serializable]
	public enum AnchorType
	{
		None,
		
		TopLeft,
		TopMidle,
		TopRight,
		
		BottomLeft,
		BottomMidle,
		BottomRight,
		
		Center,
		
		LeftMidle,
		RightMidle,
		
		RelativeLeft,
		RelativeRight,
		RelativeBottom,
		RelativeTop
	}
	#endregion
	
	[Serializable]
	public class CyreDorAspectRatioAndVector3Dictionary : SerializableDictionaryBase<CyreDorAspectRatio, Vector3> { }
	
	// VARIABLES -> PRIVATE
	private Camera _workCamera;
	/// <summary>
	/// Set at the end of _ResizeWidget. It makes ResizeWidget one-shot, so a widget that another
	/// widget already resized as its anchor is not moved or rescaled again when its own delayed
	/// call arrives.
	/// </summary>
	private bool __isResize = false;
	
	/// <summary>
	/// Both dictionaries are keyed by aspect ratio. Read them through offset and scaleCoef, whose
	/// getters add the AspectOthers fallback entry.
	/// </summary>
	[SerializeField][HideInInspector] private CyreDorAspectRatioAndVector3Dictionary _offset = null;
	[SerializeField][HideInInspector] private CyreDorAspectRatioAndVector3Dictionary _scaleCoef = null;
	
	
	
	// VARIABLES -> PUBLIC
	public GameObject 	rendererWidget;
	public AnchorType	anchor 		= AnchorType.TopRight;
	
	public GameObject	relativeWidget;
	
	[ShowInInspector]
	public CyreDorAspectRatioAndVector3Dictionary offset {
		// Creates the dictionary lazily and adds an AspectOthers entry with a zero offset. The
		// fallback lookup in _ResizeWidget therefore always finds a key.
		get {
			if(_offset == null)
				_offset = new CyreDorAspectRatioAndVector3Dictionary();
			
			if(!_offset.ContainsKey(CyreDorAspectRatio.AspectOthers))
				_offset.Add(CyreDorAspectRatio.AspectOthers, Vector3.zero);
			
			return _offset;
		}
		set { _offset = value; }
	}
	
	[Space(16)]
	[Tooltip("Кол-во кадров ожидания перед изменением размера. Hеобходим для синхронизации с корректным значением камеры!")]
	public int			waitFrameToResize = 1;
	
	[Space(16)]
	public bool		 	applyScaleCoef;
	
	[ShowIf("applyScaleCoef", true)]
	[ShowInInspector]
	public CyreDorAspectRatioAndVector3Dictionary scaleCoef {
		// Same lazy setup as offset, but the AspectOthers default is Vector3.one, which leaves the
		// scale unchanged when multiplied.
		get {
			if(_scaleCoef == null)
				_scaleCoef = new CyreDorAspectRatioAndVector3Dictionary();
			
			if(!_scaleCoef.ContainsKey(CyreDorAspectRatio.AspectOthers))
				_scaleCoef.Add(CyreDorAspectRatio.AspectOthers, Vector3.one);
			
			return _scaleCoef;
		}
		set { _scaleCoef = value; }
	}
	
	
	// ----------------------------------------------------
	// GETTERS/SETTERS
	public Camera WorkCamera
	{
		get { 
			// Caches Camera.main on first use. If no main camera exists yet, the null result is
			// not cached, and the lookup is repeated on the next access.
			if(_workCamera == null)
				_workCamera = Camera.main;
			return _workCamera; 
		}
		private set { _workCamera = value; }
	}
	
	
	
	// ----------------------------------------------------
	// METHODS
	private void _ResizeWidget()
	{
		CyreDorAspectRatio currAspectRatio = MgCommonUtils.GetAspectRatio(WorkCamera);
		
		// An aspect ratio with no entry of its own falls back to AspectOthers, which the offset
		// getter guarantees exists.
		if(!offset.ContainsKey(currAspectRatio))
			currAspectRatio = CyreDorAspectRatio.AspectOthers;
		
		Vector3 currOffset = offset[currAspectRatio];
		Vector3 currPosition = transform.position;
		Vector3 parentPosition = Vector3.zero;
		
		
		AnchorWidget parentAncWig = null;
		// The renderer's world bounds supply the half-width and half-height used to pull the
		// widget inside the screen edge, so its edge touches the border rather than its centre.
		Renderer rendererWigWide = rendererWidget.GetComponent<Renderer>();
		Renderer parentRenderer = null;
		
		
        Vector3 r_pos;
		
		// parentRenderer is fetched only when relativeWidget carries an AnchorWidget. Without one
		// it stays null, and the Relative* cases below leave the position unchanged.
		if(relativeWidget)
		{
			parentAncWig = relativeWidget.GetComponent<AnchorWidget>();
			if(parentAncWig != null)
			{
				parentAncWig.ResizeWidget();
				parentRenderer = relativeWidget.GetComponent<Renderer>();
			}
			
			parentPosition = relativeWidget.transform.position;
		}
		
		if(rendererWigWide != null)
		{
			// Only x and y are rewritten; z keeps the transform's current value. The None case,
			// and a missing renderer, leave the position as it is apart from the offset.
			switch (anchor)
			{
				case AnchorType.None:
					break;
					
				case AnchorType.TopLeft:
					// Screen point (0, Screen.height) is the top-left corner. With a corner at x =
					// -5, y = 3 and a widget 2 wide and 1 high, the centre lands at (-4, 2.5).
					r_pos = WorkCamera.ScreenToWorldPoint(Screen.height*Vector3.up);
					currPosition.x = r_pos.x + 0.5f*rendererWigWide.bounds.size.x;
					currPosition.y = r_pos.y - 0.5f*rendererWigWide.bounds.size.y;
					break;
				
				case AnchorType.TopMidle:
					r_pos = WorkCamera.ScreenToWorldPoint(new Vector3(0.5f*Screen.width, Screen.height, 0));
					currPosition.x = r_pos.x;
					currPosition.y = r_pos.y - 0.5f*rendererWigWide.bounds.size.y;
					break;
				
				case AnchorType.TopRight:
					r_pos = WorkCamera.ScreenToWorldPoint(new Vector3(Screen.width, Screen.height, 0));
					currPosition.x = r_pos.x - 0.5f*rendererWigWide.bounds.size.x;
					currPosition.y = r_pos.y - 0.5f*rendererWigWide.bounds.size.y;
					break;
					
					
				case AnchorType.BottomLeft:
					r_pos = WorkCamera.ScreenToWorldPoint(Vector3.zero);
					currPosition.x = r_pos.x + 0.5f*rendererWigWide.bounds.size.x;
					currPosition.y = r_pos.y + 0.5f*rendererWigWide.bounds.size.y;
					break;
					
				case AnchorType.BottomMidle:
					r_pos = WorkCamera.ScreenToWorldPoint(0.5f*Screen.width*Vector3.right);
					currPosition.x = r_pos.x;
					currPosition.y = r_pos.y + 0.5f*rendererWigWide.bounds.size.y;
					break;
					
				case AnchorType.BottomRight:
					r_pos = WorkCamera.ScreenToWorldPoint(Screen.width*Vector3.right);
					currPosition.x = r_pos.x - 0.5f*rendererWigWide.bounds.size.x;
					currPosition.y = r_pos.y + 0.5f*rendererWigWide.bounds.size.y;
					break;
					
					
				case AnchorType.Center:
					r_pos = WorkCamera.ScreenToWorldPoint(new Vector3(0.5f*Screen.width, 0.5f*Screen.height, 0));
					currPosition.x = r_pos.x;
					currPosition.y = r_pos.y;
					break;
					
					
				case AnchorType.LeftMidle:
					r_pos = WorkCamera.ScreenToWorldPoint(0.5f*Screen.height*Vector3.up);
					currPosition.x = r_pos.x + 0.5f*rendererWigWide.bounds.size.x;
					currPosition.y = r_pos.y;
					break;
					
				case AnchorType.RightMidle:
					r_pos = WorkCamera.ScreenToWorldPoint(new Vector3(Screen.width, 0.5f*Screen.height, 0));
					currPosition.x = r_pos.x - 0.5f*rendererWigWide.bounds.size.x;
					currPosition.y = r_pos.y;
					break;
					
					
				case AnchorType.RelativeLeft:
					if(relativeWidget == null || parentRenderer == null)
						break;
					
					// Puts the two widgets side by side along x. With parent x = 0, parent width 2
					// and own width 1, x becomes 0 + 0.5 × 3 = 1.5, so the facing edges meet at x
					// = 1.
					currPosition.x = parentPosition.x + 0.5f * (parentRenderer.bounds.size.x + rendererWigWide.bounds.size.x);
					currPosition.y = parentPosition.y;
					break;
					
				case AnchorType.RelativeRight:
					if(relativeWidget == null || parentRenderer == null)
						break;
					
					currPosition.x = parentPosition.x - 0.5f * (parentRenderer.bounds.size.x + rendererWigWide.bounds.size.x);
					currPosition.y = parentPosition.y;
					break;
					
				case AnchorType.RelativeBottom:
					if(relativeWidget == null || parentRenderer == null)
						break;
					
					currPosition.x = parentPosition.x;
					currPosition.y = parentPosition.y - 0.5f * (parentRenderer.bounds.size.y + rendererWigWide.bounds.size.y);
					break;
					
				case AnchorType.RelativeTop:
					if(relativeWidget != null && parentRenderer != null)
					{
						currPosition.x = parentPosition.x;
						currPosition.y = parentPosition.y + 0.5f * (parentRenderer.bounds.size.y + rendererWigWide.bounds.size.y);
					}
					break;
				
				default:
					break;
			}
		}
		
		// The world position is set first, and the offset is then added in local space, so it
		// follows the parent transform's axes and scale.
		transform.position = currPosition;
		transform.localPosition += currOffset;
		
		
		if(applyScaleCoef)
		{
			currAspectRatio = MgCommonUtils.GetAspectRatio(WorkCamera);
			
			if(!scaleCoef.ContainsKey(currAspectRatio))
				currAspectRatio = CyreDorAspectRatio.AspectOthers;
			
			Vector3 currScaleCoef = scaleCoef[currAspectRatio];
			// Multiplies the current scale component by component. Because of the __isResize guard
			// this happens once, so the factor does not compound.
			transform.localScale = Vector3.Scale(transform.localScale, currScaleCoef);
		}
		
		
		__isResize = true;
	}
	
	public void ResizeWidget()
	{
		if(__isResize)
			return;
		
		_ResizeWidget();
	}
	
	
	
	// ----------------------------------------------------
	// MONOBEHS
	private void Start()
	{
		// Falls back to this object's own renderer when none is assigned.
		if(rendererWidget == null)
			rendererWidget = gameObject;
		
		// Waits so the camera has its final aspect before positioning.
		StartCoroutine(
			MgCoroutineHelper.WaitThenCallback(waitFrameToResize, ResizeWidget)
		);
	}

}
