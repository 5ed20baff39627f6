/*
 * Runs the difficulty and stage selection screen: arrow buttons step through easy, normal, hard
 * and endless, and picking a level either starts the endless game or opens a stage panel. Button
 * handlers only set animationState, the target level and colliders; Update then runs that state's
 * fade or slide for stateLength seconds and moves on to the next state. A level change fades out
 * in state 1, swaps the shown button in ChangeLevel, then fades in during state 2. Opening the
 * panel runs states 3 and 4, closing runs 5 and 6, and onStageSelect blocks arrow and level clicks
 * while the panel is open.
 */
using UnityEngine;

public class StageSelect : TactictosScreen {

  public tk2dUIItem mainMenuButton;
  public tk2dUIItem backButton;
  public tk2dUIItem rightArrowButton;
  public tk2dUIItem leftArrowButton;
  public tk2dUIItem easyButton;
  public tk2dUIItem normalButton;
  public tk2dUIItem hardButton;
  public tk2dUIItem endlessButton;
  public tk2dSprite difficultyText;
  public GameObject stageSprite;

  /// <summary>
  /// currentLevelButton is the button shown and faded; targetLevelButton is the one an arrow click
  /// moves to, and it bobs along with the current one.
  /// </summary>
  private tk2dUIItem currentLevelButton;
  private tk2dUIItem targetLevelButton;

  /// <summary>
  /// Bobbing cycle timer, phase length in seconds, the y value the current phase started from, and
  /// the phase number (1 down, 2 up).
  /// </summary>
  private float buttonFloatingElapsed;
  private float buttonStateLength;
  private float lastFloatingPosition;
  private int buttonFloatingState;

  /// <summary>
  /// Screen animation state: 0 idle, 1-2 level change, 3-4 panel open, 5-6 panel close; timeElapsed
  /// counts seconds within the state.
  /// </summary>
  private int animationState;
  private float timeElapsed;
  private float stateLength;
  /// <summary>
  /// These hold the strings easy, normal, hard or endless, which the handlers compare directly and
  /// OnLevelButtonClick copies into Global.CURRENT_LEVEL.
  /// </summary>
  private string currentLevel;
  private string targetLevel;
  private bool onStageSelect;
  private Color lockedColor;

  /// <summary>
  /// Lock icon, speech bubble and its text with shadow, shown over a locked level; they fade with
  /// the level button in states 1 and 2.
  /// </summary>
  public tk2dSprite level_lock;
  public tk2dSlicedSprite bubble_text;
  public tk2dTextMesh level_lock_info;
  public tk2dTextMesh level_lock_info_shadow;

  void Start() {
    base.Start();
    mainMenuButton.OnClick += OnMainMenuButtonClick;
    rightArrowButton.OnClick += OnRightButtonClick;
    leftArrowButton.OnClick += OnLeftButtonClick;
    // All four level buttons share one handler, which works from currentLevel rather than from
    // which button was clicked.
    easyButton.OnClick += OnLevelButtonClick;
    normalButton.OnClick += OnLevelButtonClick;
    hardButton.OnClick += OnLevelButtonClick;
    endlessButton.OnClick += OnLevelButtonClick;
    backButton.OnClick += OnBackButtonClick;
    
    animationState = 0;
    timeElapsed = 0;
    stateLength = 0.2f;
    currentLevelButton = easyButton;
    targetLevelButton = normalButton;
    currentLevel = "easy";
    // Only the easy button starts visible and clickable; OnRightButtonClick turns on each other
    // button's renderer the first time that button is reached.
    normalButton.GetComponentInChildren<MeshRenderer>().enabled = false;
    normalButton.GetComponentInChildren<BoxCollider>().enabled = false;
    hardButton.GetComponentInChildren<MeshRenderer>().enabled = false;
    hardButton.GetComponentInChildren<BoxCollider>().enabled = false;
    endlessButton.GetComponentInChildren<MeshRenderer>().enabled = false;
    endlessButton.GetComponentInChildren<BoxCollider>().enabled = false;
    lockedColor = new Color(56, 56, 56);
    backButton.gameObject.SetActive(false);
    stageSprite.gameObject.SetActive(false);
    onStageSelect = false;
    // Bobbing starts in the downward phase from the easy button's current y.
    buttonFloatingState = 1;
    buttonFloatingElapsed = 0;
    buttonStateLength = 1.5f;
    lastFloatingPosition = currentLevelButton.gameObject.transform.localPosition.y;
  }
  
