/*
 * A gallery pack button that marks itself as selected by hiding its own renderer and enlarging its
 * first child. The static _selectionButton holds the current pick, and it is restored when another
 * button takes its place, so only one button is selected at a time. Selection comes from a touch,
 * which also broadcasts "MiniOnClickPack" with the pack index, or from a "MiniOnSelectPack"
 * message whose index matches.
 */
using System;
using FullInspector;
using UnityEngine;
using UnityEngine.EventSystems;

public class MiniPackSelect : ButtonWidget
{ 
    [InspectorCategory("Action")]
    [InspectorMargin(16)]
    [InspectorHeader("Параметры MiniPack Select")]
    public Vector3 scaleSelectionBtn = new Vector3(1.2f, 1.2f, 1f);           

    [InspectorCategory("Action")]
	public int packIndex;    
			    						
	static GameObject _selectionButton;
	private AppState _appState;
	
	protected override void DoAwake()
	{
	    _appState = GlobalSingletonBehaviour<AppState>.instance;
	    Messenger.AddListener<int>("MiniOnSelectPack", OnSelectPack);
	}
	
    protected override bool DoBreakTouch()
    {
        // Touches are blocked on the button that is already selected (its renderer is hidden),
        // while a UI view is shown, or while a pack is moving.
        return !GetComponent<Renderer>().enabled || _appState.isShowUIView || MiniGalleryController.isMovingPack;
    }

    protected override void DoTouch()
	{  
		if (_appState.isShowUIView) return;         
		
		DoSelectPack();		        	    	        
    
        if (Messenger.eventTable.ContainsKey("MiniOnClickPack")) Messenger.Broadcast("MiniOnClickPack", packIndex, 0);
	}
	
	void OnDestroy(){
	    if (Messenger.eventTable.ContainsKey("MiniOnSelectPack")) Messenger.RemoveListener<int>("MiniOnSelectPack", OnSelectPack);
	}
	
	void OnSelectPack(int index){
	    if (index == packIndex && !MiniGalleryController.isMovingPack) DoSelectPack();
	}

	void DoSelectPack()
	{
	    // A hidden renderer means this button is already selected, so selecting it again changes
	    // nothing.
	    if ( !GetComponent<Renderer>().enabled ) return;
	    
        if (_selectionButton)
        {
            _selectionButton.transform.GetChild(0).localScale = Vector3.one;
            _selectionButton.GetComponent<Renderer>().enabled = true;
        }

        _selectionButton = gameObject;
        GetComponent<Renderer>().enabled = false;
        transform.GetChild(0).localScale = scaleSelectionBtn;	    
	}
}
