/*
 * Runs the tutorial speech bubble: it fades and slides the bubble in, steps through localized
 * lines on each tap, blinks a tap prompt, and at two steps animates a finger and arrow to
 * demonstrate a spin. Three independent timers share Update: the bubble fade (animationState), the
 * prompt blink (blinkState) and the finger loop (fingerState). Each advances when its elapsed time
 * reaches its length. Steps 3 and 5 ignore taps until SpinTutorialComplete moves past them, and
 * step 10 calls Game.TutorialComplete and fades the object out before deactivating it.
 */
using UnityEngine;
using TouchScript.Gestures;

public class Tutorial : MonoBehaviour
{
	public string[] tutorialScriptAr;
	public tk2dTextMesh tutorialText;
	public tk2dTextMesh tutorialText_shadow;
	public tk2dSlicedSprite bubble_text;
	public tk2dTextMesh tapAnywhereText;
	public tk2dTextMesh tapAnywhereText_shadow;
	public tk2dSprite tutorialFinger;
	public tk2dSprite tutorialArrow;
	public GameObject tutorial8DirectionArrow;

	private float timeElapsed;
	private float stateLength;
	private int animationState;
	private float initialY;

	// Tap anywhere to continue
	private bool textBlinkStart;
	private float blinkElapsed;
	private float blinkLength;
	private int blinkState;

	// Finger tooltip animation
	private bool onFingerAnim;
	private float fingerElapsed;
	private float fingerLength;
	private int fingerState;
	private float fingerLastAlpha;
	private float blinkLastAlpha;

	public int tutorialID;
	public Game _game;

	public float r;
	public float g;
	public float b;

	// Use this for initialization
	void Start ()
	{
		timeElapsed = 0f;
		stateLength = 0.5f;

		blinkElapsed = 0f;
		blinkLength = 0.5f;
		blinkState = 0;

		fingerElapsed = 0f;
		fingerLength = 0.3f;
		fingerState = -1;

		tutorialFinger.color = new Color(1f, 1f, 1f, 0f);
		tutorialArrow.color = new Color(1f, 1f, 1f, 0f);

		// The bubble starts 100 units below its placed height, and state 1 slides it back up by
		// 100 while fading in.
		initialY = bubble_text.gameObject.transform.localPosition.y - 100f;

		textBlinkStart = false;
		onFingerAnim = false;

		// Line i of the array comes from the key TUTORIAL_(i+1), so the array length set in the
		// inspector fixes how many keys are read.
		for(int i = 0; i < tutorialScriptAr.Length; i++)
		{
			tutorialScriptAr[i] = Language.Get("TUTORIAL_" + (i + 1));
		}

		// Inspector values are given in 0 to 255 and are converted here to the 0 to 1 range Color
		// expects; for example, 255 becomes 1.
		r = r / 255f;
		g = g / 255f;
		b = b / 255f;

		// Tutorial
		tutorialID = 0;
		tutorialText.text = tutorialScriptAr[tutorialID];
		tapAnywhereText.text = Language.Get("TUTORIAL_TAP_CONTINUE");
		tapAnywhereText_shadow.text = Language.Get("TUTORIAL_TAP_CONTINUE");

		// Taps on this object advance the text through OnTutorialTap and NextTutorial.
		GetComponent<TapGesture>().Tapped += OnTutorialTap;
	}

