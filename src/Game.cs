/*
 * Runs one puzzle screen in which marbles on a grid of three to five cells per side are twisted in
 * 2x2 groups until each goal row or column holds one colour. Init creates pools of marbles, hints,
 * keys and goal strips sized for a 5x5 grid. Reset hides them, then SetStage (from the XML asset)
 * or SetRandomStage (endless mode) activates and places as many as the stage needs. Touch handlers
 * pick the nearest 2x2 centre point and call OnMarbleSelect. OnMarbleRelease fixes the group and
 * sets isTwisting, so Update drives Twist each frame. TwistingComplete then updates grid
 * coordinates and checks goals, and a full match starts the brightness fade sequence in Update.
 */
using UnityEngine;
using System.Collections;
using System.Xml;
using TouchScript.Gestures;

public class Game : TactictosScreen {
	/// <summary>
	/// These two strings are the values STAGE_TYPE is compared against, and they are also the XML
	/// attribute names SetStage reads for the grid size.
	/// </summary>
	private const string COL = "col";
	private const string ROW = "row";
	
	/// <summary>
	/// Compared with COL or ROW to decide whether goals apply to columns or rows, and so which
	/// dimension the goal, key and strip loops walk. SetStage copies it straight from the stage's
	/// "type" attribute.
	/// </summary>
	private string STAGE_TYPE;
    /// <summary>
    /// Grid pitch in world units, used for cell positions and for the twist offsets. MARBLE_WIDTH /
    /// 2 is integer division, giving 37, not 37.5.
    /// </summary>
    private const int MARBLE_WIDTH = 75;
    private const float AREA_TOLERANCE = 10f;

	// Components
	public tk2dSprite _background;

	public tk2dUIItem pauseButton;
	public tk2dUIItem restartButton;

	public GameObject marblePrefab;
	public GameObject keyPrefab;
	public GameObject rotateButtonPrefab;
	public GameObject hintPrefab;

	// Marbles
	private Transform _gameSprite;
	/// <summary>
	/// Selected marble and anchor of the 2x2 group. OnMarbleRelease does nothing while it is null.
	/// </summary>
	private Marble firstMarble;
	private float selectedMarbleXPos;
	private float selectedMarbleYPos;
	/// <summary>
	/// secondMarble, thirdMarble and fourthMarble are filled by SetMarblesID or
	/// OnRotateButtonClick. At a board edge some of them may be null.
	/// </summary>
	private Marble secondMarble;
	private Marble thirdMarble;
	private Marble fourthMarble;
	private float twistPower;
	private bool isTwisting;
	private float dx;
	private float dy;
	private float[] twistFromX;
	private float[] twistToX;
	private float[] twistFromY;
	private float[] twistToY;
	/// <summary>
	/// Pool of 25 marble GameObjects. Stages fill it column by column, so for a stage the entry at
	/// index col * stageRow + row starts at that cell.
	/// </summary>
	private ArrayList marbleAr;
	
	// Goal
	private ArrayList goalAr;
	/// <summary>
	/// Goal colours whose line is currently complete. An entry is removed again when a later twist
	/// breaks that line.
	/// </summary>
	private ArrayList goalMatchedAr;
	
	// Keys
	private ArrayList keyAr;

	private ArrayList rotateButtonAr;
	
	// Hint
	private ArrayList hintAr;
	
	// State 
	private float timeElapsed;
	/// <summary>
	/// Twist duration, set to 0.2 seconds each time a twist starts. A stuck twist spends half of it
	/// going out and half coming back.
	/// </summary>
	private float stateLength;

	// Disc
	private GameObject _disc;

	// Stage
	private string currentLevel;
	private int currentStage;
	private int stageCol;
	/// <summary>
	/// stageCol and stageRow give the active grid size. They start at 5 in Init so the pools are
	/// built for the largest grid, and each stage overwrites them.
	/// </summary>
	private int stageRow;
	public Snow snowPrefab;
	public StageClear _stageClear;
    public TextAsset stageDesignXML;

	// Stage Complete
	bool stageComplete;
	/// <summary>
	/// Wait between the final match and the start of the white fade. CheckComplete and
	/// TutorialComplete set it to 1 second.
	/// </summary>
	float stageCompleteDelayElapsed;
	float stageCompleteDelayLength;

	// SFX
	private bool marble_shine = false;
	/// <summary>
	/// Limits the match sound to one play per finished twist. CheckGoal and CheckComplete set it,
	/// and TwistingComplete clears it after the checks.
	/// </summary>
	private bool sfx_playing = false;

	// Brightness
	private tk2dSlicedSprite _brightness;
	private float brightnessElapsed;
	private float brightnessLength;
	/// <summary>
	/// Fade state for Update: 0 idle, 1 fade in after a clear, 2 fade out, 3 fade in before a
	/// restart or next stage, 4 fade out after the rebuild.
	/// </summary>
	private int brightnessAnimationState;

	// Best
	public tk2dTextMesh bestText;
	/// <summary>
	/// Target move count read from the stage's "move" attribute. The clear panel gets true when
	/// movesCnt does not exceed it.
	/// </summary>
	private int bestCnt;

	// Moves
	public tk2dTextMesh movesText;
	private int movesCnt;

	// Controller
	public GameObject touchArea;
	public tk2dSprite cursor;
	private float cursorTimeElapsed;
	private float cursorStateLength;
	/// <summary>
	/// Last world position of the pan gesture. Init parks it at 1000,1000, which lies beyond the
	/// widest board bounds of ±225.
	/// </summary>
	private float touchX;
	private float deltaTouchX;
	private float lastTouchX;
	private float touchY;
	/// <summary>
	/// Centre points of every 2x2 group, (stageCol - 1) * (stageRow - 1) of them, rebuilt per stage
	/// and searched by CheckMarbleSelectArea.
	/// </summary>
	private ArrayList pointAreaAr;
	/// <summary>
	/// While true, Update re-runs CheckMarbleSelectArea every idle frame, so dragging across the
	/// board moves the selection.
	/// </summary>
	private bool onScreenTouch;
	/// <summary>
	/// Set by SetMarblesID when the group crosses the board edge. Twist then plays a half-way
	/// bounce and restores every position instead of moving marbles.
	/// </summary>
	private bool isStuck;
	/// <summary>
	/// Stuck bounce phase: 1 moves outward to half the offset, 2 moves back, 0 means idle.
	/// </summary>
	private int stuckAnimationID;
	
	// Pause
	public PauseMenu _pause;

	// Tutorial
	private bool onTutorial;
	public Tutorial _tutorial;

	// Goal Strips
	public GameObject gumPrefab;
	/// <summary>
	/// Five goal strips, one per possible goal line, reused across stages.
	/// </summary>
	private ArrayList gumAr;

	// Endless Mode
	private bool endlessMode;

	/// <summary>
	/// Init must run before the stage is built, because Reset inside SetStage or SetRandomStage
	/// uses _brightness and the pools that Init creates.
	/// </summary>
	void Start () {
		base.Start();
		// Button Event
		pauseButton.OnClick += OnPauseButtonTouch;
		restartButton.OnClick += OnRestartButtonTouch;

		// Get Current Level
		currentLevel = Global.CURRENT_LEVEL;
		// SetStage matches this value against the stage id in the XML. NextStage increments it
		// before the next rebuild.
		currentStage = Global.CURRENT_STAGE;
		onScreenTouch = false;
		onTutorial = false;

		Init();
		
		// The "endless" level builds random boards. Every other level is loaded from
		// stageDesignXML.
		if (Global.CURRENT_LEVEL == "endless") {
			SetRandomStage();
		} else {
			SetStage();
		}
	}

	/// <summary>
	/// While paused, only Escape is handled, to resume. Otherwise the brightness state machine
	/// runs, and twisting, selection and the completion delay advance only in idle state 0, so
	/// input has no effect during fades.
	/// </summary>
	void Update () {
		base.Update();
		// If Pause
		if (Global.PAUSE) {
			if (Input.GetKeyDown(KeyCode.Escape))
			{
				_pause.OnResumeButtonClick();
			}
			return;
		}

		if (Input.GetKeyDown(KeyCode.Escape))
		{
			OnPauseButtonTouch();
		}

		// Animation - Brightness
		brightnessElapsed += Time.deltaTime;
		// Elapsed time is capped at brightnessLength (0.2 s), so the easing never receives a time
		// past its duration. For example, 0.25 s elapsed is passed as 0.2.
		float brightnessCurrent = Mathf.Min(brightnessLength, brightnessElapsed);

		cursorTimeElapsed += Time.deltaTime;
		float cursorCurrent = Mathf.Min(cursorStateLength, cursorTimeElapsed);

		switch (brightnessAnimationState) {
			// Fade to white after a clear. In endless mode a new random board is built behind the
			// full overlay. Otherwise the board is moved away and the clear panel is called.
			case 1:
				float alpha_1 = (float)Tweening.CubicEaseIn(brightnessCurrent, 0.0, 1.0, brightnessLength);
				_brightness.color = new Color(1, 1, 1, alpha_1);
				if (brightnessElapsed >= brightnessLength) {
					if (endlessMode) {
						_soundManager.PlaySFX("SFX_STAGE_CLEAR_1");
						SetRandomStage();

						// Reset in SetRandomStage hides the overlay, so it is shown again to fade out.
						_brightness.GetComponent<MeshRenderer>().enabled = true;
						brightnessAnimationState = 2;
						brightnessElapsed = 0;
					} else {
						brightnessAnimationState = 2;
						brightnessElapsed = 0;

						// Moves the board far out of view while the clear panel shows. State 3
						// puts it back at the origin.
						_gameSprite.localPosition = new Vector3(1000, 1000, 1000);
						// True when the move count meets the target; for example 7 moves against a
						// best of 8 passes true, and 9 passes false.
						_stageClear.Call(movesCnt <= bestCnt);

						_soundManager.PlaySFX("SFX_STAGE_CLEAR_1");
					}
				}
				break;
			// Fade back out. Clearing stageComplete here lets the idle state take input again.
			// Outside endless mode the clear panel's Play starts only after the overlay is gone.
			case 2:
				float alpha_2 = (float)Tweening.CubicEaseIn(brightnessCurrent, 1.0, -1.0, brightnessLength);
				_brightness.color = new Color(1, 1, 1, alpha_2);
				if (brightnessElapsed >= brightnessLength) {
					if (endlessMode) {
						brightnessAnimationState = 0;
						brightnessElapsed = 0;
						
						stageComplete = false;
					} else {
						brightnessAnimationState = 0;
						brightnessElapsed = 0;

						stageComplete = false;

						_stageClear.Play();
					}
				}
				break;
			// Entered from NextStage or RestartStage. Once fully white, the board is restored, the
			// clear panel is removed, and the stage is rebuilt: the same id after a restart, the
			// incremented id after NextStage, a fresh random board in endless mode.
			case 3:
				float alpha_3 = (float)Tweening.CubicEaseIn(brightnessCurrent, 0.0, 1.0, brightnessLength);
				_brightness.color = new Color(1, 1, 1, alpha_3);
				if (brightnessElapsed >= brightnessLength) {
					_gameSprite.localPosition = new Vector3(0, 0, 0);
					_stageClear.Remove();

					if (endlessMode) {
						SetRandomStage();
					} else {
						SetStage();
					}

					// Reset hides the overlay, so it is shown again for the fade-out.
					_brightness.GetComponent<MeshRenderer>().enabled = true;
					// The rebuilt board is revealed by fading the overlay out in state 4.
					brightnessAnimationState = 4;
					brightnessElapsed = 0;
				}
				break;
			case 4:
				float alpha_4 = (float)Tweening.CubicEaseIn(brightnessCurrent, 1.0, -1.0, brightnessLength);
				_brightness.color = new Color(1, 1, 1, alpha_4);
				if (brightnessElapsed >= brightnessLength) {
					brightnessAnimationState = 0;
					brightnessElapsed = 0;
				}
				break;
			default:
				// stageComplete comes from CheckComplete or TutorialComplete. After the delay the
				// overlay is enabled at alpha 0 and state 1 fades it in. Twists and selection
				// still run during the delay.
				if (stageComplete) {
					stageCompleteDelayElapsed += Time.deltaTime;
					if (stageCompleteDelayElapsed >= stageCompleteDelayLength) {
						_brightness.GetComponent<MeshRenderer>().enabled = true;
						_brightness.color = new Color(1, 1, 1, 0);
						brightnessElapsed = 0;
						brightnessAnimationState = 1;
					}
				}

				if (isTwisting) {
					Twist();
				}

				// Uses the coordinates last stored by the pan handlers.
				if (onScreenTouch) {
					CheckMarbleSelectArea(touchX, touchY);
				}
				break;
		}
	}

