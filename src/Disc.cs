/*
 * Plays short fade-and-scale or fade-and-rotate pulses on a disc sprite through a small state
 * machine that Update advances. Call moves the disc and runs appear then disappear. Rotate turns
 * it 90 degrees back from its current z angle while fading in, then fades it out. Remove jumps
 * straight to that fade-out. Each state lasts stateLength, which is 0.2 seconds.
 */
using UnityEngine;
using TouchScript.Gestures;

public class Disc : MonoBehaviour {
	
	private int animationState;
	private float timeElapsed;
	private float stateLength;
	private float lastRotatePosition;
	
	private tk2dSprite discSprite;

	private bool isActive;

	// Use this for initialization
	void Start ()
	{
		discSprite = GetComponent<tk2dSprite>();
		animationState = 0;
		timeElapsed = 0;
		stateLength = 0.2f;
		
		discSprite.color = new Color(1f, 1f, 1f, 0f);
		this.isActive = false;
	}
	
	// Update is called once per frame
	void Update ()
	{
		timeElapsed += Time.deltaTime;
		
		// Clamping holds the tween at its end value on the frame that overshoots the state length.
		// For example, 0.23 s elapsed is evaluated as 0.2.
		float timeTemp = Mathf.Min(timeElapsed, stateLength);
		
		switch(this.animationState)
		{
			// State 0 is idle and leaves the sprite and transform as they are.
			case 0:
				return;
			
			case 1: // appear
				float alpha1 = (float)Tweening.Linear(timeTemp, 0d, 0.7f, stateLength);
				float scale1 = (float)Tweening.CubicEaseOut(timeTemp, 0d, 1.2f, stateLength);
				
				if(timeElapsed >= stateLength)
				{
					this.animationState = 2;
					timeElapsed = 0f;
				}
				
				this.discSprite.color = new Color(1f, 1f, 1f, alpha1);
				this.transform.localScale = new Vector3(scale1, scale1);
			break;
			
			case 2: // disappear
				// The alpha fades from 0.7 to 0 while the scale settles from 1.2 to 1.
				float alpha2 = (float)Tweening.Linear(timeTemp, 0.7f, -0.7d, stateLength);
				float scale2 = (float)Tweening.CubicEaseIn(timeTemp, 1.2f, -0.2f, stateLength);
				
				if(timeElapsed >= stateLength)
				{
					this.animationState = 0;
					timeElapsed = 0f;
				}

				this.discSprite.color = new Color(1f, 1f, 1f, alpha2);
				this.transform.localScale = new Vector3(scale2, scale2);
			break;
			
			case 3: // Rotate appear
				float alpha3 = (float)Tweening.Linear(timeTemp, 0, 0.7f, stateLength);
				// Starts from the angle captured in Rotate, so a disc at 90 degrees ends at 0.
				float delta3 = (float)Tweening.Linear(timeTemp, lastRotatePosition, -90d, stateLength);
				
				if(timeElapsed >= stateLength)
				{
					this.animationState = 4;
					timeElapsed = 0f;
				}
				
				this.discSprite.color = new Color(1f, 1f, 1f, alpha3);
				this.transform.rotation = Quaternion.Euler(0f, 0f, delta3);
			break;

			case 4: // Rotate disappear
				// The alpha fades from the 0.7 that state 3 ends at.
				float alpha4 = (float)Tweening.Linear(timeTemp, 0.7d, -0.7d, stateLength);

				if(timeElapsed >= stateLength)
				{
					this.animationState = 0;
					timeElapsed = 0f;
				}

				this.discSprite.color = new Color(1f, 1f, 1f, alpha4);
			break;
		}
	}
	
	public void Call(float _x, float _y)
	{
		this.transform.localPosition = new Vector3(_x, _y);
		this.isActive = true;
		this.animationState = 1;
		this.timeElapsed = 0f;
	}
	
	public void Rotate()
	{
		this.isActive = true;
		// Reading the current z angle lets consecutive rotations accumulate rather than restart
		// from zero.
		this.lastRotatePosition = this.transform.rotation.eulerAngles.z;
		this.animationState = 3;
		this.timeElapsed = 0f;
	}
	
	public void Remove()
	{
		// Only an active disc fades out, so repeated Remove calls do not restart the fade.
		if(!this.isActive)
			return;
		
		this.animationState = 4;
		this.timeElapsed = 0f;
		
		this.isActive = false;
	}
}