	void Update ()
	{
		timeElapsed += Time.deltaTime;
		// Clamped time holds each tween at its end value on the frame that crosses the state
		// length.
		float timeTemp = Mathf.Min(stateLength, timeElapsed);

		switch(this.animationState)
		{
			case 0:

				break;
			case 1:
				float alpha1 = (float)Tweening.Linear(timeTemp, 0d, 1d, stateLength);
				float delta1 = (float)Tweening.Linear(timeTemp, initialY, 100d, stateLength);

				bubble_text.color = new Color(1f, 1f, 1f, alpha1);
				tutorialText.color = new Color(r, g, b, alpha1); 
				
				// x is forced to 0, so the bubble is always horizontally centered.
				bubble_text.gameObject.transform.localPosition = new Vector3(0f, delta1);

				if(timeElapsed >= stateLength)
				{
					timeElapsed = 0f;
					animationState = 0;

					// The prompt starts blinking only once the bubble has fully appeared.
					textBlinkStart = true;
					blinkElapsed = 0f;
					blinkState = 0;
				}

				break;
			case 2:
				float alpha2 = (float)Tweening.Linear(timeTemp, 1d, -1d, stateLength);

				bubble_text.color = new Color(1f, 1f, 1f, alpha2);
				tutorialText.color = new Color(r, g, b, alpha2);

				if(timeElapsed >= stateLength)
				{
					timeElapsed = 0f;
					animationState = 0;

					// Deactivating the object stops Update, which ends all three animations.
					this.gameObject.SetActive(false);
				}

				break;
		}

		if(textBlinkStart)
		{
			blinkElapsed += Time.deltaTime;
			float blinkTemp = Mathf.Min(blinkLength, blinkElapsed);

			// States 0 and 1 alternate, fading the prompt in and out every 0.5 seconds. State 2
			// fades it from whatever alpha it had and stops the blinking.
			switch(this.blinkState)
			{
				case 0:
					float alpha1 = (float)Tweening.Linear(blinkTemp, 0d, 1d, blinkLength);

					this.tapAnywhereText.color = new Color(1f, 1f, 1f, alpha1);
					this.tapAnywhereText_shadow.color = new Color(0f, 0f, 0f, alpha1);

					if(blinkElapsed >= blinkLength)
					{
						blinkElapsed = 0f;
						this.blinkState = 1;
					}

					break;

				case 1:
					float alpha2 = (float)Tweening.Linear(blinkTemp, 1d, -1d, blinkLength);

					this.tapAnywhereText.color = new Color(1f, 1f, 1f, alpha2);
					this.tapAnywhereText_shadow.color = new Color(0f, 0f, 0f, alpha2);

					if(blinkElapsed >= blinkLength)
					{
						blinkElapsed = 0f;
						this.blinkState = 0;
					}

					break;

				case 2:
					float alpha3 = (float)Tweening.Linear(blinkTemp, blinkLastAlpha, -blinkLastAlpha, blinkLength);

					this.tapAnywhereText.color = new Color(1f, 1f, 1f, alpha3);
					this.tapAnywhereText_shadow.color = new Color(0f, 0f, 0f, alpha3);

					if(blinkElapsed >= blinkLength)
					{
						blinkElapsed = 0f;
						this.blinkState = 0;

						this.textBlinkStart = false;
					}

					break;
			}
		}

		if(onFingerAnim)
		{
			fingerElapsed += Time.deltaTime;
			float fingerTemp = Mathf.Min(fingerLength, fingerElapsed);

			// States 0 to 4 loop a drag demo from (-30,-30) to (30,30). The finger fades in, then
			// shrinks to 0.8 as a press. It moves for 0.5 seconds while rotating from 30 to 0
			// degrees, fades out while growing back to 1, resets, and pauses for 0.5 seconds.
			switch(this.fingerState)
			{
				case 0:
					float appearAlpha = (float)Tweening.Linear(fingerTemp, 0d, 1d, fingerLength);

					tutorialFinger.color = new Color(1f, 1f, 1f, appearAlpha);

					if(fingerElapsed >= fingerLength)
					{
						fingerElapsed = 0f;
						this.fingerState = 1;
					}

					break;

				case 1:
					float scaleAlpha = (float)Tweening.Linear(fingerTemp, 1d, -0.2f, fingerLength);

					tutorialFinger.scale = new Vector3(scaleAlpha, scaleAlpha);

					if(fingerElapsed >= fingerLength)
					{
						fingerElapsed = 0f;
						// fingerLength differs between states, so each transition sets the length
						// the next state needs.
						fingerLength = 0.5f;
						this.fingerState = 2;
					}

					break;

				case 2:
					float moveX = (float)Tweening.Linear(fingerTemp, -30d, 60d, fingerLength);
					// x moves linearly while y eases out, so the path bends rather than running
					// straight.
					float moveY = (float)Tweening.CubicEaseOut(fingerTemp, -30d, 60d, fingerLength);
					float rotate = (float)Tweening.Linear(fingerTemp, 30d, -30d, fingerLength);

					tutorialFinger.gameObject.transform.localPosition = new Vector3(moveX, moveY);
					tutorialFinger.transform.rotation = Quaternion.Euler(0, 0, rotate);

					if(fingerElapsed >= fingerLength)
					{
						fingerElapsed = 0f;
						fingerLength = 0.3f;
						this.fingerState = 3;
					}

					break;

				case 3:
					float disAlpha1 = (float)Tweening.Linear(fingerTemp, 1d, -1d, fingerLength);
					float scaleAlpha1 = (float)Tweening.Linear(fingerTemp, 0.8f, 0.2f, fingerLength);

					tutorialFinger.color = new Color(1f, 1f, 1f, disAlpha1);
					tutorialFinger.scale = new Vector3(scaleAlpha1, scaleAlpha1);

					if(fingerElapsed >= fingerLength)
					{
						// The finger returns to its start pose while invisible, so nothing appears
						// to move during the pause in state 4.
						tutorialFinger.gameObject.transform.localPosition = new Vector3(-30f, -30f);
						tutorialFinger.transform.rotation = Quaternion.Euler(0, 0, 30f);

						fingerElapsed = 0f;
						fingerLength = 0.5f;

						this.fingerState = 4;
					}

					break;

				case 4:

					if(fingerElapsed >= fingerLength)
					{
						fingerElapsed = 0f;
						fingerLength = 0.3f;
						this.fingerState = 0;
					}

					break;

				// Reached from step 3: the arrow fades in first, then the finger is placed at its
				// start pose and the loop begins.
				case 5: // Appear tutorial arrow
					float arrowAppearAlpha = (float)Tweening.Linear(fingerTemp, 0d, 1d, fingerLength);
					tutorialArrow.color = new Color(1f, 1f, 1f, arrowAppearAlpha);

					if(fingerElapsed >= fingerLength)
					{
						fingerElapsed = 0f;
						fingerLength = 0.3f;
						this.fingerState = 0;

						tutorialFinger.gameObject.transform.localPosition = new Vector3(-30f, -30f);
						tutorialFinger.transform.rotation = Quaternion.Euler(0, 0, 30f);

					}

					break;

				case 6: // Disappear tutorial arrow , finger
					float arrowAlpha = (float)Tweening.Linear(fingerTemp, 1, -1, fingerLength);
					// Fades from the finger alpha captured in SpinTutorialComplete, because the
					// loop may be stopped mid-fade.
					float fingerAlpha = (float)Tweening.Linear(fingerTemp, fingerLastAlpha, -fingerLastAlpha, fingerLength);
					
					tutorialArrow.color = new Color(1f, 1f, 1f, arrowAlpha);
					tutorialFinger.color = new Color(1f, 1f, 1f, fingerAlpha);

					if(fingerElapsed >= fingerLength)
					{
						fingerElapsed = 0f;
						fingerLength = 0.3f;
						// -1 with onFingerAnim false leaves the finger idle until the next
						// demonstration step.
						this.fingerState = -1;
						onFingerAnim = false;
					}

					break;

				// States 10 to 14 mirror the loop for step 5, moving from (30,-30) to (-30,-90).
				case 10:
					float appearAlpha2 = (float)Tweening.Linear(fingerTemp, 0d, 1d, fingerLength);
					
					tutorialFinger.color = new Color(1f, 1f, 1f, appearAlpha2);
					
					if(fingerElapsed >= fingerLength)
					{
						fingerElapsed = 0f;
						this.fingerState = 11;
					}
					
					break;
					
				case 11:
					float scaleAlpha2 = (float)Tweening.Linear(fingerTemp, 1d, -0.2f, fingerLength);
					
					tutorialFinger.scale = new Vector3(scaleAlpha2, scaleAlpha2);
					
					if(fingerElapsed >= fingerLength)
					{
						fingerElapsed = 0f;
						fingerLength = 0.5f;
						this.fingerState = 12;
					}
					
					break;
					
				case 12:
					float moveX2 = (float)Tweening.Linear(fingerTemp, 30d, -60d, fingerLength);
					float moveY2 = (float)Tweening.CubicEaseOut(fingerTemp, -30d, -60d, fingerLength);
					float rotate2 = (float)Tweening.Linear(fingerTemp, 30d, -30d, fingerLength);
					
					tutorialFinger.gameObject.transform.localPosition = new Vector3(moveX2, moveY2);
					tutorialFinger.transform.rotation = Quaternion.Euler(0, 0, rotate2);
					
					if(fingerElapsed >= fingerLength)
					{
						fingerElapsed = 0f;
						fingerLength = 0.3f;
						this.fingerState = 13;
					}
					
					break;
					
				case 13:
					float disAlpha2 = (float)Tweening.Linear(fingerTemp, 1d, -1d, fingerLength);
					float scaleAlpha3 = (float)Tweening.Linear(fingerTemp, 0.8f, 0.2f, fingerLength);
					
					tutorialFinger.color = new Color(1f, 1f, 1f, disAlpha2);
					tutorialFinger.scale = new Vector3(scaleAlpha3, scaleAlpha3);
					
					if(fingerElapsed >= fingerLength)
					{
						tutorialFinger.gameObject.transform.localPosition = new Vector3(30f, -30f);
						tutorialFinger.transform.rotation = Quaternion.Euler(0, 0, 30f);
						
						fingerElapsed = 0f;
						fingerLength = 0.5f;						
						this.fingerState = 14;
					}
					
					break;
					
				case 14:
					
					if(fingerElapsed >= fingerLength)
					{
						fingerElapsed = 0f;
						fingerLength = 0.3f;
						this.fingerState = 10;
					}
					
					break;
					
				// Reached from step 5; it works like state 5 but starts the mirrored loop.
				case 15: // Appear tutorial arrow
					float arrowAppearAlpha2 = (float)Tweening.Linear(fingerTemp, 0d, 1d, fingerLength);
					tutorialArrow.color = new Color(1f, 1f, 1f, arrowAppearAlpha2);
					
					if(fingerElapsed >= fingerLength)
					{
						fingerElapsed = 0f;
						fingerLength = 0.3f;
						this.fingerState = 10;
						
						tutorialFinger.gameObject.transform.localPosition = new Vector3(30f, -30f);
						tutorialFinger.transform.rotation = Quaternion.Euler(0, 0, 30f);
						
					}
					
					break;
			}
		}
	}