	/// <summary>
	/// Ignored during the clear sequence or an existing pause. The pause button's collider stays
	/// off until Resume turns it back on.
	/// </summary>
	void OnPauseButtonTouch() {
		if (stageComplete || Global.PAUSE) {
			return;
		}
		_pause.Call();
		
		pauseButton.GetComponent<BoxCollider>().enabled = false;

		Global.PAUSE = true;
	}

	/// <summary>
	/// Restart is refused during the clear sequence and while paused, so a fade already in progress
	/// is not restarted.
	/// </summary>
	void OnRestartButtonTouch() {
		if (stageComplete || Global.PAUSE) {
			return;
		}
		RestartStage();
	}

	/// <summary>
	/// Undoes OnPauseButtonTouch: turns the pause button's collider back on and clears Global.PAUSE
	/// so Update runs gameplay again.
	/// </summary>
	public void Resume() {
		pauseButton.GetComponent<BoxCollider>().enabled = true;

		Global.PAUSE = false;
	}

	/// <summary>
	/// Builds the pooled objects once, sized for a 5x5 grid with up to five goal lines. Later
	/// stages only activate and place what they need.
	/// </summary>
	void Init() {
		Transform _objectSprite = GameObject.Find("ObjectSprite").transform;
		_gameSprite = GameObject.Find("GameSprite").transform;
		_brightness = GameObject.Find("BrightnessSprite").GetComponent<tk2dSlicedSprite> ();
		brightnessLength = 0.2f;

		// Random.Range with int arguments excludes the upper bound, so the id is 1, 2 or 3. The
		// loop rerolls until it differs from the previous id.
		int tmp_id = Random.Range(1, 4);
		while (tmp_id == Global.LAST_BACKGROUND_ID) {
			tmp_id = Random.Range(1, 4);
		}
		Global.LAST_BACKGROUND_ID = tmp_id;

		// These defaults make the pool loops below create 25 marbles and 25 hints. Stage builders
		// overwrite them afterwards.
		STAGE_TYPE = ROW;
		stageRow = 5;
		stageCol = 5;

		// Placeholder goals. Reset clears goalAr before any stage fills it.
		goalAr = new ArrayList() {
			"red", "red", "red"
		};
		goalMatchedAr = new ArrayList() {
		};
		
		// Instantiate Marbles
		marbleAr = new ArrayList();
		hintAr = new ArrayList();

		gumAr = new ArrayList();

		// One marble and one colour hint per cell of the largest grid: 5 * 5 = 25 of each.
		for(int i = 0; i < stageRow; i++) {
			for(int j = 0; j < stageCol; j++) {
				GameObject tmp_obj = Instantiate(marblePrefab) as GameObject;
				tmp_obj.transform.parent = _objectSprite;
				marbleAr.Add(tmp_obj);

				GameObject tmp_obj2 = Instantiate(hintPrefab) as GameObject;
				tmp_obj2.transform.parent = _objectSprite;
				hintAr.Add(tmp_obj2);
			}
		}
		
		// Instantiate Keys
		keyAr = new ArrayList();
		Vector3 keyPosition = new Vector3();
		// Ten keys: two for each of up to five goal lines, one at each end.
		for(int j = 0; j < 5; j++) {
			for(int i = 0; i < 2; i++) {
				GameObject tmp_obj = Instantiate(keyPrefab) as GameObject;
				tmp_obj.transform.position = keyPosition;
				tmp_obj.transform.parent = _objectSprite;
				keyAr.Add(tmp_obj);
			}
		}
		
		// Instantiate Snow
		for (int i = 0; i < 50; i++) {
			Snow tmp_snow = Instantiate(snowPrefab) as Snow;
			tmp_snow.transform.parent = _objectSprite;
			tmp_snow.Init(540, 960, 0.7f);
		}

		// Instantiate Goal Strips
		for (int i = 0; i < 5; i++) {
			GameObject tmp_gum = Instantiate(gumPrefab) as GameObject;
			gumAr.Add(tmp_gum);
		}
		
		// Instantiate Disc
		_disc = (GameObject)Instantiate(Resources.Load("Prefabs/objects/Disc"));
		_disc.transform.parent = _objectSprite;
		
		// Clear Stage Complete
		_stageClear.Remove();
		
		touchX = 1000f;
		touchY = 1000f;

		deltaTouchX = 0f;
		lastTouchX = 0f;
		cursorTimeElapsed = 0f;
		cursorStateLength = 0.1f;

		pointAreaAr = new ArrayList();
		
		// Touch Event
		isTwisting = false;

		// Clears any pause flag carried over in the global state, since Update returns early while
		// it is set.
		Global.PAUSE = false;
	}
	
	/// <summary>
	/// Moves the group by _twistPower along fixed axes: the first marble right, the second down,
	/// the third up, the fourth left. Once the first marble's x leaves the span from
	/// selectedMarbleXPos to 60 units beyond it, all four snap to their start or destination
	/// values. All four marbles must be set.
	/// </summary>
	public void OnMarbleTwist(float _twistPower) {
		Vector3 moveVector = firstMarble.transform.position;
		Vector3 moveVector2 = secondMarble.transform.position;
		Vector3 moveVector3 = thirdMarble.transform.position;
		Vector3 moveVector4 = fourthMarble.transform.position;
		moveVector.x += _twistPower;
		moveVector2.y -= _twistPower;
		moveVector3.y += _twistPower;
		moveVector4.x -= _twistPower;
		
		if (moveVector.x <= selectedMarbleXPos) {
			moveVector.x = firstMarble.startX;
			moveVector2.y = secondMarble.startY;
			moveVector3.y = thirdMarble.startY;
			moveVector4.x = fourthMarble.startX;
		} else if (moveVector.x >= selectedMarbleXPos + 60f) {
			moveVector.x = firstMarble.destinationX;
			moveVector2.y = secondMarble.destinationY;
			moveVector3.y = thirdMarble.destinationY;
			moveVector4.x = fourthMarble.destinationX;
		}
		firstMarble.transform.position = moveVector;
		secondMarble.transform.position = moveVector2;
		thirdMarble.transform.position = moveVector3;
		fourthMarble.transform.position = moveVector4;
	}
	
	/// <summary>
	/// Ignored while a twist is animating. In the tutorial only one cell is accepted: (0,1) in step
	/// 3 and (1,1) in step 5. Any other cell leaves the selection unchanged.
	/// </summary>
	public void OnMarbleSelect(int _col, int _row) {
		if (isTwisting) {
			return;
		}

		if (onTutorial) {
			if (_tutorial.tutorialID == 3) {
				if (_col == 0 && _row == 1) {
					_soundManager.PlaySFX("SFX_MARBLE_SELECT");
					firstMarble = FindMarble(_col, _row);
				}
			} else if (_tutorial.tutorialID == 5) {
				if (_col == 1 && _row == 1) {
					_soundManager.PlaySFX("SFX_MARBLE_SELECT");
					firstMarble = FindMarble(_col, _row);
				}
			}
		} else {
			_soundManager.PlaySFX("SFX_MARBLE_SELECT");
			// FindMarble returns null for a cell that no marble holds, which leaves nothing
			// selected.
			firstMarble = FindMarble(_col, _row);
		}
	}
	
