/*
 * Runs the stage-clear overlay: Call records the result in SaveManager and resets the overlay,
 * Play starts the timed animation, and Update advances it every frame. The animation runs on six
 * independent tracks. Each track has a state number (0 means idle), the seconds spent in that
 * state and the state's length, and finishing one state can start another track. The chain ends
 * with the buttons becoming tappable and, on a perfect clear, a spinning shine. Remove resets
 * every track and Call runs Remove first, so Play must come after Call for anything to animate.
 */
using UnityEngine;

public class StageClear : MonoBehaviour {	
	//Animation state
	int animationState_1;
	/// <summary>
	/// A track's elapsed time keeps growing while it is idle. Starting any state sets it back to 0,
	/// and Update caps it at the state length before easing.
	/// </summary>
	float timeElapsed_1;
	float stateLength_1;
	int animationState_2;
	float timeElapsed_2;
	float stateLength_2;
	int animationState_3;
	float timeElapsed_3;
	float stateLength_3;
	int animationState_4;
	float timeElapsed_4;
	float stateLength_4;
	int animationState_5;
	float timeElapsed_5;
	float stateLength_5;
	int animationState_6;
	float timeElapsed_6;
	float stateLength_6;

	/// <summary>
	/// Track 6 scales it up, tints it from white to shineEffectColor, then spins it; this runs on
	/// perfect clears and on the final stage.
	/// </summary>
	public GameObject shineEffect;
	public GameObject marbleliciousTitleText;
	public GameObject stageClearUI_1;
	public GameObject stageClearUI_2;
	public GameObject menuButton;
	public GameObject restartButton;
	public GameObject nextButton;

	public GameObject goldMarble;
	public GameObject silverMabrle;

	/// <summary>
	/// On track 5 its sprite alpha flashes from 0 to 1 and back, after the marbles appear.
	/// </summary>
	public GameObject brightnessMarble;

	Color32 shineEffectColor;
	bool shineSpin;
	float rotatePosition;
	/// <summary>
	/// Degrees per second added to the shine's z rotation once shineSpin is set.
	/// </summary>
	public float spinSpeed;
	/// <summary>
	/// Resting Y of each button, taken in Start. Track 4 raises these by 10 after its rise and
	/// lowers them by 10 after its fall, so a full run leaves them where they began.
	/// </summary>
	float menuButtonY;
	float restartButtonY;
	float nextButtonY;
	
	bool isActive;
	/// <summary>
	/// Set by Call; decides whether the end of track 5 starts the shine on track 6.
	/// </summary>
	bool isPerfect;

	SoundManager _soundManager;
	// Use this for initialization
	void Start () {
		animationState_1 = 0;
		timeElapsed_1 = 0f;
		stateLength_1 = 0f;
		
		animationState_2 = 0;
		timeElapsed_2 = 0f;
		stateLength_2 = 0f;
		
		animationState_3 = 0;
		timeElapsed_3 = 0f;
		stateLength_3 = 0f;
		
		animationState_4 = 0;
		timeElapsed_4 = 0f;
		stateLength_4 = 0f;
		
		animationState_5 = 0;
		timeElapsed_5 = 0f;
		stateLength_5 = 0f;
		
		animationState_6 = 0;
		timeElapsed_6 = 0f;
		stateLength_6 = 0f;
		
		
		// Read before any animation moves the buttons, so the baselines are the layout positions.
		menuButtonY = menuButton.transform.localPosition.y;
		restartButtonY = restartButton.transform.localPosition.y;
		nextButtonY = nextButton.transform.localPosition.y;
		
		shineEffectColor = new Color32(234,235,35,255);
		
		isActive = false;
		
		// Requires a scene object named "SoundManager" carrying that component.
		_soundManager = GameObject.Find("SoundManager").GetComponent<SoundManager>();
		
		// Each handler only forwards to _game, so that public field must be set before a click
		// arrives.
		menuButton.GetComponent<tk2dUIItem>().OnClick += OnMenuButtonClick;
		restartButton.GetComponent<tk2dUIItem>().OnClick += OnRestartButtonClick;
		nextButton.GetComponent<tk2dUIItem>().OnClick += OnNextButtonClick;

		// Call switches these two on and off, so both must exist in the scene under these names.
		_silver = GameObject.Find("Silver Marble");
		_gold 	= GameObject.Find("Gold Marble");
	}
	