  protected override void Update () {
    base.Update();
    // Escape closes the stage panel when it is open, otherwise returns to the title screen.
    if (Input.GetKeyDown(KeyCode.Escape)) {
      if (onStageSelect) {
        OnBackButtonClick();
      } else {
        _main.ChangeScreen("Title");
      }
    }

    
    // Both timers are clamped to their phase length before easing, so a long frame can't push past
    // the end value; the state change itself is checked on the unclamped timer.
    timeElapsed += Time.deltaTime;
    var tempTime = Mathf.Min(timeElapsed, stateLength);

    buttonFloatingElapsed += Time.deltaTime;
    var tempBTime = Mathf.Min(buttonFloatingElapsed, buttonStateLength);
    switch(animationState) {
      case 1:
        // Fades the difficulty text, the current button and any lock overlay from alpha 1 to 0;
        // the button keeps its rgb, so a locked grey tint survives the fade.
        var tempAlpha = (float) Tweening.CubicEaseOut(tempTime, 1, -1, stateLength);
        difficultyText.color = new Color(1, 1, 1, tempAlpha);
        var tempColor1 = currentLevelButton.GetComponentInChildren<tk2dSprite>().color;
        currentLevelButton.GetComponentInChildren<tk2dSprite>().color = new Color(tempColor1.r, tempColor1.g, tempColor1.b, tempAlpha);


        if(level_lock != null) {
          this.level_lock.color = new Color(1, 1, 1, tempAlpha);  
        }
        if(bubble_text != null) {
            this.bubble_text.color = new Color(1, 1, 1, tempAlpha);  
        }
        if(level_lock_info != null) {
            this.level_lock_info.color = new Color(1, 1, 1, tempAlpha);  
        }
        if(level_lock_info_shadow != null) {
            this.level_lock_info_shadow.color = new Color(0, 0, 0, tempAlpha);  
        }

        // At full fade-out ChangeLevel swaps currentLevelButton, so state 2 fades in the new
        // button while the old one stays at alpha 0.
        if (timeElapsed >= stateLength) {
          animationState = 2;
          timeElapsed = 0;
          ChangeLevel();
        }
        break;
      case 2:
        // Fades the same items back in from 0 to 1, using the rgb that ChangeLevel gave the new
        // button.
        var tempAlpha2 = (float) Tweening.CubicEaseIn(tempTime, 0, 1, stateLength);
        difficultyText.color = new Color(1, 1, 1, tempAlpha2);
        var tempColor3 = currentLevelButton.GetComponentInChildren<tk2dSprite>().color;
        currentLevelButton.GetComponentInChildren<tk2dSprite>().color = new Color(tempColor3.r, tempColor3.g, tempColor3.b, tempAlpha2);

        if(level_lock != null) {
          this.level_lock.color = new Color(1, 1, 1, tempAlpha2);  
        }
        if(bubble_text != null) {
            this.bubble_text.color = new Color(1, 1, 1, tempAlpha2);  
        }
        if(level_lock_info != null) {
            this.level_lock_info.color = new Color(1, 1, 1, tempAlpha2);  
        }
        if(level_lock_info_shadow != null) {
            this.level_lock_info_shadow.color = new Color(0, 0, 0, tempAlpha2);  
        }

        if (timeElapsed >= stateLength) {

          animationState = 0;
          timeElapsed = 0;
        }
        break;
      case 3:
        // Slides the difficulty text from y 250 with a change of 70, the reverse of state 5's 320
        // and -70, while the button and arrows fade out.
        var tempY3 = (float) Tweening.Linear(tempTime, 250, (250 - 180), stateLength);
        var tempAlpha6 = (float) Tweening.CubicEaseOut(tempTime, 1, -1, stateLength / 2);
        currentLevelButton.GetComponentInChildren<tk2dSprite>().color = new Color(1,1,1,tempAlpha6);
        rightArrowButton.GetComponentInChildren<tk2dSprite>().color = new Color(1,1,1,tempAlpha6);
        leftArrowButton.GetComponentInChildren<tk2dSprite>().color = new Color(1,1,1,tempAlpha6);
        difficultyText.gameObject.transform.localPosition = new Vector3(0, tempY3);

        // At the end the stage panel is shown with every sprite and text at alpha 0 so that state
        // 4 can fade it in, and the arrow and level colliders stay off while the panel is open.
        if (timeElapsed >= stateLength) {
            
            animationState = 4;
            timeElapsed = 0;
            
            //SET STAGE SPRITE TO ACTIVE, SET ALPHA TO ZERO
            stageSprite.SetActive(true);
            foreach(tk2dSprite spr in stageSprite.GetComponentsInChildren<tk2dSprite>()) {
                spr.color = new Color(1,1,1,0);
            }            
            foreach(tk2dTextMesh spr in stageSprite.GetComponentsInChildren<tk2dTextMesh>()) {
                spr.color = new Color(spr.color.r, spr.color.g, spr.color.b,0);
            }
            rightArrowButton.GetComponent<BoxCollider>().enabled = false;
            leftArrowButton.GetComponent<BoxCollider>().enabled = false;
            currentLevelButton.GetComponent<BoxCollider>().enabled = false;

            //ENABLE ONSTAGESELECT
            onStageSelect = true;
        }
        break;
      case 4:
        // Fades every panel sprite to white and every panel text to its own colour, from 0 to 1;
        // SetStageButton runs on each stage button on every frame of this state.
        var tempAlpha5 = (float) Tweening.CubicEaseOut(tempTime, 0, 1, stateLength);
        foreach(StageSelectButton spr in stageSprite.GetComponentsInChildren<StageSelectButton>()) {
            spr.SetStageButton();
        }
        foreach(tk2dSprite spr in stageSprite.GetComponentsInChildren<tk2dSprite>()) {
            spr.color = new Color(1,1,1,tempAlpha5);
        }
        
        foreach(tk2dTextMesh spr in stageSprite.GetComponentsInChildren<tk2dTextMesh>()) {
            spr.color = new Color(spr.color.r, spr.color.g, spr.color.b,tempAlpha5);
        }
        if (timeElapsed >= stateLength) {

          animationState = 0;
          timeElapsed = 0;
        }
        break;
      case 5:
        // Closing fades the panel out and moves the difficulty text back toward 250; the panel is
        // deactivated once the state ends.
        var tempY6 = (float) Tweening.Linear(tempTime, 320, -70, stateLength);
        var tempAlpha7 = (float) Tweening.CubicEaseOut(tempTime, 1, -1, stateLength / 2);
        foreach(tk2dSprite spr in stageSprite.GetComponentsInChildren<tk2dSprite>()) {
            spr.color = new Color(1,1,1,tempAlpha7);
        }
        
        foreach(tk2dTextMesh spr in stageSprite.GetComponentsInChildren<tk2dTextMesh>()) {
            spr.color = new Color(spr.color.r, spr.color.g, spr.color.b,tempAlpha7);
        }
        difficultyText.gameObject.transform.localPosition = new Vector3(0, tempY6);
        if (timeElapsed >= stateLength) {

          animationState = 6;
          timeElapsed = 0;

          //Set Stage Sprite state to false
          stageSprite.SetActive(false);
        }

        break;
      case 6:
        // Fades the current button and both arrows back in, then restores their colliders and
        // clears onStageSelect so the arrows and level buttons respond again.
        var tempAlpha8 = (float) Tweening.CubicEaseOut(tempTime, 0, 1, stateLength);
        currentLevelButton.GetComponentInChildren<tk2dSprite>().color = new Color(1,1,1,tempAlpha8);
        rightArrowButton.GetComponentInChildren<tk2dSprite>().color = new Color(1,1,1,tempAlpha8);
        leftArrowButton.GetComponentInChildren<tk2dSprite>().color = new Color(1,1,1,tempAlpha8); 
        if (timeElapsed >= stateLength) {

            animationState = 0;
            timeElapsed = 0;
            //Disable onStageSelect
            onStageSelect = false;
            rightArrowButton.GetComponent<BoxCollider>().enabled = true;
            leftArrowButton.GetComponent<BoxCollider>().enabled = true;
            currentLevelButton.GetComponent<BoxCollider>().enabled = true;
        }
        break;
    }

    // Bobbing runs every frame, whatever animationState is. Phase 1 moves y down by 10 over 1.5
    // seconds and phase 2 moves it up by 10, each starting from the y the last phase reached, so a
    // button starting at 40 goes 40, 30, 40 and repeats.
    switch(buttonFloatingState) {
        case 0: //Floating Up
            var tempY = (float) Tweening.CubicEaseIn(tempBTime, lastFloatingPosition, 10, buttonStateLength / 2);
            currentLevelButton.gameObject.transform.localPosition = new Vector3(currentLevelButton.gameObject.transform.localPosition.x, tempY);
            if(buttonFloatingElapsed >= buttonStateLength) {
                lastFloatingPosition = currentLevelButton.gameObject.transform.localPosition.y;
                buttonFloatingState = 1;
                buttonFloatingElapsed = 0;
            }
            break;
        case 1: //Floating Down
            var tempY1 = (float) Tweening.Linear(tempBTime, lastFloatingPosition, -10, buttonStateLength);
            currentLevelButton.gameObject.transform.localPosition = new Vector3(currentLevelButton.gameObject.transform.localPosition.x, tempY1);
            targetLevelButton.gameObject.transform.localPosition = new Vector3(targetLevelButton.gameObject.transform.localPosition.x, tempY1);
            if(buttonFloatingElapsed >= buttonStateLength) {
                lastFloatingPosition = currentLevelButton.gameObject.transform.localPosition.y;
                buttonFloatingState = 2;
                buttonFloatingElapsed = 0;
            }
            break;
        case 2: //Floating Up
            var tempY2 = (float) Tweening.Linear(tempBTime, lastFloatingPosition, 10, buttonStateLength);
            currentLevelButton.gameObject.transform.localPosition = new Vector3(currentLevelButton.gameObject.transform.localPosition.x, tempY2);
            targetLevelButton.gameObject.transform.localPosition = new Vector3(targetLevelButton.gameObject.transform.localPosition.x, tempY2);
            if(buttonFloatingElapsed >= buttonStateLength) {
                lastFloatingPosition = currentLevelButton.gameObject.transform.localPosition.y;
                buttonFloatingState = 1;
                buttonFloatingElapsed = 0;
            }
            break;
    }
  }