	/*
	 * Twisting Marbles
	 */
	public void OnMarbleRelease(string _direction) {
		// Starts a twist for a swipe direction. A swipe during a twist, or with no selected
		// marble, does nothing.
		if (isTwisting) {
			return;
		}
		
		if (firstMarble == null) {
			return;
		}

		// Tutorial steps accept one direction each: UP_RIGHT in step 3 and DOWN_LEFT in step 5.
		// Any other swipe is ignored and the selection is kept.
		if (onTutorial) {
			if (_tutorial.tutorialID == 3) {
				if (_direction == "UP_RIGHT") {
					// SetMarblesID must run first, because SaveMarblePosition stores offsets only
					// for the neighbours it picked.
					SetMarblesID(_direction);
					SaveMarblePosition(_direction);
					
					// Start Twisting
					isTwisting = true;
					timeElapsed = 0;
					stateLength = 0.2f;
					_disc.GetComponent<Disc>().Rotate();

					// A stuck twist does not add a move. The label is refreshed either way.
					if (!isStuck) {
						movesCnt++;
					}
					movesText.text = movesCnt.ToString();
					_soundManager.PlaySFX("SFX_MARBLE_SPIN");

					// Tells the tutorial that the required spin was made.
					_tutorial.SpinTutorialComplete();

					Debug.Log("IS IT HERE?");
				}
			} else if (_tutorial.tutorialID == 5) {
				if (_direction == "DOWN_LEFT") {
					SetMarblesID(_direction);
					SaveMarblePosition(_direction);
					
					// Start Twisting
					isTwisting = true;
					timeElapsed = 0;
					stateLength = 0.2f;
					_disc.GetComponent<Disc>().Rotate();

					if (!isStuck) {
						movesCnt++;
					}
					movesText.text = movesCnt.ToString();
					_soundManager.PlaySFX("SFX_MARBLE_SPIN");

					_tutorial.SpinTutorialComplete();
				}
			}
		} else {
			SetMarblesID(_direction);
			SaveMarblePosition(_direction);
			
			// Start Twisting
			isTwisting = true;
			timeElapsed = 0;
			stateLength = 0.2f;
			_disc.GetComponent<Disc>().Rotate();

			if (!isStuck) {
				movesCnt++;
			}
			movesText.text = movesCnt.ToString();
			_soundManager.PlaySFX("SFX_MARBLE_SPIN");
		}
	}

    /// <summary>
    /// 게임맵의 칸을 이동시킴
    /// </summary>
	private void SetMarblesID(string _direction) {
		// Picks the 2x2 group relative to firstMarble for the direction. If the group would cross
		// an edge, only the neighbour still on the board is looked up and isStuck is set. Fields
		// not assigned keep their earlier values, which are null after TwistingComplete, a stuck
		// roll-back or Reset. Example: in a 5x5 grid, firstMarble at col 4, row 2 with RIGHT_DOWN
		// finds only thirdMarble at (4,3) and is stuck.
		int tempCol = firstMarble.col;
		int tempRow = firstMarble.row;

		switch (_direction) {
			// The first part of each direction name sets which neighbour is secondMarble and the
			// second part sets thirdMarble; fourthMarble is the diagonal.
			case "RIGHT_DOWN" :
				if (tempCol >= (stageCol - 1)) {
					thirdMarble = FindMarble(tempCol, tempRow + 1);
					isStuck = true;
				} else if (tempRow >= (stageRow - 1)) {
					secondMarble = FindMarble(tempCol + 1, tempRow);
					isStuck = true;
				} else {
					secondMarble = FindMarble(tempCol + 1, tempRow);
					thirdMarble = FindMarble(tempCol, tempRow + 1);
					fourthMarble = FindMarble(tempCol + 1, tempRow + 1);
				}
				break;
			case "RIGHT_UP" :
				if (tempCol >= (stageCol - 1)) {
					thirdMarble = FindMarble(tempCol, tempRow - 1);
					isStuck = true;
				} else if (tempRow <= 0) {
					secondMarble = FindMarble(tempCol + 1, tempRow);
					isStuck = true;
				} else {
					secondMarble = FindMarble(tempCol + 1, tempRow);
					thirdMarble = FindMarble(tempCol, tempRow - 1);
					fourthMarble = FindMarble(tempCol + 1, tempRow - 1);
				}
				break;
			case "LEFT_DOWN" :
				if (tempCol <= 0) {
					thirdMarble = FindMarble(tempCol, tempRow + 1);
					isStuck = true;
				} else if (tempRow >= (stageRow - 1)) {
					secondMarble = FindMarble(tempCol - 1, tempRow);
					isStuck = true;
				} else  {
					secondMarble = FindMarble(tempCol - 1, tempRow);
					thirdMarble = FindMarble(tempCol, tempRow + 1);
					fourthMarble = FindMarble(tempCol - 1, tempRow + 1);
				}
				break;
			case "LEFT_UP" :
				if (tempCol <= 0) {
					thirdMarble = FindMarble(tempCol, tempRow - 1);
					isStuck = true;
				} else if (tempRow <= 0) {
					secondMarble = FindMarble(tempCol - 1, tempRow);
					isStuck = true;
				} else  {
					secondMarble = FindMarble(tempCol - 1, tempRow);
					thirdMarble = FindMarble(tempCol, tempRow - 1);
					fourthMarble = FindMarble(tempCol - 1, tempRow - 1);
				}
				break;
			case "UP_RIGHT" :
				if (tempRow <= 0) {
					thirdMarble = FindMarble(tempCol + 1, tempRow);
					isStuck = true;
				} else if (tempCol >= (stageCol - 1)) {
					secondMarble = FindMarble(tempCol, tempRow - 1);
					isStuck = true;
				} else  {
					secondMarble = FindMarble(tempCol, tempRow - 1);
					thirdMarble = FindMarble(tempCol + 1, tempRow);
					fourthMarble = FindMarble(tempCol + 1, tempRow - 1);
				}
				break;
			case "UP_LEFT" :
				if (tempRow <= 0) {
					thirdMarble = FindMarble(tempCol - 1, tempRow);
					isStuck = true;
				} else if (tempCol <= 0) {
					secondMarble = FindMarble(tempCol, tempRow - 1);
					isStuck = true;
				} else {
					secondMarble = FindMarble(tempCol, tempRow - 1);
					thirdMarble = FindMarble(tempCol - 1, tempRow);
					fourthMarble = FindMarble(tempCol - 1, tempRow - 1);
				}
				break;
			case "DOWN_RIGHT" :
				if (tempRow >= (stageRow - 1)) {
					thirdMarble = FindMarble(tempCol + 1, tempRow);
					isStuck = true;
				} else if (tempCol >= (stageCol - 1)) {
					secondMarble = FindMarble(tempCol, tempRow + 1);
					isStuck = true;
				} else  {
					secondMarble = FindMarble(tempCol, tempRow + 1);
					thirdMarble = FindMarble(tempCol + 1, tempRow);
					fourthMarble = FindMarble(tempCol + 1, tempRow + 1);
				}
				break;
			case "DOWN_LEFT" :
				if (tempRow >= (stageRow - 1)) {
					thirdMarble = FindMarble(tempCol - 1, tempRow);
					isStuck = true;
				} else if (tempCol <= 0) {
					secondMarble = FindMarble(tempCol, tempRow + 1);
					isStuck = true;
				} else {
					secondMarble = FindMarble(tempCol, tempRow + 1);
					thirdMarble = FindMarble(tempCol - 1, tempRow);
					fourthMarble = FindMarble(tempCol - 1, tempRow + 1);
				}
				break;
		}

		// Phase 1 makes Twist play the outward half of the bounce.
		if (isStuck) {
			stuckAnimationID = 1;
		}
	}
	
