/*
 * Drives the drawing screen's sprite GUI. Start walks the SpriteGUIController hierarchy once and
 * sorts widgets by name into color swatches, a random-color swatch with its hidden child colors,
 * prev/next arrows and a cheat button. Every Update takes the widget under the mouse on a press,
 * cuts a command out of its name with SplitStr and dispatches it. Color commands go through
 * SelectColor and ParseColor, which write the marker color or eraser flag into
 * ContourAnalyzisSettings. The random swatch's swirl reaction drives SelectRandomColor, which
 * picks pool colors without repeats until all are used. Awake subscribes to Messenger events that
 * OnDestroy removes, and home_now locks itself until scene 1 loads.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

using Beldero.Utils;

[MonoBehaviourSingleton(OnlyActive = true)]
public class GUI_Reactions_New : MonoBehaviourSingleton<GUI_Reactions_New>
{
	/// <summary>
	/// The selected swatch eases its ExtraScale toward this value, and all other swatches ease
	/// toward 1.0.
	/// </summary>
	public float ColorSizeSelected = 1.3f;
	/// <summary>
	/// Each frame lerps by ColorSizeRate times delta time, clamped to 1. At 12 with a 0.02 s frame,
	/// a swatch covers 24% of the remaining gap.
	/// </summary>
	public float ColorSizeRate = 12f;

	public float ArrowRefractoryTime; // Set to 0 for instant response
	/// <summary>
	/// Time.time before which prev/next presses are ignored; each accepted press sets it to now
	/// plus ArrowRefractoryTime.
	/// </summary>
	float ArrowRefractoryTime_Next = 0f;

	public bool HideCheatButton;
	
	SpriteGUIWidget screenshot_widget = null;
	SpriteGUIWidget.CollisionModes screenshot_collision;
	GameObject screenshot_widget_off;

	public AudioClip Sound_Home;
	public AudioClip Sound_Photo;
	public AudioClip Sound_Replay;
	public AudioClip Sound_PrevNext;
	public AudioClip Sound_RandomColor;
	public AudioClip Sound_Color;
	public AudioClip Sound_Eraser;

	Screenshotter screenshotter;
	SceneFader scene_fader;

	/// <summary>
	/// Every widget whose name holds ":color=" and that has a wobble, sorted by name in Start; list
	/// order sets each swatch's depth.
	/// </summary>
	List<WidgetWobbleReaction> color_wobbles = new List<WidgetWobbleReaction>();
	WidgetWobbleReaction color_wobble_active = null;
	/// <summary>
	/// Swatch reselected when Stage_Draw requests a random color; eraser picks never overwrite it.
	/// </summary>
	WidgetWobbleReaction last_selected_noneraser = null;

	public ParticleSystem random_emitter = null;
	/// <summary>
	/// Pool for random picks: the hidden children of the random swatch or, when it has none, the
	/// ordinary swatches other than eraser and random.
	/// </summary>
	List<GameObject> random_colors = new List<GameObject>();
	WidgetSwirlReaction random_color_swirl = null;
	/// <summary>
	/// Rendered-frame number after which a pending reselect runs; -1 means none is pending.
	/// </summary>
	int trigger_random_color_allowed = -1;
	/// <summary>
	/// True for the fallback pool, whose swatches stay visible and are brought forward instead of
	/// being shown and hidden.
	/// </summary>
	bool use_wobbles_as_random_colors = false;

	WidgetWobbleReaction WobblePrev = null;
	WidgetWobbleReaction WobbleNext = null;
	GameObject ArrowPrev;
	GameObject ArrowPrevOff;
	GameObject ArrowNext;
	GameObject ArrowNextOff;

	public GameObject Rate_App_Menu;
	public GameObject guiElements_parent;

	/// <summary>
	/// Cleared by home_now until its scene load and by an "arrow" press for 2 s; while false,
	/// homeButton does nothing.
	/// </summary>
	bool __unlock_home = true;
	/// <summary>
	/// Shared 2 s lock for the "drawing" and "dancing" commands.
	/// </summary>
	bool __unlock_mode = true;
	/// <summary>
	/// Set during the home fade delay and cleared right after LoadScene is called.
	/// </summary>
	public static bool blockingEsc = false;

	/// <summary>
	/// Does nothing when there is no off sprite. Otherwise the off child and the arrow's renderer
	/// always show opposite states.
	/// </summary>
	void SetArrowState(GameObject arrow,GameObject arrow_off, bool state, bool force = false)
	{
		if(arrow_off != null) {
			arrow_off.SetActive(!state);
			arrow.GetComponent<Renderer>().enabled = state;
		}
	}

	/// <summary>
	/// Plays the next arrow's wobble and sound without moving the sequence; returns quietly when no
	/// instance exists.
	/// </summary>
	public static void TriggerButton_Next()
	{
		if(MonoBehaviourSingleton<GUI_Reactions_New>.Instance == null) return;
		MonoBehaviourSingleton<GUI_Reactions_New>.Instance.ArrowNext.GetComponent<WidgetWobbleReaction>().TriggerReaction();
		ScenarioUtils.PlaySound(MonoBehaviourSingleton<GUI_Reactions_New>.Instance.Sound_PrevNext);
	}

	void Start()
	{
		var contour_settings = MonoBehaviourSingleton<ContourAnalyzisSettings>.Instance;
		 
		ObjectUtils.WalkHierarchy(MonoBehaviourSingleton<SpriteGUIController>.Instance.transform,(child) => {
			string name = child.name;
			// A swatch ending in "random" is the random swatch: its ":color=" children are hidden
			// and collected as the pool, and the random swatch itself also joins color_wobbles.
			if(name.Contains(":color=")) {
				if(name.EndsWith("random")) {
					random_color_swirl = child.GetComponent<WidgetSwirlReaction>();
					foreach(Transform sub in child) {
						if(sub.name.Contains(":color=")) {
							sub.gameObject.SetActive(false);
							random_colors.Add(sub.gameObject);
						}
					}
				}
				var wobble = child.GetComponent<WidgetWobbleReaction>();
				if(wobble != null) {
					color_wobbles.Add(wobble);
				}
			} else if(name.EndsWith(":prev")) {
				ArrowPrev = child.gameObject;
				if(child.childCount>0)
					ArrowPrevOff = child.GetChild(0).gameObject;
				WobblePrev = ArrowPrev.GetComponent<WidgetWobbleReaction>();
			} else if(name.EndsWith(":next")) {
				ArrowNext = child.gameObject;
				if(child.childCount > 0)
					ArrowNextOff = child.GetChild(0).gameObject;
				WobbleNext = ArrowNext.GetComponent<WidgetWobbleReaction>();
			} else if(name.EndsWith(":home")) {
				var wobble = child.GetComponent<WidgetWobbleReaction>();
			} else if(name.EndsWith(":cheat")) {
				var wobble = child.GetComponent<WidgetWobbleReaction>();
				// The cheat button is disposed here, so it can never be pressed.
				if(HideCheatButton) {
					ObjectUtils.Dispose(child);
				}
			}
		});

		// Name order fixes depth, because UpdateColorWobblesZOrder gives index i the order i+1.
		color_wobbles.Sort((wobble0,wobble1) => string.Compare(wobble0.name,wobble1.name));
		UpdateColorWobblesZOrder();

		// Without child colors, the random swatch picks among the ordinary swatches instead.
		if(random_colors.Count == 0) {
			use_wobbles_as_random_colors = true;
			foreach(var wobble in color_wobbles) {
				if(!wobble.name.EndsWith("eraser") && !wobble.name.EndsWith("random"))
					random_colors.Add(wobble.gameObject);
			}
		}


		if(contour_settings != null) {
			// The name is cut at ":" and then at "=", leaving "255,255,255,0". The marker starts
			// white with alpha 0, and no sound plays.
			ParseColor(":=255,255,255,0",false);
			if(random_color_swirl != null) {
				// A later random-color request will therefore select the random swatch first.
				last_selected_noneraser = random_color_swirl.GetComponent<WidgetWobbleReaction>();
			}
		}

		SetArrowState(ArrowPrev,ArrowPrevOff,false,true);
		SetArrowState(ArrowNext,ArrowNextOff,false,true);

		SetScreenshotActive(true);
		
		screenshotter = SceneObjects.FirstComponent<Screenshotter>(true);
		scene_fader = SceneObjects.FirstComponent<SceneFader>(true);
	}

	void SetScreenshotActive(bool state)
	{
		if(screenshot_widget == null) return;

		state &= Screenshotter.ScreenshotEncodingState == 0;

		if(state) {
			screenshot_widget.CollisionMode = screenshot_collision;
			screenshot_widget.GetComponent<Renderer>().enabled = true;
			if(screenshot_widget_off != null) {
				screenshot_widget_off.GetComponent<Renderer>().enabled = false;
			}
		} else {
			screenshot_widget.CollisionMode = SpriteGUIWidget.CollisionModes.None;
			screenshot_widget.GetComponent<Renderer>().enabled = false;
			if(screenshot_widget_off != null) {
				screenshot_widget_off.GetComponent<Renderer>().enabled = true;
			}
		}
	}

	void Awake()
	{
		// The Esc event goes through homeButton's check; rate-menu close and "mg_pgSuccess" go
		// straight to home_now.
		Messenger.AddListener("Esc_Button_Home", homeButton);
		Messenger.AddListener("Rate_App_Close", home_now);
		Messenger.AddListener("mg_pgSuccess", home_now);
	}
    
	private void ShowRate(){
		GameObject UIContainer = GameObject.Find("UIContainer");
		GameObject rate_app = UnityEngine.Object.Instantiate(Rate_App_Menu);
		rate_app.transform.parent = UIContainer.transform;
		Camera camera = Camera.main;
		rate_app.transform.position = camera.transform.position + Vector3.forward*15;
		Vector3 scale = rate_app.transform.localScale;
		scale *= camera.orthographicSize / 768f;
		scale.z = 0.1f;
		rate_app.transform.localScale = scale;
        PlayerPrefs.SetInt("Chancer", 0); 
		setGUIColor (new Color(0.3f,0.3f,0.3f,1));
		setRendererQUEUE (-1);
	}
    
	void homeButton(){ 

		// While home_now's lock holds (until scene 1 is loading), a home request is ignored.
		if(!__unlock_home) return;

		// With the "[enddraw]" scenario variable set, home runs at once; otherwise the
		// "alert_back" prefab is spawned from Resources instead.
		if(ScenarioPlayer.GetBoolVar("[enddraw]",false,false)){
			__unlock_home = true;
			home_now();
		}else{
			GameObject.Instantiate (Resources.Load<GameObject>("alert_back"));
		}
	}

	/// <summary>
	/// Reading .material gives each renderer its own material instance, so this tints each GUI
	/// renderer separately.
	/// </summary>
	void setGUIColor(Color c){
		var guis = guiElements_parent.GetComponentsInChildren<MeshRenderer> ();
		foreach(var v in guis){
			v.material.color = c;
		}
	}

	void setRendererQUEUE(int queue){
		GameObject canvas_coordsys = GameObject.Find ("CanvasCoordSystem");
		GameObject drawing_zone = GameObject.Find ("<DrawingZone>");
		if (canvas_coordsys) {
			var tile_renderers = canvas_coordsys.GetComponentsInChildren<MeshRenderer> ();
			foreach (var v in tile_renderers) {
				v.material.renderQueue = queue;
			}
		}
		if (drawing_zone) {
			Debug.Log(drawing_zone.GetComponent<MeshRenderer>().material.renderQueue);
			drawing_zone.GetComponent<MeshRenderer>().material.renderQueue = queue;
		}
	}

	/// <summary>
	/// Runs once per lock. It disables the ScenarioPlayer, restores the white GUI tint and fades
	/// out over 0.5 s. After 0.75 s it unloads unused assets, reopens the lock and loads scene
	/// index 1.
	/// </summary>
	void home_now(){
			if(__unlock_home)
			{
				__unlock_home = false;
				var scenario_player = SceneObjects.FirstComponent<ScenarioPlayer> ();
				if (scenario_player) {
					scenario_player.enabled = false;
				}
				
				ScenarioUtils.PlaySound(Sound_Home);
				ScenarioStages.Stage_Draw.OnLevelWasLoaded();
				setGUIColor (Color.white);
				MgScreenFaderController.Run(Mage.Effects.CyreDorFadingMode.OutContinued,0.5f);
				blockingEsc = true;
				StartCoroutine (MgCoroutineHelper.WaitThenCallback (0.75f, () => { 
					Resources.UnloadUnusedAssets ();
					__unlock_home = true;
					UnityEngine.SceneManagement.SceneManager.LoadScene (1);
					blockingEsc = false;
				})); 
			}
	
	}

	void OnDestroy()
	{
		// Listeners are removed only for event names still present in Messenger.eventTable.
		if(Messenger.eventTable.ContainsKey("Esc_Button_Home")) {
			Messenger.RemoveListener("Esc_Button_Home",homeButton);
		}
		if(Messenger.eventTable.ContainsKey("Rate_App_Close")) {
			Messenger.RemoveListener("Rate_App_Close",home_now);
		}
		if(Messenger.eventTable.ContainsKey("mg_pgSuccess")) {
			Messenger.RemoveListener("mg_pgSuccess",home_now);
		}
	}

	/// <summary>
	/// False in a palette without a random swatch.
	/// </summary>
	bool random_selector_is_active {
		get {
			// True only when the active swatch is the random swatch's own object.
			if(color_wobble_active == null || random_color_swirl == null) return false;
			return color_wobble_active.gameObject == random_color_swirl.gameObject;
		}
	}

	/// <summary>
	/// Index in random_colors of the latest random pick. It survives UnselectRandomColor, so the
	/// next pool reset can exclude it.
	/// </summary>
	int random_color_id = -1;
	/// <summary>
	/// Same index while the random pick is active, -1 otherwise; Update uses it to enlarge the
	/// picked swatch.
	/// </summary>
	int random_color_id_active = -1;
	bool random_color_visible = false;
	/// <summary>
	/// One used flag per pool color, created at the first pick with the pool's size.
	/// </summary>
	bool[] random_color_used = null;

	void Update()
	{
		var contour_settings = MonoBehaviourSingleton<ContourAnalyzisSettings>.Instance;
			
		// This check runs before the request below is read, so a request never runs in the frame
		// it arrives. The swirl restarts only if the reselected swatch is the random one.
		if(trigger_random_color_allowed > 0 && UnityEngine.Time.renderedFrameCount > trigger_random_color_allowed) {
			trigger_random_color_allowed = -1;

			SelectColor(last_selected_noneraser);
			if(random_selector_is_active) {
				random_color_swirl.TriggerReaction();
			}
		}

		if(ScenarioStages.Stage_Draw.trigger_random_color) {
			// Waits two rendered frames: a request seen at frame 100 runs on the first Update with
			// renderedFrameCount above 102.
			trigger_random_color_allowed = UnityEngine.Time.renderedFrameCount + 2;
			ScenarioStages.Stage_Draw.trigger_random_color = false;
		}

		if(screenshot_widget != null && screenshot_widget.CollisionMode == SpriteGUIWidget.CollisionModes.None && Screenshotter.ScreenshotEncodingState == 0) {
			SetScreenshotActive(true);
		}

		bool isTransitionaryState = ScenarioStages.Stage_Draw.IsTransitionaryState;
		bool prevIsPossible = ScenarioStages.Stage_Draw.PrevIsPossible;
		bool nextIsPossible = ScenarioStages.Stage_Draw.NextIsPossible;

		// Arrows are off and their wobbles locked whenever the stage is in a transitional state.
		prevIsPossible = prevIsPossible && !isTransitionaryState;
		nextIsPossible = nextIsPossible && !isTransitionaryState;

		SetArrowState(ArrowPrev,ArrowPrevOff,prevIsPossible);
		SetArrowState(ArrowNext,ArrowNextOff,nextIsPossible);

		if(WobblePrev != null) {
			WobblePrev.Locked = !prevIsPossible;
		}
		if(WobbleNext != null) {
			WobbleNext.Locked = !nextIsPossible;
		}

		var mouse_emulator = MonoBehaviourSingleton<MouseEmulator>.Instance;

		var under_mouse = MonoBehaviourSingleton<SpriteGUIController>.Instance.WidgetUnderMouse;

		if(under_mouse != null && mouse_emulator.GetButtonDown(0)){
			var full_name = under_mouse.name;
			// For a widget named "swatch:color=255,0,0", the first split leaves "color=255,0,0"
			// and the second cuts cmnd down to "color". A name without ":" yields "" and matches
			// no case.
			var cmnd = SplitStr(ref full_name, ":");
			SplitStr(ref cmnd, "=");


			switch(cmnd) {
			case "color":
				var color_wobble = under_mouse.GetComponent<WidgetWobbleReaction>();
				if(contour_settings != null) {
					SelectColor(color_wobble);
				}
				break;
			case "home":
				homeButton();
				break;
			case "cheat":
				if(contour_settings != null) {
					// Every enabled, living drawable wins at once, and the fade and accept delays
					// drop to zero.
					foreach(var x in SceneObjects.Components<ContourDrawable>(true)) {
						if(x.enabled && x.IsLiving) {
							x.AutoWin();
						}
					}
					contour_settings.ZoneFadeDuration = 0.0f;
					contour_settings.DelayBeforeAccept = 0.0f;
				}
				break;
			case "prev":
				if(prevIsPossible) {
					// A press counts only after the refractory time, and it switches the zone fade
					// to its arrow duration before changing sequence.
					if(Time.time > ArrowRefractoryTime_Next) {
						ScenarioUtils.PlaySound(Sound_PrevNext);
						ArrowRefractoryTime_Next = Time.time + ArrowRefractoryTime;
						contour_settings.ZoneFadeDuration = contour_settings.ZoneFadeDurationArrow;
						ScenarioStages.Stage_Draw.PrevSequence();
					}
				}
				break;
			case "next":
				if(nextIsPossible) {
					if(Time.time > ArrowRefractoryTime_Next) {
						ScenarioUtils.PlaySound(Sound_PrevNext);
						ArrowRefractoryTime_Next = Time.time + ArrowRefractoryTime;
						contour_settings.ZoneFadeDuration = contour_settings.ZoneFadeDurationArrow;
						ScenarioStages.Stage_Draw.NextSequence();
					}
				}
				break;
			case "drawing":
				// The lock reopens after 2 s, so repeated taps in that span set the flag only
				// once.
				if(__unlock_mode) {
					__unlock_mode = false;
					StartCoroutine(MgCoroutineHelper.WaitThenCallback(2.0f,() => {
						__unlock_mode = true;
					}));
					ScenarioUtils.PlaySound(Sound_Replay);
					
					ChooseScriptMini.TapDrawing = true;
				}
				break;
			case "dancing":
				if(__unlock_mode) {
					__unlock_mode = false;
					StartCoroutine(MgCoroutineHelper.WaitThenCallback(2.0f,() => {
						__unlock_mode = true;
					}));
					ScenarioUtils.PlaySound(Sound_Replay);
					
					ChooseScriptMini.TapDancing = true;
				}
				break;
			case "arrow":
				// Plays the home sound and blocks homeButton and home_now for 2 s; nothing else
				// happens.
				if(__unlock_home) {
					__unlock_home = false;
					StartCoroutine(MgCoroutineHelper.WaitThenCallback(2.0f,() => {
						__unlock_home = true;
					}));
					ScenarioUtils.PlaySound(Sound_Home);
				} 
				break;
			}
		}

		if(contour_settings != null) {
			if(random_color_swirl != null) {
				// While the swirl reacts, the current random color is hidden; once it has ended, a
				// new pick is made. Without a random swatch, any pick stays unselected.
				if(random_color_swirl.ReactionEnded) {
					SelectRandomColor();
				} else if(random_color_swirl.IsReacting) {
					UnselectRandomColor();
				}
			} else {
				UnselectRandomColor();
			}

			// Clamping to maximumDeltaTime keeps a long frame from producing a larger step.
			float delta_time = Mathf.Min(UnityEngine.Time.deltaTime,UnityEngine.Time.maximumDeltaTime);

			// Index of the pool color to enlarge along with the active swatch: the current random
			// pick when the random swatch is active, 0 when nothing is active, and -1 for any
			// other swatch.
			int color_wobble_active_id = random_color_id_active;
			if(color_wobble_active == null) {
				color_wobble_active_id = 0;
			} else {
				if(!color_wobble_active.name.EndsWith("random")) {
					color_wobble_active_id = -1;
				}
			}

			foreach(var color_wobble in color_wobbles) {
				// With the random swatch active and pick 3, both the random swatch and
				// random_colors[3] grow to ColorSizeSelected.
				float target_size = (color_wobble == color_wobble_active || (color_wobble_active_id >= 0 && color_wobble.gameObject == random_colors[color_wobble_active_id])) ? ColorSizeSelected : 1.0f;
				float factor = Mathf.Clamp01(ColorSizeRate * delta_time);
				color_wobble.ExtraScale = Vector2.Lerp(color_wobble.ExtraScale,Vector2.one*target_size,factor);
			}
		}
	}

	/// <summary>
	/// Always clears the active pick. The pool is hidden only when a pick is visible and the pool
	/// is the random swatch's children.
	/// </summary>
	void UnselectRandomColor()
	{
		random_color_id_active = -1;

		if(random_color_id < 0) return;
		
		if(!random_color_visible)
			return;

		if(!use_wobbles_as_random_colors) {
			for(int i = 0; i < random_colors.Count; ++i) {
				random_colors[i].SetActive(false);
			}
		}
		random_color_visible = false;
	}

	void SelectRandomColor()
	{
		// Runs only while the random swatch is active and the pool is non-empty.
		if(random_colors.Count == 0) return;
		
		if(!random_selector_is_active) return;
		
		UnselectRandomColor();

		int number_count = random_colors.Count;

		if(random_color_used == null) {
			random_color_used = new bool[number_count];
		}

		int number_used = 0;
		for(int i = 0; i < number_count; ++i) {
			if(random_color_used[i])
				++number_used;
		}

		// When every color is used, the flags reset, but the previous pick stays marked so it
		// cannot repeat at once. With 4 colors and last pick 2, the next pick comes from 0, 1 and
		// 3.
		if(number_used == number_count) {
			for(int i = 0; i < number_count; ++i) {
				random_color_used[i] = false;
			}
			random_color_used[random_color_id] = true;
			number_used = 1;
		}

		int number_available = number_count - number_used;
		
		int next_id = 0;
		// Random.Range with ints excludes the upper bound, and rand_id counts through the unused
		// slots. Flags {T,F,T,F} give rand_id 0 or 1, which picks index 1 or 3.
		int rand_id = UnityEngine.Random.Range(0,number_available);
		for(int i = 0; i < number_count; ++i) {
			if(!random_color_used[i]) {
				if(rand_id == 0) {
					next_id = i;
					break;
				} else {
					--rand_id;
				}
			}
		}
		random_color_used[next_id] = true;
		
		random_colors[next_id].SetActive(true);
		random_color_visible = true;
		
		random_color_id = next_id;
		random_color_id_active = next_id;
		ParseColor(random_colors[next_id].name);
		
		// In the fallback pool the pick is an ordinary swatch, so it is moved in front of all
		// others like a selected swatch.
		if(use_wobbles_as_random_colors) {
			UpdateColorWobblesZOrder();
			SetColorWobbleZOrder(random_colors[next_id].transform,color_wobbles.Count+1);
		}

		ScenarioUtils.PlaySound(Sound_RandomColor,0.5f);
	}
	
	void SetColorWobbleZOrder(WidgetWobbleReaction color_wobble,int z)
	{
		SetColorWobbleZOrder(color_wobble.transform,z);
	}

	/// <summary>
	/// Order z becomes local z of -z. UpdateColorWobblesZOrder uses 1..Count and selection uses
	/// Count+1, so a selected swatch gets the most negative z.
	/// </summary>
	void SetColorWobbleZOrder(Transform tfm,int z)
	{
		Vector3 p = tfm.localPosition;
		p.z = -z;
		tfm.localPosition = p;
	}

	void UpdateColorWobblesZOrder()
	{
		for(int i = 0; i < color_wobbles.Count; ++i) {
			var color_wobble = color_wobbles[i];
			SetColorWobbleZOrder(color_wobble,i+1);
		}
	}

	/// <summary>
	/// Null is ignored. Selecting parses the name into the marker color with sound, and any swatch
	/// other than the random one clears the random pick. The random swatch starts the emitter if it
	/// is not already playing.
	/// </summary>
	void SelectColor(WidgetWobbleReaction color_wobble)
	{
		if(color_wobble == null) return;
		
		UpdateColorWobblesZOrder();
		SetColorWobbleZOrder(color_wobble,color_wobbles.Count+1);
		color_wobble_active = color_wobble;
		ParseColor(color_wobble.name);

		if(!color_wobble.name.EndsWith("eraser")) {
			last_selected_noneraser = color_wobble;
		}

		if(!color_wobble.name.EndsWith("random")) {
			UnselectRandomColor();
		} else {
			if(random_emitter != null) {
				if(!random_emitter.isPlaying) {
					random_emitter.Play();
				}
			}
		}
	}

	int eraser_select_counter = 0;

	/// <summary>
	/// Returns without effect when no ContourAnalyzisSettings instance exists. Only the text after
	/// the first "=" that follows the first ":" is used.
	/// </summary>
	void ParseColor(string name,bool play_sound = true)
	{
		var contour_settings = MonoBehaviourSingleton<ContourAnalyzisSettings>.Instance;
		if(contour_settings == null) {
			return;
		}

		var command = SplitStr(ref name, ":");
		var values = SplitStr(ref command, "=");
		
		switch(values) {
		// A random swatch only clears the eraser flag; the color itself comes from
		// SelectRandomColor.
		case "random":
			eraser_select_counter = 0;
			contour_settings.MarkerIsEraser = false;
			break;
		case "eraser":
			eraser_select_counter++;
			contour_settings.MarkerIsEraser = true;
			if(play_sound) {
				ScenarioUtils.PlaySound(Sound_Eraser);
			}
			break;
		default:
			eraser_select_counter = 0;
			// "255,128,0" gives r 255, g 128, b 0 with alpha 255; a fourth number sets alpha
			// instead.
			var nums = values.Split(new char[]{','});
			int r = int.Parse(nums[0]);
			int g = int.Parse(nums[1]);
			int b = int.Parse(nums[2]);
			int a = (nums.Length>3) ? int.Parse(nums[3]) : 255;
			contour_settings.MarkerColor = new Color32((byte)r,(byte)g,(byte)b,(byte)a);
			contour_settings.MarkerIsEraser = false;
			if(play_sound) {
				ScenarioUtils.PlaySound(Sound_Color);
			}
			break;
		}
	}

	/// <summary>
	/// Returns the text after the first sep and shortens ws to the text before it:
	/// "btn:color=1,2,3" with ":" returns "color=1,2,3" and leaves "btn". If sep is absent, it
	/// returns "" and leaves ws unchanged.
	/// </summary>
	string SplitStr(ref string ws,string sep)
	{
		int p = ws.IndexOf(sep);
		if(p < 0) return "";
		string words = ws.Substring(p + sep.Length);
		ws = ws.Substring(0,p);
		return words;
	}
}