  void OnMainMenuButtonClick() {
    _soundManager.PlaySFX("SFX_BUTTON_TAP");
    _main.ChangeScreen("Title");
  }

  /// <summary>
  /// Also reached from Escape while the panel is open; state 5 then begins closing the panel.
  /// </summary>
  void OnBackButtonClick() {
    mainMenuButton.gameObject.SetActive(true);
    backButton.gameObject.SetActive(false);
    animationState = 5;
    timeElapsed = 0;
  }

  void OnRightButtonClick() {
    // Arrow clicks are ignored while the stage panel is open. At endless the tap sound still
    // plays, but nothing moves.
    if(onStageSelect) return;

    _soundManager.PlaySFX("SFX_BUTTON_TAP");

    if(currentLevel == "endless") {
      return;
    }
    animationState = 1;
    timeElapsed = 0;
    // The next button's renderer is turned on at alpha 0 so it can fade in once ChangeLevel makes
    // it current. Reaching endless greys out and disables the right arrow.
    switch (currentLevel) {
      case "easy":
        normalButton.GetComponentInChildren<MeshRenderer>().enabled = true;
        normalButton.GetComponentInChildren<tk2dSprite>().color = new Color(1, 1, 1, 0);
        targetLevelButton = normalButton;
        targetLevel = "normal";
        break;
      case "normal":
        hardButton.GetComponentInChildren<MeshRenderer>().enabled = true;
        hardButton.GetComponentInChildren<tk2dSprite>().color = new Color(1, 1, 1, 0);
        targetLevelButton = hardButton;
        targetLevel = "hard";
        break;
      case "hard":
        endlessButton.GetComponentInChildren<MeshRenderer>().enabled = true;
        endlessButton.GetComponentInChildren<tk2dSprite>().color = new Color(1, 1, 1, 0);
        targetLevelButton = endlessButton;
        targetLevel = "endless";
        rightArrowButton.GetComponentInChildren<tk2dSprite>().color = new Color32(100,100,100,255);
        rightArrowButton.GetComponent<BoxCollider>().enabled = false;
        break;
    }
    // Moving right always leaves a level to the left, so the left arrow is restored. The current
    // button's collider stays off until ChangeLevel decides whether the new level is unlocked.
    leftArrowButton.GetComponentInChildren<tk2dSprite>().color = new Color32(255,255,255,255);
    leftArrowButton.GetComponent<BoxCollider>().enabled = true;
    currentLevelButton.GetComponent<BoxCollider>().enabled = false;
  }