	/// <summary>
	/// Stores each marble's current position in fromX and fromY, and a one-cell offset rather than
	/// an absolute target in destinationX and destinationY. For RIGHT_DOWN, the first marble goes
	/// +75 x, the second -75 y, the fourth -75 x and the third +75 y, so the group turns clockwise
	/// on screen. Null neighbours of a stuck group are skipped.
	/// </summary>
	public void SaveMarblePosition(string _direction) {
		switch (_direction) {
			case "RIGHT_DOWN" :
				if (firstMarble != null) {
					firstMarble.fromX = firstMarble.transform.position.x;
					firstMarble.destinationX = MARBLE_WIDTH;
					firstMarble.fromY = firstMarble.transform.position.y;
					firstMarble.destinationY = 0f;
				}
				if (secondMarble != null) {
					secondMarble.fromX = secondMarble.transform.position.x;
					secondMarble.destinationX = 0f;
					secondMarble.fromY = secondMarble.transform.position.y;
					secondMarble.destinationY = -(MARBLE_WIDTH);
				}
				
				if (thirdMarble != null) {
					thirdMarble.fromX = thirdMarble.transform.position.x;
					thirdMarble.destinationX = 0f;
					thirdMarble.fromY = thirdMarble.transform.position.y;
					thirdMarble.destinationY = MARBLE_WIDTH;
				}
				if (fourthMarble != null) {
					fourthMarble.fromX = fourthMarble.transform.position.x;
					fourthMarble.destinationX = -(MARBLE_WIDTH);
					fourthMarble.fromY = fourthMarble.transform.position.y;
					fourthMarble.destinationY = 0f;
				}
				break;
			
			case "RIGHT_UP" :
				if (firstMarble != null) {
					firstMarble.fromX = firstMarble.transform.position.x;
					firstMarble.destinationX = MARBLE_WIDTH;
					firstMarble.fromY = firstMarble.transform.position.y;
					firstMarble.destinationY = 0f;
				}
				if (secondMarble != null) {
					secondMarble.fromX = secondMarble.transform.position.x;
					secondMarble.destinationX = 0f;
					secondMarble.fromY = secondMarble.transform.position.y;
					secondMarble.destinationY = MARBLE_WIDTH;
				}
				
				if (thirdMarble != null) {
					thirdMarble.fromX = thirdMarble.transform.position.x;
					thirdMarble.destinationX = 0f;
					thirdMarble.fromY = thirdMarble.transform.position.y;
					thirdMarble.destinationY = -(MARBLE_WIDTH);
				}
				if (fourthMarble != null) {
					fourthMarble.fromX = fourthMarble.transform.position.x;
					fourthMarble.destinationX = -(MARBLE_WIDTH);
					fourthMarble.fromY = fourthMarble.transform.position.y;
					fourthMarble.destinationY = 0f;
				}
				break;
			case "LEFT_DOWN" :
				if (firstMarble != null) {
					firstMarble.fromX = firstMarble.transform.position.x;
					firstMarble.destinationX = -(MARBLE_WIDTH);
					firstMarble.fromY = firstMarble.transform.position.y;
					firstMarble.destinationY = 0f;
				}
				if (secondMarble != null) {
					secondMarble.fromX = secondMarble.transform.position.x;
					secondMarble.destinationX = 0f;
					secondMarble.fromY = secondMarble.transform.position.y;
					secondMarble.destinationY = -(MARBLE_WIDTH);
				}
				
				if (thirdMarble != null) {
					thirdMarble.fromX = thirdMarble.transform.position.x;
					thirdMarble.destinationX = 0f;
					thirdMarble.fromY = thirdMarble.transform.position.y;
					thirdMarble.destinationY = MARBLE_WIDTH;
				}
				if (fourthMarble != null) {
					fourthMarble.fromX = fourthMarble.transform.position.x;
					fourthMarble.destinationX = (MARBLE_WIDTH);
					fourthMarble.fromY = fourthMarble.transform.position.y;
					fourthMarble.destinationY = 0f;
				}
				break;
			case "LEFT_UP" :
				if (firstMarble != null) {
					firstMarble.fromX = firstMarble.transform.position.x;
					firstMarble.destinationX = -(MARBLE_WIDTH);
					firstMarble.fromY = firstMarble.transform.position.y;
					firstMarble.destinationY = 0f;
				}
				if (secondMarble != null) {
					secondMarble.fromX = secondMarble.transform.position.x;
					secondMarble.destinationX = 0f;
					secondMarble.fromY = secondMarble.transform.position.y;
					secondMarble.destinationY = MARBLE_WIDTH;
				}
				
				if (thirdMarble != null) {
					thirdMarble.fromX = thirdMarble.transform.position.x;
					thirdMarble.destinationX = 0f;
					thirdMarble.fromY = thirdMarble.transform.position.y;
					thirdMarble.destinationY = -(MARBLE_WIDTH);
				}
				if (fourthMarble != null) {
					fourthMarble.fromX = fourthMarble.transform.position.x;
					fourthMarble.destinationX = (MARBLE_WIDTH);
					fourthMarble.fromY = fourthMarble.transform.position.y;
					fourthMarble.destinationY = 0f;
				}
				break;
			
			case "UP_RIGHT" :
				if (firstMarble != null) {
					firstMarble.fromX = firstMarble.transform.position.x;
					firstMarble.destinationX = 0f;
					firstMarble.fromY = firstMarble.transform.position.y;
					firstMarble.destinationY = MARBLE_WIDTH;
				}
				if (secondMarble != null) {
					secondMarble.fromX = secondMarble.transform.position.x;
					secondMarble.destinationX = MARBLE_WIDTH;
					secondMarble.fromY = secondMarble.transform.position.y;
					secondMarble.destinationY = 0f;
				}
				
				if (thirdMarble != null) {
					thirdMarble.fromX = thirdMarble.transform.position.x;
					thirdMarble.destinationX = -(MARBLE_WIDTH);
					thirdMarble.fromY = thirdMarble.transform.position.y;
					thirdMarble.destinationY = 0f;
				}
				if (fourthMarble != null) {
					fourthMarble.fromX = fourthMarble.transform.position.x;
					fourthMarble.destinationX = 0f;
					fourthMarble.fromY = fourthMarble.transform.position.y;
					fourthMarble.destinationY = -(MARBLE_WIDTH);
				}
				break;
			case "UP_LEFT" :
				if (firstMarble != null) {
					firstMarble.fromX = firstMarble.transform.position.x;
					firstMarble.destinationX = 0f;
					firstMarble.fromY = firstMarble.transform.position.y;
					firstMarble.destinationY = MARBLE_WIDTH;
				}
				if (secondMarble != null) {
					secondMarble.fromX = secondMarble.transform.position.x;
					secondMarble.destinationX = -(MARBLE_WIDTH);
					secondMarble.fromY = secondMarble.transform.position.y;
					secondMarble.destinationY = 0f;
				}
				
				if (thirdMarble != null) {
					thirdMarble.fromX = thirdMarble.transform.position.x;
					thirdMarble.destinationX = MARBLE_WIDTH;
					thirdMarble.fromY = thirdMarble.transform.position.y;
					thirdMarble.destinationY = 0f;
				}
				if (fourthMarble != null) {
					fourthMarble.fromX = fourthMarble.transform.position.x;
					fourthMarble.destinationX = 0f;
					fourthMarble.fromY = fourthMarble.transform.position.y;
					fourthMarble.destinationY = -(MARBLE_WIDTH);
				}
				break;
			case "DOWN_RIGHT" :
				if (firstMarble != null) {
					firstMarble.fromX = firstMarble.transform.position.x;
					firstMarble.destinationX = 0f;
					firstMarble.fromY = firstMarble.transform.position.y;
					firstMarble.destinationY = -(MARBLE_WIDTH);
				}
				if (secondMarble != null) {
					secondMarble.fromX = secondMarble.transform.position.x;
					secondMarble.destinationX = MARBLE_WIDTH;
					secondMarble.fromY = secondMarble.transform.position.y;
					secondMarble.destinationY = 0f;
				}
				
				if (thirdMarble != null) {
					thirdMarble.fromX = thirdMarble.transform.position.x;
					thirdMarble.destinationX = -(MARBLE_WIDTH);
					thirdMarble.fromY = thirdMarble.transform.position.y;
					thirdMarble.destinationY = 0f;
				}
				if (fourthMarble != null) {
					fourthMarble.fromX = fourthMarble.transform.position.x;
					fourthMarble.destinationX = 0f;
					fourthMarble.fromY = fourthMarble.transform.position.y;
					fourthMarble.destinationY = MARBLE_WIDTH;
				}
				break;
			case "DOWN_LEFT" :
				if (firstMarble != null) {
					firstMarble.fromX = firstMarble.transform.position.x;
					firstMarble.destinationX = 0f;
					firstMarble.fromY = firstMarble.transform.position.y;
					firstMarble.destinationY = -(MARBLE_WIDTH);
				}
				if (secondMarble != null) {
					secondMarble.fromX = secondMarble.transform.position.x;
					secondMarble.destinationX = -(MARBLE_WIDTH);
					secondMarble.fromY = secondMarble.transform.position.y;
					secondMarble.destinationY = 0f;
				}
				
				if (thirdMarble != null) {
					thirdMarble.fromX = thirdMarble.transform.position.x;
					thirdMarble.destinationX = MARBLE_WIDTH;
					thirdMarble.fromY = thirdMarble.transform.position.y;
					thirdMarble.destinationY = 0f;
				}
				if (fourthMarble != null) {
					fourthMarble.fromX = fourthMarble.transform.position.x;
					fourthMarble.destinationX = 0f;
					fourthMarble.fromY = fourthMarble.transform.position.y;
					fourthMarble.destinationY = MARBLE_WIDTH;
				}
				break;
		}

		// Place Disc
		float disc_x = firstMarble.transform.position.x + (MARBLE_WIDTH / 2);
		float disc_y = firstMarble.transform.position.y - (MARBLE_WIDTH / 2);
		_disc.gameObject.transform.localPosition = new Vector3(disc_x, disc_y);
		
		_disc.GetComponent<Disc>().Call(disc_x, disc_y);
	}
	
	/// <summary>
	/// Linear scan over every marble. If no marble matches, null is returned.
	/// </summary>
	Marble FindMarble(int _col, int _row) {
		// Scans the whole pool in order, so each call costs up to 25 component lookups. CheckGoal
		// and the hint check call it once per cell.
		Marble result = null;
		foreach(GameObject _marble in marbleAr) {
			result = _marble.GetComponent<Marble>();
			if (result.row == _row && result.col == _col) {
				return result;
			}
		}
		return null;
	}