	public void Call()
	{
		// Resets every text and fade to step 0 with everything hidden, after which state 1 fades
		// the bubble in.
		tutorialID = 0;
		tutorialText.text = tutorialScriptAr[tutorialID];
		tutorialText_shadow.text = tutorialScriptAr[tutorialID];
		tapAnywhereText.text = Language.Get("TUTORIAL_TAP_CONTINUE");
		tapAnywhereText_shadow.text = Language.Get("TUTORIAL_TAP_CONTINUE");
		tutorialFinger.color = new Color(1f, 1f, 1f, 0f);
		tutorialArrow.color = new Color(1f, 1f, 1f, 0f);
		onFingerAnim = false;
		// Re-enables the collider that steps 3 and 5 switch off.
		GetComponent<BoxCollider>().enabled = true;
		bubble_text.color = new Color(1f, 1f, 1f, 0f);
		tutorialText.color = new Color(1f, 1f, 1f, 0f);
		tutorialText_shadow.color = new Color(1f, 1f, 1f, 0f);
		tapAnywhereText.color = new Color(1f, 1f, 1f, 0f);
		tapAnywhereText_shadow.color = new Color(0f, 0f, 0f, 0f);

		timeElapsed = 0;
		animationState = 1;

		textBlinkStart = false;
		
		Debug.Log("animation : " + animationState);
		Debug.Log("TUTORIAL CALL!");
	}