  void OnLeftButtonClick() {
    if(onStageSelect) return;

    _soundManager.PlaySFX("SFX_BUTTON_TAP");

    // At easy only the tap sound plays.
    if(currentLevel == "easy") {
      return;
    }
    
    animationState = 1;
    timeElapsed = 0;

    // Levels to the left were revealed by earlier right clicks, so their renderers are already on.
    // Reaching easy greys out and disables the left arrow.
    switch (currentLevel) {
      case "endless":
        targetLevelButton = hardButton;
        targetLevel = "hard";
        break;
      case "hard":
        targetLevelButton = normalButton;
        targetLevel = "normal";
        break;
      case "normal":
        targetLevelButton = easyButton;
        targetLevel = "easy";
        leftArrowButton.GetComponentInChildren<tk2dSprite>().color = new Color32(100,100,100,255);
        leftArrowButton.GetComponent<BoxCollider>().enabled = false;
        break;
    }
    rightArrowButton.GetComponentInChildren<tk2dSprite>().color = new Color32(255,255,255,255);
    rightArrowButton.GetComponent<BoxCollider>().enabled = true;
    currentLevelButton.GetComponent<BoxCollider>().enabled = false;
  }

  void OnLevelButtonClick() {
    if(onStageSelect)
      return;

    _soundManager.PlaySFX("SFX_BUTTON_TAP");
    // The chosen difficulty is stored globally before either the game or the stage panel opens.
    Global.CURRENT_LEVEL = currentLevel;
    // Endless skips the stage panel and opens the game screen directly; other levels swap the main
    // menu button for the back button and start state 3.
    if (currentLevel == "endless") {
      _main.ChangeScreen("Game");
    } else {
      animationState = 3;
      timeElapsed = 0;
      mainMenuButton.gameObject.SetActive(false);
      backButton.gameObject.SetActive(true);
    }
  }