	void Awake () {
		
	}
	
	// Update is called once per frame
	void Update () {
		// time_N is the elapsed time capped at the state length, so the easing stops on its end
		// value. For example, with 0.23 s elapsed and a length of 0.2, the easing uses 0.2.
		timeElapsed_1 += Time.deltaTime;
		float time_1 = Mathf.Min (timeElapsed_1, stateLength_1);
		
		timeElapsed_2 += Time.deltaTime;
		float time_2 = Mathf.Min (timeElapsed_2, stateLength_2);
		
		timeElapsed_3 += Time.deltaTime;
		float time_3 = Mathf.Min (timeElapsed_3, stateLength_3);
		
		timeElapsed_4 += Time.deltaTime;
		float time_4 = Mathf.Min (timeElapsed_4, stateLength_4);
		
		timeElapsed_5 += Time.deltaTime;
		float time_5 = Mathf.Min (timeElapsed_5, stateLength_5);
		
		timeElapsed_6 += Time.deltaTime;
		float time_6 = Mathf.Min (timeElapsed_6, stateLength_6);
		
		
		// Track 1: after a 0.1 s delay the first title grows from 0 to full size over 0.2 s, then
		// track 4 starts. State 100 is the final-stage variant set by Play.
		switch (animationState_1) {
		case 1: //DELAY
			
			if (timeElapsed_1 >= stateLength_1) {
				animationState_1 = 2;
				timeElapsed_1 = 0;
				stateLength_1 = 0.2f;
			}
			
			break;
		case 2:
		{
			float scale = (float)Tweening.CubicEaseOut(time_1, 0, 1, stateLength_1);
			stageClearUI_1.transform.localScale = new Vector3(scale, scale);
			if (timeElapsed_1 >= stateLength_1) {
				animationState_1 = 0;
				timeElapsed_1 = 0;
				
				animationState_4 = 1;
				timeElapsed_4 = 0;
				stateLength_4 = 0.2f;
			}
		}
			break;
		case 100:
		{
			// Fades the unlock message in over 0.1 s. At the end it plays the sound and starts
			// track 2 in state 100.
			float alpha = (float)Tweening.CubicEaseOut(time_1, 0, 1, stateLength_1);
			modeUnlockInfo.color = new Color(1f, 1f, 1f, alpha);
			if (timeElapsed_1 >= stateLength_1) {
				_soundManager.PlaySFX("SFX_STAGE_CLEAR_2");
				
				animationState_1 = 0;
				timeElapsed_1 = 0;
				
				timeElapsed_2 = 0;
				animationState_2 = 100;
				stateLength_2 = 0.25f;
			}
		}
			break;
		}

		// Track 2: after a 0.2 s delay the second title grows to full size over 0.25 s. In normal
		// play it starts no other track.
		switch (animationState_2) {
		case 1: //DELAY
			
			if (timeElapsed_2 >= stateLength_2) {
				animationState_2 = 2;
				timeElapsed_2 = 0;
				stateLength_2 = 0.25f;
			}
			
			break;
		case 2:
		{
			float scale = (float)Tweening.CubicEaseOut(time_2, 0, 1, stateLength_2);
			stageClearUI_2.transform.localScale = new Vector3(scale, scale);
			if (timeElapsed_2 >= stateLength_2) {
				animationState_2 = 0;
				timeElapsed_2 = 0;
			}
		}
			break;
		case 100:
		{
			// On the final-stage path only the menu button opens, stretching vertically over 0.25
			// s. At the end the shine starts and only the menu button becomes clickable.
			float scale = (float)Tweening.CubicEaseOut(time_2, 0, 1, stateLength_2);
			menuButton.transform.localScale = new Vector3(1, scale);
			if (timeElapsed_2 >= stateLength_2) {
				animationState_2 = 0;
				timeElapsed_2 = 0;
				
				animationState_6 = 1;
				stateLength_6 = 0.2f;
				timeElapsed_6 = 0;
				
				menuButton.GetComponent<BoxCollider>().enabled = true;
			}
		}
			break;
		}

		// Track 3: after a 0.3 s delay the title text overshoots, growing from 0 to 1.5 in 0.2 s,
		// then settles back.
		switch (animationState_3) {
		case 1: //DELAY
			
			if (timeElapsed_3 >= stateLength_3) {
				animationState_3 = 2;
				timeElapsed_3 = 0;
				stateLength_3 = 0.2f;
			}
			
			break;
		case 2:
		{
			float scale = (float)Tweening.CubicEaseIn(time_3, 0, 1.5f, stateLength_3);
			marbleliciousTitleText.transform.localScale = new Vector3(scale, scale);
			
			if (timeElapsed_3 >= stateLength_3) {
				// stateLength_3 is left unchanged, so state 3 also lasts 0.2 s.
				animationState_3 = 3;
				timeElapsed_3 = 0;
				
				_soundManager.PlaySFX("SFX_STAGE_CLEAR_2");
			}
		}
			break;
		case 3:
		{
			// Starts at 1.5 with a change of -0.5, so it ends at scale 1.0.
			float scale = (float)Tweening.CubicEaseOut(time_3, 1.5f, -0.5f, stateLength_3);
			marbleliciousTitleText.transform.localScale = new Vector3(scale, scale);
			if (timeElapsed_3 >= stateLength_3) {
				animationState_3 = 0;
				timeElapsed_3 = 0;
			}
		}
			break;
		}
		// Track 4: all three buttons stretch to 1.2 height while rising 10 units, then settle to
		// 1.0 and drop back, taking 0.2 s for each half.
		switch (animationState_4) {
		case 1:
		{
			float scale = (float)Tweening.CubicEaseIn(time_4, 0, 1.2f, stateLength_4);
			float posY = (float)Tweening.CubicEaseIn(time_4, menuButtonY, 10, stateLength_4);
			float posY2 = (float)Tweening.CubicEaseIn(time_4, restartButtonY, 10, stateLength_4);
			float posY3 = (float)Tweening.CubicEaseIn(time_4, nextButtonY, 10, stateLength_4);
			
			if (timeElapsed_4 >= stateLength_4) {
				animationState_4 = 2;
				timeElapsed_4 = 0;
				
				// At the end, positions are set to baseline + 10 and the baselines are raised too,
				// so state 2 starts its fall from the raised spot. For example, a baseline of -200
				// becomes -190, and state 2 then eases from -190 back to -200.
				posY = menuButtonY+10;
				posY2 = restartButtonY+10;
				posY3 = nextButtonY+10;
				
				menuButtonY = menuButtonY+10;
				restartButtonY = restartButtonY+10;
				nextButtonY = nextButtonY+10;
				
				// The medal marbles first appear here, at the peak of the bounce.
				goldMarble.GetComponent<MeshRenderer>().enabled = true;
				silverMabrle.GetComponent<MeshRenderer>().enabled = true;
				
				brightnessMarble.GetComponent<MeshRenderer>().enabled = true;
				
				animationState_5 = 1;
				timeElapsed_5 = 0;
				stateLength_5 = 0.2f;
			}
			
			menuButton.transform.localPosition = new Vector3(menuButton.transform.localPosition.x,posY); 
			menuButton.transform.localScale = new Vector3(1, scale);
			
			restartButton.transform.localPosition = new Vector3(restartButton.transform.localPosition.x, posY2);
			restartButton.transform.localScale = new Vector3(1, scale);
			
			nextButton.transform.localPosition = new Vector3(nextButton.transform.localPosition.x, posY3);
			nextButton.transform.localScale = new Vector3(1, scale);
		}
			break;
		case 2:
		{
			// Height eases from 1.2 with a change of -0.2, ending at 1.0. stateLength_4 is kept,
			// so this half also lasts 0.2 s.
			float scale = (float)Tweening.CubicEaseIn(time_4, 1.2f, -0.2f, stateLength_4);
			float posY = (float)Tweening.CubicEaseIn(time_4, menuButtonY, -10, stateLength_4);
			float posY2 = (float)Tweening.CubicEaseIn(time_4, restartButtonY, -10, stateLength_4);
			float posY3 = (float)Tweening.CubicEaseIn(time_4, nextButtonY, -10, stateLength_4);
			if (timeElapsed_4 >= stateLength_4) {
				animationState_4 = 0;
				timeElapsed_4 = 0;
				
				posY = menuButtonY-10;
				posY2 = restartButtonY-10;
				posY3 = nextButtonY-10;
				
				menuButtonY = menuButtonY-10;
				restartButtonY = restartButtonY-10;
				nextButtonY = nextButtonY-10;
			}
			
			menuButton.transform.localPosition = new Vector3(menuButton.transform.localPosition.x,posY); 
			menuButton.transform.localScale = new Vector3(1, scale);
			
			restartButton.transform.localPosition = new Vector3(restartButton.transform.localPosition.x, posY2);
			restartButton.transform.localScale = new Vector3(1, scale);
			
			nextButton.transform.localPosition = new Vector3(nextButton.transform.localPosition.x, posY3);
			nextButton.transform.localScale = new Vector3(1, scale);
		}
			break;
		}
		// Track 5: the brightness sprite flashes in and out over the marbles, 0.2 s each way, and
		// only then are the buttons enabled.
		switch (animationState_5) {
		case 1:
		{
			float alpha = (float)Tweening.CubicEaseOut(time_5, 0, 1, stateLength_5);
			brightnessMarble.GetComponent<tk2dSprite>().color = new Color(1,1,1,alpha);
			if (timeElapsed_5 >= stateLength_5) {
				animationState_5 = 2;
				timeElapsed_5 = 0;
			}
		}
			break;
		case 2:
		{
			float alpha = (float)Tweening.CubicEaseIn(time_5, 1, -1, stateLength_5);
			brightnessMarble.GetComponent<tk2dSprite>().color = new Color(1,1,1,alpha);
			if (timeElapsed_5 >= stateLength_5) {
				animationState_5 = 0;
				timeElapsed_5 = 0;
				
				ActivateButton();
				
				// Silver clears stop here; gold clears go on to the shine.
				if (isPerfect) {
					animationState_6 = 1;
					timeElapsed_6 = 0;
					stateLength_6 = 0.2f;
				}
			}
		}
			break;
		}
		// Track 6: the shine grows to 1.2 in 0.2 s, then shrinks to 1.0 over another 0.2 s while
		// its tint moves from white to shineEffectColor.
		switch (animationState_6) {
		case 1:
		{
			float scale = (float)Tweening.CubicEaseOut(time_6, 0, 1.2f, stateLength_6);
			shineEffect.transform.localScale = new Vector3(scale, scale);
			
			if (timeElapsed_6 >= stateLength_6) {
				animationState_6 = 2;
				timeElapsed_6 = 0;
			}
		}
			break;
		case 2:
		{
			float scale = (float)Tweening.CubicEaseOut(time_6, 1.2f, -0.2f, stateLength_6);
			// Each channel eases from 255 to the target: red goes from 255 to 234 (change -21),
			// blue from 255 to 35 (change -220). The cast to byte truncates the eased value.
			byte red = (byte)(Tweening.CubicEaseOut(time_6, 255, shineEffectColor.r - 255, stateLength_6));
			byte green = (byte)(Tweening.CubicEaseOut(time_6, 255, shineEffectColor.g - 255, stateLength_6));
			byte blue = (byte)(Tweening.CubicEaseOut(time_6, 255, shineEffectColor.b - 255, stateLength_6));
			
			shineEffect.GetComponent<tk2dSprite>().color = new Color32(red, green, blue, 255);
			shineEffect.transform.localScale = new Vector3(scale, scale);
			if (timeElapsed_6 >= stateLength_6) {
				animationState_6 = 0;
				timeElapsed_6 = 0;
				
				shineSpin = true;
				
				_soundManager.PlaySFX("SFX_STAGE_CLEAR_3");
			}
		}
			break;
		}
		// The spin continues every frame until Remove clears shineSpin. rotatePosition is never
		// reset, so a later spin starts from the last angle.
		if (shineSpin) {
			rotatePosition += spinSpeed * Time.deltaTime;
			shineEffect.transform.rotation = Quaternion.Euler(0, 0, rotatePosition);
		}
	}
	/// <summary>
	/// Resets and shows the overlay, then stores the result: a perfect clear is recorded as "gold"
	/// and any other clear as "silver". It does not start the animation; Play does that.
	/// </summary>
	public void Call (bool _perfect = false) {
		Remove ();
		gameObject.transform.localPosition = new Vector3(0,0,0);
		isActive = true;
		isPerfect = _perfect;
		
		// These are the objects found by name in Start, not the goldMarble/silverMabrle fields
		// whose renderers the animation switches.
		if (isPerfect) {
			_gold.SetActive(true);
			_silver.SetActive(false);
		}
		else {
			_gold.SetActive(false);
			_silver.SetActive(true);
		}

		string status = "silver";
		if (_perfect) {
			status = "gold";
		}
		

		if (Global.CURRENT_LEVEL == "easy") {
			// A stored "gold" is never overwritten, so replaying a stage without a perfect clear
			// keeps the better medal.
			if (SaveManager.EASY_STAGE_STATUS[Global.CURRENT_STAGE]!= "gold") {
				SaveManager.EASY_STAGE_STATUS[Global.CURRENT_STAGE] = status;
			}
			// Stage indices here run from 0 to 23. Below 23, the next stage opens by changing from
			// "black" (locked) to "white", and a stage that already has a medal keeps it.
			if (Global.CURRENT_STAGE < 23) {
				if (SaveManager.EASY_STAGE_STATUS[Global.CURRENT_STAGE+1] == "black") {
					SaveManager.EASY_STAGE_STATUS[Global.CURRENT_STAGE+1] = "white";
				}
			}
			else {
				// Clearing index 23 unlocks the next difficulty once, opens that difficulty's
				// first stage and greys out the next button, since no further stage follows.
				if (SaveManager.NORMAL_UNLOCK_STATUS<1) {
					SaveManager.NORMAL_UNLOCK_STATUS = 1;
					SaveManager.NORMAL_STAGE_STATUS[0] = "white";
				}
				
				tk2dSprite[] allSprite = nextButton.GetComponentsInChildren<tk2dSprite>();
				foreach (tk2dSprite _sprite in allSprite) {
					_sprite.color = new Color(0.3f,0.3f,0.3f,1f);
				}
			}
		}
		else if (Global.CURRENT_LEVEL == "normal") {
			if (SaveManager.NORMAL_STAGE_STATUS[Global.CURRENT_STAGE]!= "gold") {
				SaveManager.NORMAL_STAGE_STATUS[Global.CURRENT_STAGE] = status;
			}
			if (Global.CURRENT_STAGE < 23) {
				if (SaveManager.NORMAL_STAGE_STATUS[Global.CURRENT_STAGE+1] == "black") {
					SaveManager.NORMAL_STAGE_STATUS[Global.CURRENT_STAGE+1] = "white";
				}
			}
			else {
				if (SaveManager.HARD_UNLOCK_STATUS<1) {
					SaveManager.HARD_UNLOCK_STATUS = 1;
					SaveManager.HARD_STAGE_STATUS[0] = "white";
				}
				
				tk2dSprite[] allSprite = nextButton.GetComponentsInChildren<tk2dSprite>();
				foreach (tk2dSprite _sprite in allSprite) {
					_sprite.color = new Color(0.3f,0.3f,0.3f,1f);
				}
			}
		}
		else if (Global.CURRENT_LEVEL == "hard") {
			if (SaveManager.HARD_STAGE_STATUS[Global.CURRENT_STAGE]!= "gold") {
				SaveManager.HARD_STAGE_STATUS[Global.CURRENT_STAGE] = status;
			}
			if (Global.CURRENT_STAGE < 23) {
				if (SaveManager.HARD_STAGE_STATUS[Global.CURRENT_STAGE+1] == "black") {
					SaveManager.HARD_STAGE_STATUS[Global.CURRENT_STAGE+1] = "white";
				}
			}
			else {
				// Hard's last stage only sets the endless unlock flag; there is no stage list to
				// open.
				if (SaveManager.ENDLESS_UNLOCK_STATUS<1) {
					SaveManager.ENDLESS_UNLOCK_STATUS = 1;
				}
				
				tk2dSprite[] allSprite = nextButton.GetComponentsInChildren<tk2dSprite>();
				foreach (tk2dSprite _sprite in allSprite) {
					_sprite.color = new Color(0.3f,0.3f,0.3f,1f);
				}
			}
		}
		// Runs on every call, even when nothing above changed.
		SaveManager.SAVE();
	}
	