	/// <summary>
	/// Called from Update each frame while isTwisting. A normal twist tweens each marble from its
	/// from position by its offset over stateLength, then calls TwistingComplete. A stuck twist
	/// runs two phases of stateLength / 2 (0.1 s), then restores the from positions without
	/// changing grid coordinates or checking goals.
	/// </summary>
	void Twist() {
		timeElapsed += Time.deltaTime;
		// Capping the time at stateLength means the last frame passes the full duration to the
		// tween rather than a larger value.
		float current = Mathf.Min(timeElapsed, stateLength);

		// The normal path uses all four marbles. SetMarblesID fills them whenever isStuck stays
		// false.
		if (!isStuck) {
			// First Marble Twist
			float x1 = (float)Tweening.Linear(current, firstMarble.fromX, firstMarble.destinationX, stateLength);
			float y1 = (float)Tweening.Linear(current, firstMarble.fromY, firstMarble.destinationY, stateLength);
			firstMarble.transform.position = new Vector3(x1, y1);
			
			// Second Marble Twist
			float x2 = (float)Tweening.Linear(current, secondMarble.fromX, secondMarble.destinationX, stateLength);
			float y2 = (float)Tweening.Linear(current, secondMarble.fromY, secondMarble.destinationY, stateLength);
			secondMarble.transform.position = new Vector3(x2, y2);
			
			// Third Marble Twist
			float x3 = (float)Tweening.Linear(current, thirdMarble.fromX, thirdMarble.destinationX, stateLength);
			float y3 = (float)Tweening.Linear(current, thirdMarble.fromY, thirdMarble.destinationY, stateLength);
			thirdMarble.transform.position = new Vector3(x3, y3);
			
			// Fourth Marble Twist
			float x4 = (float)Tweening.Linear(current, fourthMarble.fromX, fourthMarble.destinationX, stateLength);
			float y4 = (float)Tweening.Linear(current, fourthMarble.fromY, fourthMarble.destinationY, stateLength);
			fourthMarble.transform.position = new Vector3(x4, y4);
			
			if (timeElapsed >= stateLength) {
				TwistingComplete();
			}
		} else {
			switch (stuckAnimationID) {
				case 1:
					if (firstMarble != null) {
						// Phase 1 covers half the offset in half the time. For example, an offset
						// of +75 moves a marble 37.5 units outward over 0.1 s.
						float x1 = (float)Tweening.Linear(current, firstMarble.fromX, firstMarble.destinationX / 2, stateLength / 2);
						float y1 = (float)Tweening.Linear(current, firstMarble.fromY, firstMarble.destinationY / 2, stateLength / 2);
						firstMarble.transform.position = new Vector3(x1, y1);
					}
					
					if (secondMarble != null) {
						float x2 = (float)Tweening.Linear(current, secondMarble.fromX, secondMarble.destinationX / 2, stateLength / 2);
						float y2 = (float)Tweening.Linear(current, secondMarble.fromY, secondMarble.destinationY / 2, stateLength / 2);
						secondMarble.transform.position = new Vector3(x2, y2);
					}
					
					if (thirdMarble != null) {
						float x3 = (float)Tweening.Linear(current, thirdMarble.fromX, thirdMarble.destinationX / 2, stateLength / 2);
						float y3 = (float)Tweening.Linear(current, thirdMarble.fromY, thirdMarble.destinationY / 2, stateLength / 2);
						thirdMarble.transform.position = new Vector3(x3, y3);
					}
					
					if (fourthMarble != null) {
						float x4 = (float)Tweening.Linear(current, fourthMarble.fromX, fourthMarble.destinationX / 2, stateLength / 2);
						float y4 = (float)Tweening.Linear(current, fourthMarble.fromY, fourthMarble.destinationY / 2, stateLength / 2);
						fourthMarble.transform.position = new Vector3(x4, y4);
					}
					
					// Switches to the return phase and restarts the timer, so phase 2 also
					// measures from 0.
					if (current >= stateLength / 2) {
						stuckAnimationID = 2;
						timeElapsed = 0;
					}
					break;
				case 2:
					if (firstMarble != null) {
						// Starts at the half-way point (from plus half the offset) and applies
						// minus half the offset, ending back at from.
						float x1 = (float)Tweening.Linear(current, firstMarble.fromX + firstMarble.destinationX / 2, -firstMarble.destinationX / 2, stateLength / 2);
						float y1 = (float)Tweening.Linear(current, firstMarble.fromY + firstMarble.destinationY / 2, -firstMarble.destinationY / 2, stateLength / 2);
						firstMarble.transform.position = new Vector3(x1, y1);
					}
					
					if (secondMarble != null) {
						float x2 = (float)Tweening.Linear(current, secondMarble.fromX + secondMarble.destinationX / 2, -secondMarble.destinationX / 2, stateLength / 2);
						float y2 = (float)Tweening.Linear(current, secondMarble.fromY + secondMarble.destinationY / 2, -secondMarble.destinationY / 2, stateLength / 2);
						secondMarble.transform.position = new Vector3(x2, y2);
					}
					
					if (thirdMarble != null) {
						float x3 = (float)Tweening.Linear(current, thirdMarble.fromX + thirdMarble.destinationX / 2, -thirdMarble.destinationX / 2, stateLength / 2);
						float y3 = (float)Tweening.Linear(current, thirdMarble.fromY + thirdMarble.destinationY / 2, -thirdMarble.destinationY / 2, stateLength / 2);
						thirdMarble.transform.position = new Vector3(x3, y3);
					}
					
					if (fourthMarble != null) {
						float x4 = (float)Tweening.Linear(current, fourthMarble.fromX + fourthMarble.destinationX / 2, -fourthMarble.destinationX / 2, stateLength / 2);
						float y4 = (float)Tweening.Linear(current, fourthMarble.fromY + fourthMarble.destinationY / 2, -fourthMarble.destinationY / 2, stateLength / 2);
						fourthMarble.transform.position = new Vector3(x4, y4);
					}
					
					// Snaps each marble exactly to its saved from position, then releases the
					// group and ends the twist. The move counter and goal state stay unchanged.
					if (current >= stateLength / 2) {
						// Roll Back
						if (firstMarble != null) {
							firstMarble.transform.position = new Vector3(firstMarble.fromX, firstMarble.fromY);
						}
						
						if (secondMarble != null) {
							secondMarble.transform.position = new Vector3(secondMarble.fromX, secondMarble.fromY);
						}
						
						if (thirdMarble != null) {
							thirdMarble.transform.position = new Vector3(thirdMarble.fromX, thirdMarble.fromY);
						}
						
						if (fourthMarble != null) {
							fourthMarble.transform.position = new Vector3(fourthMarble.fromX, fourthMarble.fromY);
						}

						stuckAnimationID = 0;
						timeElapsed = 0;
						firstMarble = null;
						secondMarble = null;
						thirdMarble = null;
						fourthMarble = null;

						isTwisting = false;
						sfx_playing = false;
						isStuck = false;
						timeElapsed = 0;
					}
					break;
			}
		}
	}
	
	/// <summary>
	/// Derives each marble's new cell from its offset. +75 in x adds one column. -75 in y adds one
	/// row, because rows grow downward on screen. RoundToInt absorbs float error, so 75 / 75 = 1
	/// even if slightly off. startX and startY become the new resting position.
	/// </summary>
	void TwistingComplete() {
		firstMarble.startX = firstMarble.gameObject.transform.position.x;
		firstMarble.startY = firstMarble.gameObject.transform.position.y;
		
		firstMarble.col = Mathf.RoundToInt(firstMarble.col + firstMarble.destinationX / MARBLE_WIDTH);
		firstMarble.row = Mathf.RoundToInt(firstMarble.row - firstMarble.destinationY / MARBLE_WIDTH);
		Debug.Log("1st COL : " + firstMarble.col);
		Debug.Log("1st ROW : " + firstMarble.row);
		
		secondMarble.startX = secondMarble.gameObject.transform.position.x;
		secondMarble.startY = secondMarble.gameObject.transform.position.y;
		secondMarble.col = Mathf.RoundToInt(secondMarble.col + secondMarble.destinationX / MARBLE_WIDTH);
		secondMarble.row = Mathf.RoundToInt(secondMarble.row - secondMarble.destinationY / MARBLE_WIDTH);
		Debug.Log("2nd COL : " + secondMarble.col);
		Debug.Log("2nd ROW : " + secondMarble.row);
		
		thirdMarble.startX = thirdMarble.gameObject.transform.position.x;
		thirdMarble.startY = thirdMarble.gameObject.transform.position.y;
		thirdMarble.col = Mathf.RoundToInt(thirdMarble.col + thirdMarble.destinationX / MARBLE_WIDTH);
		thirdMarble.row = Mathf.RoundToInt(thirdMarble.row - thirdMarble.destinationY / MARBLE_WIDTH);
		Debug.Log("3rd COL : " + thirdMarble.col);
		Debug.Log("3rd ROW : " + thirdMarble.row);
		
		fourthMarble.startX = fourthMarble.gameObject.transform.position.x;
		fourthMarble.startY = fourthMarble.gameObject.transform.position.y;
		fourthMarble.col = Mathf.RoundToInt(fourthMarble.col + fourthMarble.destinationX / MARBLE_WIDTH);
		fourthMarble.row = Mathf.RoundToInt(fourthMarble.row - fourthMarble.destinationY / MARBLE_WIDTH);
		Debug.Log("4th COL : " + fourthMarble.col);
		Debug.Log("4th ROW : " + fourthMarble.row);
		
		// With the group cleared, the next swipe needs a fresh selection.
		firstMarble = null;
		secondMarble = null;
		thirdMarble = null;
		fourthMarble = null;
		
		// Grid coordinates must already be updated here, because both checks locate marbles by col
		// and row through FindMarble. isTwisting is cleared only after the checks.
		CheckColorHintMatch();
		CheckGoal();
		
		isTwisting = false;
		sfx_playing = false;
		isStuck = false;
		stuckAnimationID = 0;
		timeElapsed = 0;
	}

	/// <summary>
	/// Sets the whole group from the button's cell: the marble itself, the one to its right, the
	/// one below, and the diagonal. It starts no twist. The sender must be a TapGesture on an
	/// object with a RotateButton.
	/// </summary>
	void OnRotateButtonClick(object sender, System.EventArgs eventArgs) {
		if (isTwisting) {
			return;
		}

		var button = sender as TapGesture;
		RotateButton targetBtn = button.gameObject.GetComponent<RotateButton>();

		// Mark based on first marble
		firstMarble = FindMarble(targetBtn.col, targetBtn.row);
		secondMarble = FindMarble(targetBtn.col + 1, targetBtn.row);
		thirdMarble = FindMarble(targetBtn.col, targetBtn.row + 1);
		fourthMarble = FindMarble(targetBtn.col + 1, targetBtn.row + 1);
	}
	
	/// <summary>
	/// Goal index g applies to column g in COL stages and to row g in ROW stages. A line newly
	/// filled with its goal colour is added to goalMatchedAr, shines and plays the match sound. A
	/// line no longer filled loses its entry. When the entry count reaches the goal count,
	/// CheckComplete ends the stage. Example: with ROW goals red, blue, yellow, red and yellow
	/// already matched, and row 1 now all blue, the count reaches 3.
	/// </summary>
	void CheckGoal() {
		int goalLength = goalAr.Count;
		int goalMatchedLength = goalMatchedAr.Count;
		
		int sameCnt;
		int matchCnt = 0	;
		bool isMatchedGoal = false;
		
		string goalString;
		
		for (int goal = 0; goal < goalLength; goal++) {
			goalString = (string)goalAr[goal];
			sameCnt = 0;
			goalMatchedLength = goalMatchedAr.Count;

			// Assumed new until the same colour string is found in goalMatchedAr. Matching is by
			// colour string, so two lines with the same goal colour would share one entry.
			isMatchedGoal = true;
			
			switch (STAGE_TYPE) {
				case COL :
					for (int i = 0; i < stageRow; i++) {
						goalMatchedLength = goalMatchedAr.Count;

						if (FindMarble(goal, i).color == goalString) {
							sameCnt++;
						}
					}
					
					// Every marble in the column must have the goal colour, for example 4 of 4 in
					// a four-row stage.
					if (sameCnt >= stageRow) {
						matchCnt++;
						for (int mc = 0; mc < goalMatchedLength; mc++) {
							if (goalString == (string)goalMatchedAr[mc]) {
								isMatchedGoal = false;
							}
						}
						
						if (isMatchedGoal) {
							goalMatchedAr.Add(goalString);
							// CheckComplete returns true only in the tutorial, where the per-line
							// shine and sound are skipped after all marbles have shone. In normal
							// play it returns false and the loop continues with the remaining
							// goals.
							if (CheckComplete(goalMatchedAr.Count)) {
								return;
							}

							// Marble Shine
							for (int i = 0; i < stageRow; i++) {
								FindMarble(goal, i).Brightness();
							}
							
							if (!sfx_playing) {
								_soundManager.PlaySFX("SFX_MARBLE_MATCH");
								sfx_playing = true;
							}
						}
					} else {
						// A line broken by this twist is removed, so completion needs every line
						// matched at the same time. Only the first matching entry is removed.
						for (int j = 0; j < goalMatchedLength; j++) {
							if (goalString == (string)goalMatchedAr[j]) {
								goalMatchedAr.RemoveAt(j);
								break;
							}
						}
					}
					break;
				case ROW :
					for (int i = 0; i < stageCol; i++) {
						if (FindMarble(i, goal).color == goalString) {
							sameCnt++;
						}
					}
					
					// Every marble in the row must have the goal colour.
					if (sameCnt >= stageCol) {
						matchCnt++;

						goalMatchedLength = goalMatchedAr.Count;
						for (int mc = 0; mc < goalMatchedLength; mc++) {
							if (goalString == (string)goalMatchedAr[mc]) {
								isMatchedGoal = false;
							}
						}
						
						if (isMatchedGoal) {
							goalMatchedAr.Add(goalString);
							if (CheckComplete(goalMatchedAr.Count)) {
								return;
							}

							// Marble Shine
							for (int i = 0; i < stageCol; i++) {
								FindMarble(i, goal).Brightness();
							}
							
							if (!sfx_playing) {
								_soundManager.PlaySFX("SFX_MARBLE_MATCH");
								sfx_playing = true;
							}
						}
					} else {
						for (int j = 0; j < goalMatchedLength; j++) {
							if (goalString == (string)goalMatchedAr[j]) {
								goalMatchedAr.RemoveAt(j);
								break;
							}
						}
					}
					break;
			}
		}
	}
	
	
	/// <summary>
	/// Gives each hint the current colour of one cell. Hints are taken in pool order, row by row
	/// for ROW stages and column by column for COL stages, so a hint's index stays tied to the same
	/// cell through a stage.
	/// </summary>
	void CheckColorHintMatch() {
		int hintIndex = 0;
		GameObject hintObj;
		Marble tmpMarble;
		for (int i = 0; i < (STAGE_TYPE == ROW ? stageRow : stageCol); i++) {
			for (int j = 0; j < (STAGE_TYPE == ROW ? stageCol : stageRow); j++) {
				hintObj = hintAr[hintIndex] as GameObject;
				if (STAGE_TYPE == ROW) {
					tmpMarble = FindMarble(j, i);
				} else {
					tmpMarble = FindMarble(i, j);
				}
				hintObj.GetComponent<ColorHint>().CheckMatch(tmpMarble.color);
				hintIndex++;
			}
		}
	}
	