  /// <summary>
  /// Called from state 1 at full fade-out. Sets currentLevel, currentLevelButton and the difficulty
  /// text sprite from targetLevel. A level whose SaveManager unlock status is 0 gets a grey tint at
  /// alpha 0, no collider, and the lock icon and bubble with localized text, all at alpha 0 so that
  /// state 2 fades them in. An unlocked level gets white at alpha 0 and a working collider, and the
  /// lock overlay is hidden. Easy is never checked for a lock.
  /// </summary>
  void ChangeLevel() {
    switch(targetLevel) {
        case ("easy"):
            currentLevelButton = easyButton;
            currentLevel = "easy";
            difficultyText.SetSprite("easy_text");
            currentLevelButton.GetComponent<BoxCollider>().enabled = true;
            level_lock.gameObject.SetActive(false);
            bubble_text.gameObject.SetActive(false);
            // Normal and hard colliders are turned off so that only easy can be clicked.
            normalButton.GetComponent<BoxCollider>().enabled = false;
            hardButton.GetComponent<BoxCollider>().enabled = false;

            break;
        case ("normal"):
            if(SaveManager.NORMAL_UNLOCK_STATUS == 0) {
              normalButton.GetComponentInChildren<tk2dSprite>().color = new Color32(56,56,56,0);
              normalButton.GetComponent<BoxCollider>().enabled = false;
              level_lock.gameObject.SetActive(true);
              level_lock.color = new Color(1, 1, 1, 0);
              bubble_text.gameObject.SetActive(true);
              bubble_text.color = new Color(1, 1, 1, 0);
              level_lock_info.color = new Color(1, 1, 1, 0);
              level_lock_info_shadow.color = new Color(0, 0, 0, 0);

              level_lock_info.text = Language.Get("STAGE_SELECT_TO_UNLOCK_NORMAL");
              level_lock_info_shadow.text = Language.Get("STAGE_SELECT_TO_UNLOCK_NORMAL");
            } else {
              normalButton.GetComponentInChildren<tk2dSprite>().color = new Color(1, 1, 1, 0);
              normalButton.GetComponent<BoxCollider>().enabled = true;
              level_lock.gameObject.SetActive(false);
              bubble_text.gameObject.SetActive(false);
            }
            currentLevelButton = normalButton;
            Debug.Log("INIT COLOR : " + currentLevelButton.GetComponentInChildren<tk2dSprite>().color.r);
            currentLevel = "normal";
            difficultyText.SetSprite("normal_text");
            break;
        case ("hard"):
            if(SaveManager.HARD_UNLOCK_STATUS == 0) {
              hardButton.GetComponentInChildren<tk2dSprite>().color = new Color32(56,56,56,0);
              hardButton.GetComponent<BoxCollider>().enabled = false;
              level_lock.gameObject.SetActive(true);
              level_lock.color = new Color(1, 1, 1, 0);
              bubble_text.gameObject.SetActive(true);
              bubble_text.color = new Color(1, 1, 1, 0);
              level_lock_info.color = new Color(1, 1, 1, 0);
              level_lock_info_shadow.color = new Color(0, 0, 0, 0);

              level_lock_info.text = Language.Get("STAGE_SELECT_TO_UNLOCK_HARD");
              level_lock_info_shadow.text = Language.Get("STAGE_SELECT_TO_UNLOCK_HARD");
            } else {
              hardButton.GetComponentInChildren<tk2dSprite>().color = new Color(1, 1, 1, 0);
              hardButton.GetComponent<BoxCollider>().enabled = true;
              level_lock.gameObject.SetActive(false);
              bubble_text.gameObject.SetActive(false);
            }
            currentLevelButton = hardButton;
            currentLevel = "hard";
            difficultyText.SetSprite("hard_text");
            break;
        case ("endless"):
            if(SaveManager.ENDLESS_UNLOCK_STATUS == 0) {
              endlessButton.GetComponentInChildren<tk2dSprite>().color = new Color32(56,56,56,0);
              endlessButton.GetComponent<BoxCollider>().enabled = false;
              level_lock.gameObject.SetActive(true);
              level_lock.color = new Color(1, 1, 1, 0);
              bubble_text.gameObject.SetActive(true);
              bubble_text.color = new Color(1, 1, 1, 0);
              level_lock_info.color = new Color(1, 1, 1, 0);
              level_lock_info_shadow.color = new Color(0, 0, 0, 0);

              level_lock_info.text = Language.Get("STAGE_SELECT_TO_UNLOCK_ENDLESS");
              level_lock_info_shadow.text = Language.Get("STAGE_SELECT_TO_UNLOCK_ENDLESS");
            } else {
              endlessButton.GetComponentInChildren<tk2dSprite>().color = new Color(1, 1, 1, 0);
              endlessButton.GetComponent<BoxCollider>().enabled = true;
              level_lock.gameObject.SetActive(false);
              bubble_text.gameObject.SetActive(false);
            }
            currentLevelButton = endlessButton;
            currentLevel = "endless";
            difficultyText.SetSprite("endless_text");
            break;
    }
  }
}