	/// <summary>
	/// Hides the overlay and returns every part to its pre-animation state: titles at scale 0,
	/// buttons flattened with colliders off so they cannot be tapped, marbles and final-stage
	/// sprites hidden, and all six tracks idle.
	/// </summary>
	public void Remove () {
		gameObject.transform.localPosition = new Vector3(1000,1000,1000);
		
		stageClearUI_1.transform.localScale = new Vector3(0,0);
		stageClearUI_2.transform.localScale = new Vector3(0,0);
		marbleliciousTitleText.transform.localScale = new Vector3(0,0);
		
		// Buttons keep width 1 and collapse only in height, matching the vertical stretch on
		// tracks 2 and 4.
		menuButton.transform.localScale = new Vector3(1,0);
		menuButton.GetComponent<BoxCollider>().enabled = false;
		restartButton.transform.localScale = new Vector3(1,0);
		restartButton.GetComponent<BoxCollider>().enabled = false;
		nextButton.transform.localScale = new Vector3(1,0);
		nextButton.GetComponent<BoxCollider>().enabled = false;
		
		goldMarble.GetComponent<MeshRenderer>().enabled = false;
		silverMabrle.GetComponent<MeshRenderer>().enabled = false;
		
		brightnessMarble.GetComponent<MeshRenderer>().enabled = false;
		brightnessMarble.GetComponent<tk2dSprite>().color = new Color(1,1,1,0);
		shineEffect.GetComponent<tk2dSprite>().color = new Color32(255,255,255,255);
		shineEffect.transform.localScale = new Vector3(0,0);
		
		animationState_1 = 0;
		timeElapsed_1 = 0f;
		stateLength_1 = 0f;
		
		animationState_2 = 0;
		timeElapsed_2 = 0f;
		stateLength_2 = 0f;
		
		animationState_3 = 0;
		timeElapsed_3 = 0f;
		stateLength_3 = 0f;
		
		animationState_4 = 0;
		timeElapsed_4 = 0f;
		stateLength_4 = 0f;
		
		animationState_5 = 0;
		timeElapsed_5 = 0f;
		stateLength_5 = 0f;
		
		animationState_6 = 0;
		timeElapsed_6 = 0f;
		stateLength_6 = 0f;
		
		shineSpin = false;
		
		difficultyComplete.GetComponent<MeshRenderer>().enabled = false;
		congratulationsSprite.GetComponent<MeshRenderer>().enabled = false;
		modeUnlockInfo.GetComponent<MeshRenderer>().enabled = false;
	}
	