	/// <summary>
	/// When every goal is matched, all marbles shine. In the tutorial it returns true and leaves
	/// the finish to TutorialComplete. Otherwise it sets stageComplete with a 1-second delay, which
	/// Update turns into the white fade, and returns false.
	/// </summary>
	bool CheckComplete(int complete_cnt) {
		if (complete_cnt >= goalAr.Count) {
			AllMarblesShine();

			if (onTutorial) {
				return true;
			}

			stageComplete = true;
			stageCompleteDelayElapsed = 0;
			stageCompleteDelayLength = 1;
			
			if (!sfx_playing) {
				_soundManager.PlaySFX("SFX_MARBLE_MATCH");
				sfx_playing = true;
			}
		}

		return false;
	}
	
	/// <summary>
	/// Lights every cell of the active grid by looking up each column and row pair.
	/// </summary>
	void AllMarblesShine() {
		for(int i = 0; i < stageCol; i++) {
			for(int j = 0; j < stageRow; j++) {
				FindMarble(i, j).Brightness();
			}
		}
	}
	
	/// <summary>
	/// Builds a stage from the XML. It finds the &lt;stage&gt; whose level and id match, reads the
	/// size, target moves and type, then places the marbles from puzzle/color in column order, and
	/// the keys and strips from goal/color. Last come the 2x2 centre points and the goals. If no
	/// stage node matches, nothing is activated after Reset.
	/// </summary>
	void SetStage() {
		int marbleAr_index = 0;
		GameObject marble;
		string tmpString = string.Empty;

		int keyAr_index = 0;
		GameObject key;
		string goalColor = string.Empty;

		float upperValue;
		float lowerValue;
		float leftValue;
		float rightValue;


		Reset();
		// Reset Mode
		endlessMode = false;

		// Get Info From Xml
		currentLevel = Global.CURRENT_LEVEL;
		// Get XmlDocument
		XmlDocument xmlDoc = new XmlDocument ();
		xmlDoc.LoadXml (stageDesignXML.text);
		XmlNodeList stageList = xmlDoc.GetElementsByTagName("stage");
		foreach (XmlNode stageNode in stageList) {
			// Check XML Data For Current Stage
			if (stageNode.Attributes.GetNamedItem("level").Value == currentLevel && int.Parse(stageNode.Attributes.GetNamedItem("id").Value) == currentStage) {
				stageCol = int.Parse(stageNode.Attributes.GetNamedItem(COL).Value);
				stageRow = int.Parse(stageNode.Attributes.GetNamedItem(ROW).Value);
				bestCnt = int.Parse(stageNode.Attributes.GetNamedItem("move").Value);
				STAGE_TYPE = stageNode.Attributes.GetNamedItem("type").Value;
				
				// The puzzle list needs at least stageCol * stageRow entries, read by pool index.
				// The goal list needs one entry per goal line.
				XmlNodeList puzzle_list = stageNode.SelectNodes("puzzle/color");
				XmlNodeList goal_list = stageNode.SelectNodes("goal/color");
				
				// Set Marbles
				upperValue = 0f;
				lowerValue = 0f;
				leftValue = 0f;
				rightValue = 0f;

				// Starting index -(n - 1) / 2 centres the grid on 0. For four columns the x values
				// are -112.5, -37.5, 37.5 and 112.5. Sizes other than 3 to 5 leave the start at 0.
				if (stageCol == 3) {
					rightValue = leftValue = -1;
				} else if (stageCol == 4) {
					rightValue = leftValue = -1.5f;
				} else if (stageCol == 5) {
					rightValue = leftValue = -2;
				}

				if (stageRow == 3) {
					upperValue = lowerValue = -1;
				} else if (stageRow == 4) {
					upperValue = lowerValue = -1.5f;
				} else if (stageRow == 5) {
					upperValue = lowerValue = -2;
				}

				pointAreaAr.Clear();
				
				// The outer loop is the column and the inner loop is the row, so puzzle item index
				// = col * stageRow + row. In a 3x3 stage, item 4 is col 1, row 1.
				for (int i = 0; i < stageCol; i++) {
					for (int j = 0; j < stageRow; j++) {
						marble = marbleAr[marbleAr_index] as GameObject;
						marble.SetActive(true);
						tmpString = puzzle_list.Item(marbleAr_index).InnerText;

						Vector3 myPosition = new Vector3();
						
						myPosition.x = rightValue * MARBLE_WIDTH;
						// Negating y puts row 0 at the top and later rows lower on screen.
						myPosition.y = -(upperValue * MARBLE_WIDTH);
						marble.transform.position = myPosition;
						
						// startX and startY are the resting position that OnMarbleTwist snaps back
						// to.
						marble.GetComponent<Marble>().startX = myPosition.x;
						marble.GetComponent<Marble>().startY = myPosition.y;

						marble.GetComponent<Marble>().SetMarble(i, j, tmpString, GetComponent<Game>());
						marbleAr_index++;
						upperValue++;
					}
					// Back to the top row for the next column.
					upperValue = lowerValue;
					rightValue++;
				}

				upperValue = lowerValue;
				rightValue = leftValue;

				// Set Keys
				Vector3 myKeyPosition = new Vector3();
				// ROW stages get a key just outside each end of every row. With five columns
				// (leftValue -2), the left key is at x -225 and the right key at x 225.
				if (STAGE_TYPE == ROW) {
					for (int i = 0; i < stageRow; i++) {
						goalColor = goal_list.Item(i).InnerText;
						rightValue = leftValue;
						for (int j = 0; j < 2; j++) {
							key = keyAr[keyAr_index] as GameObject;
							key.SetActive(true);

							myKeyPosition.y = -(upperValue * MARBLE_WIDTH);
							if (j == 0) {
								myKeyPosition.x = (leftValue * MARBLE_WIDTH) - MARBLE_WIDTH;
							} else {
								myKeyPosition.x = -(leftValue * MARBLE_WIDTH) + MARBLE_WIDTH;
							}
							key.transform.position = myKeyPosition;

							// Change Color
							key.GetComponent<Key>().ChangeColor(goalColor);
							
							keyAr_index++;
						}
						
						// The strip spans its row plus half a cell. For five columns that is 5.5 *
						// 75 = 412.5 units wide, centred at x 0 on the row's y.
						GameObject tmpObject = gumAr[i] as GameObject;
						tmpObject.SetActive(true);
						tmpObject.GetComponent<tk2dSlicedSprite>().SetSprite(goalColor + "_hint");
						tmpObject.GetComponent<tk2dSlicedSprite>().dimensions = new Vector2((stageCol + 0.5f) * MARBLE_WIDTH, MARBLE_WIDTH);
						tmpObject.transform.localPosition = new Vector3(0, -upperValue * MARBLE_WIDTH);
						tmpObject.transform.localRotation = Quaternion.Euler(0, 0, 0);

						upperValue++;
					}
				} else {
					// COL stages get keys below and above each column. With five rows (lowerValue
					// -2), they sit at y -225 and 225. Strips are turned 90 degrees to lie along
					// the column.
					for (int i = 0; i < stageCol; i++) {
						goalColor = goal_list.Item(i).InnerText;
						upperValue = lowerValue;
						for (int j = 0; j < 2; j++) {
							key = keyAr[keyAr_index] as GameObject;
							key.SetActive(true);

							myKeyPosition.x = rightValue * MARBLE_WIDTH;
							if (j == 0) {
								myKeyPosition.y = (lowerValue * MARBLE_WIDTH) - MARBLE_WIDTH;
							} else {
								myKeyPosition.y = -(lowerValue * MARBLE_WIDTH) + MARBLE_WIDTH;
							}
							key.transform.position = myKeyPosition;

							// Change Color
							key.GetComponent<Key>().ChangeColor(goalColor);
							
							keyAr_index++;
						}

						GameObject tmpObject = gumAr[i] as GameObject;
						tmpObject.SetActive(true);
						tmpObject.GetComponent<tk2dSlicedSprite>().SetSprite(goalColor + "_hint");
						tmpObject.GetComponent<tk2dSlicedSprite>().dimensions = new Vector2((stageRow + 0.5f) * MARBLE_WIDTH, MARBLE_WIDTH);
						tmpObject.transform.localPosition = new Vector3(rightValue * MARBLE_WIDTH, 0);
						tmpObject.transform.localRotation = Quaternion.Euler(0, 0, 90);

						rightValue++;
					}
				}
 
				Vector3 _point = new Vector3();

				rightValue = leftValue;
				upperValue = lowerValue;

				// One point per 2x2 group, half a cell (37) right of and below the group's
				// top-left marble. In a 5x5 stage the first point is (-113, 113), and there are 16
				// points in column order.
				for (int i = 0; i < stageCol - 1; i++) {
					for (int j = 0; j < stageRow - 1; j++) {
						_point.x = rightValue * MARBLE_WIDTH + MARBLE_WIDTH / 2;
						_point.y = -(upperValue * MARBLE_WIDTH) - MARBLE_WIDTH / 2;
						_point.z = 0;
						pointAreaAr.Add(_point);

						upperValue++;
					}
					upperValue = lowerValue;
					rightValue++;
				}

				/*
				 * add goal list
				 */
				foreach(XmlNode goal in goal_list) {
					// Goal order follows the XML, so goalAr[g] is the colour for line g.
					goalAr.Add(goal.InnerText);
				}

				// Set Best Cnt
				bestText.text = bestCnt.ToString();

				movesCnt = 0;
				movesText.text = movesCnt.ToString();

				break;
			}
		}
		
		tk2dTextMesh stageLabel = GameObject.Find("Stage Info").GetComponent<tk2dTextMesh>();
		// Stage ids start at 0 but are shown from 1.
		stageLabel.text = "Stage " + (currentStage + 1);

		// Writes back the stage number, which NextStage may have incremented.
		Global.CURRENT_STAGE = currentStage;

		// The tutorial runs only on the first easy stage. It sets onTutorial, which restricts
		// selections and swipes.
		if (currentLevel == "easy" && currentStage == 0) {
			Debug.Log("CALL TUTORIAL!");
			onTutorial = true;
			_tutorial.gameObject.SetActive(true);
			_tutorial.Call();
		} else {
			_tutorial.gameObject.SetActive(false);
		}

		// Syncs the hints with the starting board before any twist.
		CheckColorHintMatch();
	}

