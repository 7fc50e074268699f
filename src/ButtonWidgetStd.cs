/*
 * Turns pointer events into a button press with an optional wobble scale effect, a click sound,
 * and a DoTouch hook for subclasses. Touch starts a press, LateUpdate drives ReactionEffect frame
 * by frame until the wobble ends, and then DoTouch runs unless asyncTouch fired it earlier. After
 * that, the scale eases back over afterTouchSkipFrames frames. The static __countTouchInProcess,
 * shared by every instance, counts presses still in progress, so buttons with ignoreMultiTouch can
 * refuse to start while any other press runs.
 */
using System;
using UnityEngine;

using Sirenix.OdinInspector;

public class ButtonWidgetStd : MonoBehaviour
{
	[Serializable][HideLabel]
	public class ButtonWidgetSettings
	{
		public GameObject	widget;
		public bool			useMouseDown;
		
		/// <summary>
		/// Filled in Awake from this GameObject's collider, not from widget's. A null collider
		/// makes canExecute change only the flag.
		/// </summary>
		[NonSerialized]
		public Collider		widgetCollider;
		
		
		[ShowInInspector]
		public bool canExecute
		{
			get { return _canExecute; }
			set
			{
				_canExecute = value;
				
				if (widgetCollider != null)
				{
					// Disabling the collider stops this object receiving pointer events while
					// execution is blocked.
					widgetCollider.enabled = value;
				}
			}
		}
		[SerializeField] [HideInInspector] protected bool _canExecute = true;
		
		
		[ShowIf("isTouchEffect",	true)]
		public TouchEffectParameters	touchEffect;
		
		[Space(8)]
		[InfoBox("Wobble effect при нажатии", InfoMessageType.Info)]
		public bool		isTouchEffect = true;
		[ShowIf("isTouchEffect",	true)]
		public bool		ignoreMultiTouch = true;
		
		public bool		parentalGate = true;
		public bool		isAudioEffect = true;
		
		[InfoBox("Дополнительные параметры синхронизации touch", InfoMessageType.Info)]
		public bool		showAdvncedMode = false;
		[ShowIf("isTouchEffect",	true)]
		public int		afterTouchSkipFrames = 0;
		[ShowIf("isTouchEffect",	true)]
		public bool		asyncTouch = false;
		[ShowIf("isTouchEffect",	true)]
		public int		asyncFrameRunTouch = 2;
	}
	
	/// <summary>
	/// Incremented in Touch and decremented when a press completes or its object is destroyed,
	/// clamped at zero each time.
	/// </summary>
	protected static int	__countTouchInProcess = 0;
	protected bool			_isWidgetTouchComplete = true;
	
	public static void ResetTouchInProcess ()
	{
		__countTouchInProcess = 0;
	}
	public static int countTouchInProcess
	{
		get { return __countTouchInProcess; }
	}
	
	
	
	public ButtonWidgetSettings widgetSettings	= new ButtonWidgetSettings ();
	
	protected				bool	_isWidgetTouch	= false;
	private Vector3		_initialScale = Vector3.one; 
	private Vector3		_selectedScale = Vector3.one;
	private Vector3		_deltaScale = Vector3.zero;
	
	protected int 		_countFrame = 0;
	private bool 		_isReaction = false;
	private float 		_startTime = 0;
	
	// private mouse event for method OnMouseUpAsButtonMT
	private bool _isPressed = false;
	public bool isWidgetTouch {
		get { return _isWidgetTouch; }
	}
	public bool isWidgetTouchComplete {
		get { return _isWidgetTouchComplete ; }
	}
	
	public void RefreshWidgetScale ()
	{
		// Takes the widget's current scale as the new resting scale and clears any pending
		// ease-back step.
		_initialScale	= widgetSettings.widget.transform.localScale;
		_selectedScale	= _initialScale;
		_deltaScale		= Vector3.zero;
	}
	public void UpdateWidgetScale (Vector3 widgetLocalScale)
	{
		widgetSettings.widget.transform.localScale = widgetLocalScale;
		RefreshWidgetScale ();
	}
	
	
	protected	virtual void DoAwake ()
	{
		
	}
	
	protected	virtual void DoStart ()
	{
		
	}
	
	protected virtual bool DoBreakTouch ()
	{
		// Cancels the press when canExecute is false. Overrides can add further conditions.
		return(!widgetSettings.canExecute);
	}
	
	
	protected virtual void DoTouch ()
	{
		
	}
	
	protected	virtual void DoDestroy ()
	{
		
	}
	
	
	protected void Touch ()
	{
		if (widgetSettings.ignoreMultiTouch && __countTouchInProcess > 0)
			return;
		
		// Refuses a new press while this widget's own effect has not finished.
		if(_isWidgetTouch && !_isWidgetTouchComplete)
			return;
			
		if(DoBreakTouch())
			return;
		
		
		if (widgetSettings.isAudioEffect)
		{
			MgAudioHelper.Click ();
		}
		
		
		// A touch while the last one still eases back starts from the resting scale.
		if (_isWidgetTouch && widgetSettings.widget)
		{
			widgetSettings.widget.transform.localScale = _initialScale;
		}
		
		_isWidgetTouch = true;
		_isWidgetTouchComplete = false;
		
		// Every successful press increments the counter. Each exit path below decrements it
		// exactly once: here, in ReactionEffect, or in OnDestroy.
		__countTouchInProcess++;
		
		if (!widgetSettings.isTouchEffect)
		{
			DoTouch ();
			_isWidgetTouchComplete = true;
			
			__countTouchInProcess--;
			if (__countTouchInProcess < 0)
			{
				__countTouchInProcess = 0;
			}
			return;
		}
		
		// The resting scale is captured before the wobble so the effect scales relative to it.
		_initialScale = widgetSettings.widget.transform.localScale;
		_startTime = Time.time;
		
		_isReaction = true;
		
		// With asyncTouch off, DoTouch waits for ReactionEffect. With it on, DoTouch runs now or
		// after asyncFrameRunTouch frames while the wobble is still playing.
		if (!widgetSettings.asyncTouch)
			return;
		
		if(widgetSettings.asyncFrameRunTouch <= 0)
		{
			DoTouch ();
			return;
		}
		StartCoroutine (MgCoroutineHelper.WaitThenCallback (widgetSettings.asyncFrameRunTouch, delegate { DoTouch (); })); 
	}
	