	/// <summary>
	/// For stages below index 23 it starts tracks 1, 2 and 3 with delays of 0.1, 0.2 and 0.3 s. On
	/// the last stage it runs the final-stage chain instead, with the unlock message and only the
	/// menu button.
	/// </summary>
	public void Play () {
		//Check the stage number
		if (Global.CURRENT_STAGE < 23) {
			animationState_1 = 1;
			timeElapsed_1 = 0f;
			stateLength_1 = 0.1f;
			stageClearUI_1.transform.localScale = new Vector3(0,0);
			
			animationState_2 = 1;
			timeElapsed_2 = 0f;
			stateLength_2 = 0.2f;
			stageClearUI_2.transform.localScale = new Vector3(0,0);
			
			animationState_3 = 1;
			timeElapsed_3 = 0f;
			stateLength_3 = 0.3f;
			marbleliciousTitleText.transform.localScale = new Vector3(0,0);
			
			menuButton.transform.localScale = new Vector3(1,0);
			menuButton.GetComponent<BoxCollider>().enabled = false;
			restartButton.transform.localScale = new Vector3(1,0);
			restartButton.GetComponent<BoxCollider>().enabled = false;
			nextButton.transform.localScale = new Vector3(1,0);
			nextButton.GetComponent<BoxCollider>().enabled = false;
			
			goldMarble.GetComponent<MeshRenderer>().enabled = false;
			silverMabrle.GetComponent<MeshRenderer>().enabled = false;
			
			brightnessMarble.GetComponent<MeshRenderer>().enabled = false;
			brightnessMarble.GetComponent<tk2dSprite>().color = new Color(1,1,1,0);
			shineEffect.GetComponent<tk2dSprite>().color = new Color32(255,255,255,255);
			shineEffect.transform.localScale = new Vector3(0,0);
			shineSpin = false;
		}
		else {
			
			//Check the level
			if (Global.CURRENT_LEVEL == "easy") {
				// The message names the difficulty that Call has just unlocked. For any other
				// level value the text stays as it was.
				modeUnlockInfo.text = Language.Get ("STAGE_CLEAR_NORMAL_UNLOCKED");
			}
			else if (Global.CURRENT_LEVEL == "normal") {
				modeUnlockInfo.text = Language.Get ("STAGE_CLEAR_HARD_UNLOCKED");
			}
			else if (Global.CURRENT_LEVEL == "hard") {
				modeUnlockInfo.text = Language.Get ("STAGE_CLEAR_ENDLESS_UNLOCKED");
			}
			
			animationState_1 = 100;
			timeElapsed_1 = 0f;
			stateLength_1 = 0.1f;
			
			// Restart and next keep the zero height Remove gave them on this path, so the menu
			// button alone is moved to (0, -320).
			menuButton.transform.localPosition = new Vector3(0f, -320f, 0);
			
			congratulationsSprite.GetComponent<MeshRenderer>().enabled = true;
			difficultyComplete.GetComponent<MeshRenderer>().enabled = true;
			modeUnlockInfo.GetComponent<MeshRenderer>().enabled = true;
			modeUnlockInfo.color = new Color(1,1,1,0);
			
			shineEffect.transform.localPosition = new Vector3(0,120f, 0);
		}
	}
	