	/// <summary>
	/// Shared by both stage builders. It hides every pooled object and the overlay, clears the goal
	/// and point lists, and drops any unfinished twist. Callers in the middle of a fade re-enable
	/// the overlay afterwards, as Update does in states 1 and 3.
	/// </summary>
	void Reset() {
		_gameSprite.localPosition = new Vector3(0, 0, 0);
		timeElapsed = 0;

		stageComplete = false;
		stageCompleteDelayElapsed = 0;

		// Reset Brightness
		brightnessElapsed = 0;
		brightnessAnimationState = 0;
		_brightness.GetComponent<MeshRenderer>().enabled = false;
		
		// Deactivate All Marbles
		foreach(GameObject marble in marbleAr) {
			marble.SetActive(false);
		}
		
		// Deactivate All Keys
		foreach(GameObject key in keyAr) {
			key.SetActive(false);
		}

		// Deactivate All Color Hints
		foreach(GameObject hint in hintAr) {
			hint.SetActive(false);
		}

		// Deactivate All Goal Strips
		foreach(GameObject gum in gumAr) {
			gum.SetActive(false);
		}

		goalAr.Clear();
		goalMatchedAr.Clear();
		pointAreaAr.Clear();

		// A twist cut short by a restart or a new stage is dropped with its marbles.
		firstMarble = null;
		secondMarble = null;
		thirdMarble = null;
		fourthMarble = null;
		isTwisting = false;
		isStuck = false;
		sfx_playing = false;

		movesCnt = 0;
		movesText.text = "0";
	}
	
	/// <summary>
	/// Starts state 3, which rebuilds with the incremented stage id once the screen is white. It
	/// does not enable the overlay: this relies on the overlay still being enabled from the clear
	/// sequence, since state 2 only fades its alpha to 0. An interstitial is requested on every
	/// call.
	/// </summary>
	public void NextStage() {
		brightnessAnimationState = 3;
		brightnessElapsed = 0;
		currentStage++;

		// Advertisement
		AdManager.Instance.ShowInterstitial();
	}
	
	/// <summary>
	/// The overlay is enabled and made transparent first, because Reset may have hidden it. State 3
	/// then rebuilds with currentStage unchanged, or with a new random board in endless mode.
	/// </summary>
	public void RestartStage() {
		_brightness.GetComponent<MeshRenderer>().enabled = true;
		_brightness.color = new Color(1, 1, 1, 0);
		brightnessAnimationState = 3;
		brightnessElapsed = 0;

		// Advertisement
		AdManager.Instance.ShowInterstitial();
	}

	public void BackToMenu() {
		_main.ChangeScreen("StageSelect");
	}
	
	/// <summary>
	/// Only records the pan centre. The selection itself happens in Update while onScreenTouch is
	/// true.
	/// </summary>
	void OnTouchAreaMove(object sender, System.EventArgs eventArgs) {
		var touchTarget = sender as PanGesture;
		
		// Remove Cursor
		cursorTimeElapsed = 0;
		cursorStateLength = 1;
		
		onScreenTouch = true;
		touchX = touchTarget.WorldTransformCenter.x;
		touchY = touchTarget.WorldTransformCenter.y;
	}
	
	/// <summary>
	/// Hides the disc, then selects at once, so the first touch takes effect before the next
	/// Update.
	/// </summary>
	void OnTouchAreaStart(object sender, System.EventArgs eventArgs) {
		var touchTarget = sender as PanGesture;

		// Remove Disc
		_disc.GetComponent<Disc>().Remove();

		onScreenTouch = true;
		touchX = touchTarget.WorldTransformCenter.x;
		touchY = touchTarget.WorldTransformCenter.y;
		
		//Check Select Area
		CheckMarbleSelectArea(touchX, touchY);
	}
	
	/// <summary>
	/// Stops the per-frame reselection. firstMarble is kept for the swipe release.
	/// </summary>
	void OnTouchAreaComplete(object sender, System.EventArgs eventArgs) {
		onScreenTouch = false;
	}
	
	/// <summary>
	/// Rejects touches beyond the board plus one cell margin, clearing the selection. Otherwise it
	/// takes the nearest 2x2 centre point within 100 units and converts it to the group's top-left
	/// cell. Example, 5x5 board: bounds are ±225 on both axes.
	/// </summary>
	void CheckMarbleSelectArea(float _x, float _y) {
		// 전체 블록 기준 왼쪽 여유범위 + 마진 값, 오른쪽 여유범위 + 마진 값, 위쪽 여유범위 + 마진 값, 아래쪽 여유범위 + 마진 값
		float leftRange, rightRange, upperRange, lowerRange;

		// Bounds come from the marbles at the corner cells, which after any twist still sit at
		// those cell positions.
		Vector3 firstPos = FindMarble (0, 0).gameObject.transform.localPosition;
		leftRange = firstPos.x - MARBLE_WIDTH;

		Vector3 lastColPos = FindMarble (stageCol - 1, 0).gameObject.transform.localPosition;
		rightRange = lastColPos.x  + MARBLE_WIDTH;

		Vector3 firstRowPos = FindMarble (0, 0).gameObject.transform.localPosition;
		upperRange = firstRowPos.y + MARBLE_WIDTH;

		Vector3 lastRowPos = FindMarble (0, stageRow - 1).gameObject.transform.localPosition;
		lowerRange = lastRowPos.y - MARBLE_WIDTH;

		if (_x < leftRange || _x > rightRange || _y > upperRange || _y < lowerRange) {
			// Remove Disc
			_disc.GetComponent<Disc>().Remove();

			// Dropping the selection means a swipe released off the board does nothing.
			firstMarble = null;
			return;
		}

		int selectCol = -10, selectRow = -10;

		int addCol = 0;
		int addRow = 0;

		float FAKE_POINT_START_X = 0;
		float FAKE_POINT_START_Y = 0;

		float area_w = 100;

		Vector3 pointVector = new Vector3 (_x, _y, 0);

		float point_x = 0;
		float point_y = 0;

		// Offset and index shift per grid size for mapping a centre point back to a cell. For five
		// columns, point x -113 gives (-113 - 37) / 64 = -2.34, which rounds to -2, plus 2 gives
		// col 0. For four columns, x -0.5 gives (-0.5 - 75) / 64 = -1.18, which rounds to -1, plus
		// 2 gives col 1.
		if (stageCol == 3) {
			FAKE_POINT_START_X = MARBLE_WIDTH / 2;
			addCol = 1;
		} else if (stageCol == 4) {
			FAKE_POINT_START_X = MARBLE_WIDTH;
			addCol = 2;
		} else if (stageCol == 5) {
			FAKE_POINT_START_X = MARBLE_WIDTH / 2;
			addCol = 2;
		}

		if (stageRow == 3) {
			FAKE_POINT_START_Y = MARBLE_WIDTH / 2;
			addRow = 1;
		} else if (stageRow == 4) {
			FAKE_POINT_START_Y = MARBLE_WIDTH;
			addRow = 2;
		} else if (stageRow == 5) {
			FAKE_POINT_START_Y = MARBLE_WIDTH / 2;
			addRow = 2;
		}

		// area_w shrinks to the best distance found, so the closest point wins. With no point in
		// range, nothing is selected.
		foreach(Vector3 point in pointAreaAr) {
			if (Vector3.Distance(point, pointVector) < area_w) {
				area_w = Vector3.Distance(point, pointVector);

				point_x = point.x;
				point_y = point.y;
			}
		}

		if (area_w >= 100) {
			return;
		}

		selectCol = Mathf.RoundToInt((point_x - FAKE_POINT_START_X) / 64f) + addCol;
		selectRow = Mathf.RoundToInt((point_y + FAKE_POINT_START_Y) / -64f) + addRow;


		// Passes the group's top-left cell. In the tutorial, OnMarbleSelect may still reject it.
		OnMarbleSelect(selectCol, selectRow);
	}

	/// <summary>
	/// Hides the disc and turns on per-frame selection without storing new coordinates, so Update
	/// uses the last stored touchX and touchY.
	/// </summary>
	void TouchBeganHandler(object sender, TouchScript.TouchEventArgs e) {
		_disc.GetComponent<Disc>().Remove();

		onScreenTouch = true;
	}