	protected void ReactionEffect ()
	{
		Vector3 scale	= Vector3.Scale (_initialScale, widgetSettings.touchEffect.extraScale);
		// t is the effect time normalised by duration. WobbleReaction writes the frame's scale
		// into scale and returns false once the effect is over.
		float t			= (Time.time - _startTime) / widgetSettings.touchEffect.duration; 
		
		_isReaction = widgetSettings.touchEffect.WobbleReaction (t, ref scale);
		
		if (_isReaction)
		{
			if (widgetSettings.widget)
			{
				widgetSettings.widget.transform.localScale = scale;
			}
		}
		else
		{
			// Splits the leftover scale error into equal per-frame steps. For example, with a
			// leftover of (0.2, 0.2, 0) and afterTouchSkipFrames = 4, LateUpdate subtracts (0.05,
			// 0.05, 0) on each of four frames.
			_deltaScale = widgetSettings.widget.transform.localScale - _initialScale;
			
			if(widgetSettings.afterTouchSkipFrames > 0)
				_deltaScale = (1f/widgetSettings.afterTouchSkipFrames)*_deltaScale;
			
			if (!widgetSettings.asyncTouch)
			{
				DoTouch ();
			}
			
			_isWidgetTouchComplete = true;
			
			__countTouchInProcess--;
			if (__countTouchInProcess < 0)
			{
				__countTouchInProcess = 0;
			}
		}
	}
	
	
	// Use this for initialization
	private void Awake ()
	{
		_countFrame = 0;
		_isWidgetTouch = false;
		_isWidgetTouchComplete = true;
		
		
		if(widgetSettings.widget == null)
		{
			widgetSettings.widget = gameObject;
		}
		widgetSettings.widgetCollider = gameObject.GetComponent<Collider> ();
		
		_initialScale	= widgetSettings.widget.transform.localScale;
		_selectedScale	= _initialScale;
		
		DoAwake ();
	}
	
	private void Start ()
	{
		_initialScale	= widgetSettings.widget.transform.localScale;
		_selectedScale	= _initialScale;
		
		DoStart ();
	}
	
	
	private void OnMouseDownMT ()
	{
		if(!widgetSettings.canExecute)
			return;
		
		if (widgetSettings.useMouseDown)
		{
			Touch ();
		}
		else
		{
			// In release mode, pressing only shows the pressed scale. The press fires on
			// OnMouseUpAsButtonMT, and only if the pointer has not exited in between.
			_selectedScale = Vector3.Scale (_initialScale, widgetSettings.touchEffect.selectedScale);
			if (widgetSettings.widget)
			{
				widgetSettings.widget.transform.localScale = _selectedScale;
			}
		}
		_isPressed = true;
	}
	
	private void OnMouseExitMT ()
	{
		if (!widgetSettings.useMouseDown && !_isReaction)
		{
			// Restores the resting scale when the pointer leaves, but not while a wobble is
			// animating the widget.
			if (widgetSettings.widget)
			{
				widgetSettings.widget.transform.localScale = _initialScale;
			}
		}
		_isPressed = false;
	}
	
	private void OnMouseUpAsButtonMT ()
	{
		
		if (!widgetSettings.useMouseDown && _isPressed)
		{
			if (widgetSettings.widget)
			{
				widgetSettings.widget.transform.localScale = _initialScale;
			}
			Touch ();
		}
	}
	
	private void LateUpdate ()
	{
		// Runs after a press completes. It eases the scale back step by step, then clears
		// _isWidgetTouch and snaps to _initialScale. With afterTouchSkipFrames = 0, it snaps on
		// the first frame.
		if (_isWidgetTouch && _isWidgetTouchComplete)
		{
			if (_countFrame < widgetSettings.afterTouchSkipFrames)
			{
				widgetSettings.widget.transform.localScale -= _deltaScale;
				++_countFrame;
			}
			else
			{
				_countFrame = 0;
				_isWidgetTouch = false;
				
				// метод Touch может отработать из этого же Update
				// проверка необходима, что бы результат работы Touch не был пережержен
				if(widgetSettings.widget)
				{
					widgetSettings.widget.transform.localScale = _initialScale;
				}
			}
		}
		
		// The wobble continues each frame until ReactionEffect clears _isReaction.
		if (_isReaction)
		{
			ReactionEffect ();
		}
	}
	
	private void OnDestroy ()
	{
		// нужно корректно обработать синхронизацию общего числа __countTouchInProcess
		// до вызова виртуальной функции onDestroy
		if(!_isWidgetTouchComplete)
		{
			__countTouchInProcess--;
			if (__countTouchInProcess < 0)
			{
				__countTouchInProcess = 0;
			}
		}
		DoDestroy ();
	}
}