	public tk2dTextMesh modeUnlockInfo;
	public tk2dSprite difficultyComplete;
	public tk2dSprite congratulationsSprite;
	
	/// <summary>
	/// Called when track 5 ends. On the last stage the next button stays disabled and dimmed to 30%
	/// grey, matching what Call already did to its sprites.
	/// </summary>
	void ActivateButton () {
		menuButton.GetComponent<BoxCollider>().enabled = true;
		restartButton.GetComponent<BoxCollider>().enabled = true;
		if (Global.CURRENT_STAGE < 23) {
			nextButton.GetComponent<BoxCollider>().enabled = true;
		}
		else {
			nextButton.GetComponent<BoxCollider>().enabled = false;
			
			tk2dSprite[] allSprite = nextButton.GetComponentsInChildren<tk2dSprite>();
			foreach (tk2dSprite _sprite in allSprite) {
				_sprite.color = new Color(0.3f,0.3f,0.3f,1f);
			}
		}
	}
	void OnMenuButtonClick () {
		_game.BackToMenu ();
	}
	void OnRestartButtonClick () {
		_game.RestartStage ();
	}
	void OnNextButtonClick () {
		_game.NextStage ();
	}
	
	/// <summary>
	/// Receives the three button actions; it must be assigned before any click.
	/// </summary>
	public Game _game;
	GameObject _silver;
	GameObject _gold;
}