	/// <summary>
	/// Builds a random board. Each side gets 3 to 5 cells, the type is COL or ROW with equal
	/// chance, and each goal line gets a distinct colour. Each cell gets one of the goal colours,
	/// and each colour is capped at one line's length. Because cells = lines * line length, each
	/// colour fills exactly one line. Example: 4 columns by 3 rows, COL, has 4 colours of 3 marbles
	/// each.
	/// </summary>
	void SetRandomStage() {
		int marbleAr_index = 0;
		GameObject marble;
		string tmpString = string.Empty;
		
		int keyAr_index = 0;
		string goalColor = string.Empty;
		
		float upperValue;
		float lowerValue;
		float leftValue;
		float rightValue;
		
		string[] arrayGoalStage;
		string[] arrayPuzzleStage;
		int tmpRandom = 6;
		int cnt_color_0 = 0;
		int cnt_color_1 = 0;
		int cnt_color_2 = 0;
		int cnt_color_3 = 0;
		int cnt_color_4 = 0;
		int deadlock_color_cnt = 0;
		string deadlock_tmp_string = string.Empty;
		string tmp_color_string = string.Empty;
		
		int arrayGoalStage_length = 0;
		int arrayPuzzleStage_length = 0;

		Reset();
		endlessMode = true;

		string[] colors = {"red", "blue", "yellow", "green", "purple"};

		// Random.Range with ints excludes the maximum, so each side is 3, 4 or 5.
		stageCol = Random.Range(3, 6);
		stageRow = Random.Range(3, 6);

		bool tmpCheck = false;

		
		if (Random.Range(0, 2) == 0) {
			STAGE_TYPE = COL;
			arrayGoalStage_length = stageCol;
			arrayPuzzleStage_length = stageRow;
		} else {
			STAGE_TYPE = ROW;
			arrayGoalStage_length = stageRow;
			arrayPuzzleStage_length = stageCol;
		}

		Debug.Log(STAGE_TYPE);
		arrayGoalStage = new string[arrayGoalStage_length];
		// Random For Marble
		arrayPuzzleStage = new string[stageCol * stageRow];
		
		for (int i = 0; i < arrayGoalStage_length; i++) {
			tmpCheck = true;

			// Rerolls until the colour differs from every earlier goal. Five colours cover the
			// five-line maximum, so a free colour always exists.
			while (tmpCheck) {
				tmpCheck = false;
				tmpRandom = Random.Range(0, 5);
				for (int j = 0; j < i; j++) {
					if (arrayGoalStage[j] == colors[tmpRandom]) {
						Debug.Log("THIS COLOR IS SAME!");
						tmpCheck = true;
						break;
					}
				}
			}


			arrayGoalStage[i] = colors[tmpRandom];
			goalAr.Add(colors[tmpRandom]);
		}


		upperValue = 0f;
		lowerValue = 0f;
		leftValue = 0f;
		rightValue = 0f;
		if (stageCol == 3) {
			rightValue = leftValue = -1;
		} else if (stageCol == 4) {
			rightValue = leftValue = -1.5f;
		} else if (stageCol == 5) {
			rightValue = leftValue = -2;
		}
		if (stageRow == 3) {
			upperValue = lowerValue = -1;
		} else if (stageRow == 4) {
			upperValue = lowerValue = -1.5f;
		} else if (stageRow == 5) {
			upperValue = lowerValue = -2;
		}

		for (int i = 0; i < (stageCol * stageRow); i++) {
			tmpCheck = true;
			while (tmpCheck) {
				tmpCheck = false;
				// tmpRandom indexes the goal array, so cnt_color_k counts uses of goal k, not of a
				// fixed colour name. A draw whose count has reached the line length is rejected
				// and redrawn.
				tmpRandom = Random.Range(0, arrayGoalStage_length);
				tmp_color_string = arrayGoalStage[tmpRandom];

				if (tmp_color_string == deadlock_tmp_string) {
					deadlock_color_cnt++;
					if (deadlock_color_cnt >= arrayPuzzleStage_length) {
						tmpCheck = true;
						break;
					}
				} else {
					deadlock_color_cnt = 0;
				}

				if (tmpRandom == 0) {
					if (cnt_color_0 >= arrayPuzzleStage_length) {
						tmpCheck = true;
					} else {
						cnt_color_0++;
					}
				} else if (tmpRandom == 1) {
					if (cnt_color_1 >= arrayPuzzleStage_length) {
						tmpCheck = true;
					} else {
						cnt_color_1++;
					}
				} else if (tmpRandom == 2) {
					if (cnt_color_2 >= arrayPuzzleStage_length) {
						tmpCheck = true;
					} else {
						cnt_color_2++;
					}
				} else if (tmpRandom == 3) {
					if (cnt_color_3 >= arrayPuzzleStage_length) {
						tmpCheck = true;
					} else {
						cnt_color_3++;
					}
				} else if (tmpRandom == 4) {
					if (cnt_color_4 >= arrayPuzzleStage_length) {
						tmpCheck = true;
					} else {
						cnt_color_4++;
					}
				}
			}
			
			// The cell takes the last accepted draw.
			tmp_color_string = arrayGoalStage[tmpRandom];
			Debug.Log("Random Color : " + tmp_color_string);
			arrayPuzzleStage[i] = tmp_color_string;
		}

		
		marbleAr_index = 0;
		Vector3 myPosition = new Vector3();
		// Same column-order placement and centring as SetStage, with colours taken from the
		// generated array by pool index.
		for (int i = 0; i < stageCol; i++) {
			for (int j = 0; j < stageRow; j++) {
				marble = marbleAr[marbleAr_index] as GameObject;
				marble.SetActive(true);
				tmpString = arrayPuzzleStage[marbleAr_index];

				myPosition.x = rightValue * MARBLE_WIDTH;
				myPosition.y = -(upperValue * MARBLE_WIDTH);
				marble.transform.position = myPosition;
				
				marble.GetComponent<Marble>().startX = myPosition.x;
				marble.GetComponent<Marble>().startY = myPosition.y;


				marble.GetComponent<Marble>().SetMarble(i, j, tmpString, GetComponent<Game>());
				marbleAr_index++;
				upperValue++;
			}
			upperValue = lowerValue;
			rightValue++;
		}

		/*
		 * Keys and Goal Strips
		 */
		GameObject keyTmp;
		Vector3 keyPosition = new Vector3();

		rightValue = leftValue;
		upperValue = lowerValue;
		// Key and strip layout matches SetStage, using the generated goal colours.
		if (STAGE_TYPE == ROW) {
			for (int i = 0; i < stageRow; i++) {
				tmp_color_string = arrayGoalStage[i];
				
				rightValue = leftValue;
				for (int j = 0; j < 2; j++) {
					keyTmp = keyAr[keyAr_index] as GameObject;
					keyTmp.SetActive(true);

					keyPosition.y = -(upperValue * MARBLE_WIDTH);
					if (j == 0) {
						keyPosition.x = (leftValue * MARBLE_WIDTH) - MARBLE_WIDTH;
					} else {
						keyPosition.x = -(leftValue * MARBLE_WIDTH) + MARBLE_WIDTH;
					}
					keyTmp.transform.position = keyPosition;

					// Change Color
					keyTmp.GetComponent<Key>().ChangeColor(tmp_color_string);
					
					keyAr_index++;
				}
				
				GameObject tmpObject = gumAr[i] as GameObject;
				tmpObject.SetActive(true);
				tmpObject.GetComponent<tk2dSlicedSprite>().SetSprite(tmp_color_string + "_hint");
				tmpObject.GetComponent<tk2dSlicedSprite>().dimensions = new Vector2((stageCol + 0.5f) * MARBLE_WIDTH, MARBLE_WIDTH);
				tmpObject.transform.localPosition = new Vector3(0, -upperValue * MARBLE_WIDTH);
				tmpObject.transform.localRotation = Quaternion.Euler(0, 0, 0);

				upperValue++;
			}
		} else {
			for (int i = 0; i < stageCol; i++) {
				tmp_color_string = arrayGoalStage[i];
				
				upperValue = lowerValue;
				for (int j = 0; j < 2; j++) {
					keyTmp = keyAr[keyAr_index] as GameObject;
					keyTmp.SetActive(true);
					
					keyPosition.x = rightValue * MARBLE_WIDTH;
					if (j == 0) {
						keyPosition.y = (lowerValue * MARBLE_WIDTH) - MARBLE_WIDTH;
					} else {
						keyPosition.y = -(lowerValue * MARBLE_WIDTH) + MARBLE_WIDTH;
					}
					keyTmp.transform.position = keyPosition;
					
					// Change Color
					keyTmp.GetComponent<Key>().ChangeColor(tmp_color_string);
					
					keyAr_index++;
				}

				GameObject tmpObject = gumAr[i] as GameObject;
				tmpObject.SetActive(true);
				tmpObject.GetComponent<tk2dSlicedSprite>().SetSprite(tmp_color_string + "_hint");
				tmpObject.GetComponent<tk2dSlicedSprite>().dimensions = new Vector2((stageRow + 0.5f) * MARBLE_WIDTH, MARBLE_WIDTH);
				tmpObject.transform.localPosition = new Vector3(rightValue * MARBLE_WIDTH, 0);
				tmpObject.transform.localRotation = Quaternion.Euler(0, 0, 90);
				
				rightValue++;
			}
		}

		// One point for each 2x2 group, as in SetStage.
		rightValue = leftValue;
		upperValue = lowerValue;
		for (int i = 0; i < stageCol - 1; i++) {
			for (int j = 0; j < stageRow - 1; j++) {
				pointAreaAr.Add(new Vector3(rightValue * MARBLE_WIDTH + MARBLE_WIDTH / 2, -(upperValue * MARBLE_WIDTH) - MARBLE_WIDTH / 2, 0));

				upperValue++;
			}
			upperValue = lowerValue;
			rightValue++;
		}

		// No target exists in endless mode. The clear panel that compares against bestCnt is
		// skipped there.
		bestText.text = "-";

		// Tutorial panel hidden. onTutorial itself is not changed here.
		_tutorial.gameObject.SetActive(false);
	}

	/// <summary>
	/// Finishes a tutorial stage. CheckComplete returns early in the tutorial without setting
	/// stageComplete, so this starts the same 1-second delay into the white fade. Clearing
	/// onTutorial lets later selections and swipes use any cell.
	/// </summary>
	public void TutorialComplete() {
		stageComplete = true;
		stageCompleteDelayElapsed = 0;
		stageCompleteDelayLength = 1;
		onTutorial = false;
	}
}
