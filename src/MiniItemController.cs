/*
 * Drives one gallery item that holds a preview and a scenario whose object name contains "_ACT".
 * Awake scales the item down, hides both scenario players, places the preview child and makes sure
 * there is a "sandBox" child. Start subscribes, at end of frame, to "MiniOnActiveItem" and
 * "MiniOnStartGame", and both handlers act only when the sender is this object. Activating the
 * item clones the _ACT scenario into an empty sandbox as a live preview. Starting it marks a run
 * in progress, destroys the source's controller, fades out for 3 s and passes the objects to
 * MiniGameRunner.
 */
using System;
using System.Collections.Generic;
using Mage.Effects;
using UnityEngine;

public class MiniItemController : MonoBehaviour
{	
	public float scaleToGallery = 0.33f;
	public float scaleZToGallery = 0.10f;
	public Vector3 offsetPreview;	
	public GameObject source;	
	public int packIndex;	
	
	ScenarioPlayer _activeScenario;
    GameObject _sandBox;

    public void OnActiveItem( GameObject sender )
    {
    	// The messages are broadcast to every item, so each one ignores messages about other
    	// objects.
    	if (sender != this.gameObject || _activeScenario == null) return;
    	    	    	
        // At most one clone is made, because a non-empty sandbox means the preview was already
        // built.
        if (_sandBox.transform.childCount < 1)
        {                                   
            var sceneClone = Instantiate(_activeScenario.gameObject);
            if (sceneClone)
            {                                       
                    sceneClone.transform.parent = _sandBox.transform;
                    sceneClone.SetActive(true);
            }    
        }     	
    }
      
    public void OnStartGame(GameObject sender)
	{    	
    	if (sender != this.gameObject) return;    	
    	
    	if (MiniGalleryController.isRunningItem) return;    	
    	if ( GameObject.Find( "GUI" ) == null ) return;
    	
    	if ( _activeScenario == null ) return;
    	                                        
        if (_sandBox.transform.childCount <= 0)
        {                                   
            var sceneClone = Instantiate(_activeScenario.gameObject);
            if (sceneClone)
            {                
                sceneClone.transform.parent = _sandBox.transform;
                sceneClone.SetActive(true);
            }    
        }
                        
        // The search runs on source rather than this object, and the first player whose name lacks
        // "_ACT" is the one that gets launched.
        var items = new List<ScenarioPlayer>(source.GetComponentsInChildren<ScenarioPlayer>(true));
        var item  = items.Find( x => { return !x.gameObject.name.Contains( "_ACT" ); });
        if (item == null) return;
                	    	
		var activeObject   = item.gameObject;
		var activeScenario = source;
    	
    	MiniGalleryController.isRunningItem = true;
          
    	// Destroying the controller runs its OnDestroy, which removes its message listeners, so
    	// the launched item stops reacting to gallery broadcasts.
    	var itemController = source.GetComponent<MiniItemController>();    	
    	itemController.enabled = false;
    	DestroyObject( itemController );
    	
    	const float  fadingOutTime = 3.0f;
    	// 1) Черный экран появляется медленно (3 sec)
        MgScreenFaderController.Run( CyreDorFadingMode.OutContinued, fadingOutTime );         
        // 2) по остановки выполняем всю логику анимации загрузки 
        // | 3) Черный экран медленно исчезает
        var miniGameRunner = GameObject.FindGameObjectWithTag("GameController").GetComponent<MiniGameRunner>(); 
        miniGameRunner.Run( activeScenario, activeObject, fadingOutTime, 0.25f );    
	}
    
    void Awake()
    {
        var list = new List<ScenarioPlayer>( gameObject.GetComponentsInChildren<ScenarioPlayer>(true) );
                                        // смотрим есть ли сцены с таким названием 
        var previewActive =  list.Find( x => { return !x.gameObject.name.Contains( "_ACT" ); });
        _activeScenario   = list.Find( x => { return x.gameObject.name.Contains( "_ACT" ); });        
    	    	    	
    	// X and Y are set to scaleToGallery outright while Z is multiplied: with the defaults, a Z
    	// of 1 becomes 0.1 and X and Y become 0.33.
    	transform.localScale = new Vector3(scaleToGallery,scaleToGallery,scaleZToGallery*transform.localScale.z);
          
        if (previewActive) previewActive.gameObject.SetActive(false);  
        if (_activeScenario) _activeScenario.gameObject.SetActive(false);  
                                                      // get previwe object
        var cPreview = (GameObject)null;
        // The first child without a ScenarioPlayer becomes the preview; if every child has one,
        // the loop leaves the last child.
        for (var i = 0; i <  gameObject.transform.childCount; i++) {                     	
            cPreview = gameObject.transform.GetChild(i).gameObject;                    	
            if (cPreview.GetComponent<ScenarioPlayer>() == null) break;     
        }
        
        cPreview.transform.localPosition = Vector3.zero + this.offsetPreview;         
        
        _sandBox  = gameObject.FindChild("sandBox");        
        if (_sandBox == null)
        {
            _sandBox          = new GameObject("sandBox");
            _sandBox.transform.parent = gameObject.transform;            
        }
        
        
    }
         
    void Start()
    {         
    	// The listeners are added only after the first frame ends, so broadcasts sent during that
    	// frame reach no item.
    	StartCoroutine(MgCoroutineHelper.WaitEndOfFrameThenCallback( () =>
 		                                                    {
							        	Messenger.AddListener<GameObject>("MiniOnActiveItem", OnActiveItem );	
							        	Messenger.AddListener<GameObject>("MiniOnStartGame", OnStartGame);
					        	    }));
    }
    
	void OnDestroy()
	{
        if ( Messenger.eventTable.ContainsKey("MiniOnActiveItem") )      Messenger.RemoveListener<GameObject>("MiniOnActiveItem",OnActiveItem);
        if ( Messenger.eventTable.ContainsKey("MiniOnStartGame") )   Messenger.RemoveListener<GameObject>("MiniOnStartGame", OnStartGame);
	}
}