	void OnTutorialTap(object sender, System.EventArgs eventArgs)
	{
		Debug.Log("TAP2");
		NextTutorial();
	}

	public void NextTutorial()
	{
		// Steps 3 and 5 wait for SpinTutorialComplete instead of a tap. The last index stops
		// advancing, so tutorialID never runs past the array.
		if(tutorialID == 3 || tutorialID == 5 || tutorialID == tutorialScriptAr.Length - 1)
			return;

		tutorialID++;

		tutorialText.text = tutorialScriptAr[tutorialID];
		tutorialText_shadow.text = tutorialScriptAr[tutorialID];


		// Entering a demonstration step starts the finger animation with the arrow, swaps the
		// prompt text and turns off the collider. Going from step 2 to 3, for example, places the
		// arrow at (-20,40) turned 90 degrees.
		if(tutorialID == 3)
		{
			this.onFingerAnim = true;
			this.fingerElapsed = 0f;
			this.fingerLength = 0.3f;
			this.fingerState = 5;

			this.tapAnywhereText.text = Language.Get("TUTORIAL_FOLLOW_INSTRUCTION");
			this.tapAnywhereText_shadow.text = Language.Get("TUTORIAL_FOLLOW_INSTRUCTION");

			this.tutorialArrow.gameObject.transform.localPosition = new Vector3(-20f, 40f);
			this.tutorialArrow.gameObject.transform.rotation = Quaternion.Euler(0, 0, 90);

			GetComponent<BoxCollider>().enabled = false;
		}
		else if(tutorialID == 5)
		{
			this.onFingerAnim = true;
			this.fingerElapsed = 0f;
			this.fingerLength = 0.3f;
			this.fingerState = 15;
			
			this.tapAnywhereText.text = Language.Get("TUTORIAL_FOLLOW_INSTRUCTION");
			this.tapAnywhereText_shadow.text = Language.Get("TUTORIAL_FOLLOW_INSTRUCTION");

			this.tutorialArrow.gameObject.transform.localPosition = new Vector3(-50f, -35f);
			this.tutorialArrow.gameObject.transform.rotation = Quaternion.Euler(0, 0, 270f);

			GetComponent<BoxCollider>().enabled = false;
		}
		else if(tutorialID == 10)
		{
			// Step 10 is reached only if the array holds at least 11 lines, since the last index
			// stops advancing.
			this._game.TutorialComplete();

			// The prompt fades out from its current blink alpha alongside the bubble fade in state
			// 2, after which the object is deactivated.
			this.blinkLastAlpha = tapAnywhereText.color.a;

			this.animationState = 2;
			this.blinkState = 2;
			this.blinkElapsed = 0;
			this.timeElapsed = 0;
		}
	}

	public void SpinTutorialComplete()
	{
		// Advances one step without NextTutorial's checks: called at step 3 it shows step 4, and
		// called at step 5 it shows step 6.
		tutorialID++;
		
		tutorialText.text = tutorialScriptAr[tutorialID];
		tutorialText_shadow.text = tutorialScriptAr[tutorialID];

		this.fingerLastAlpha = this.tutorialFinger.color.a;
		this.fingerState = 6;
		this.fingerElapsed = 0;
		this.fingerLength = 0.3f;

		this.tapAnywhereText.text = Language.Get("TUTORIAL_TAP_CONTINUE");
		this.tapAnywhereText_shadow.text = Language.Get("TUTORIAL_TAP_CONTINUE");

		// From here on, taps advance the text again.
		GetComponent<BoxCollider>().enabled = true;
	}
}
