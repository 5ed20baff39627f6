/*
 * Holds one grid marble (its cell, color name and sprite) and turns touch gestures into calls on
 * Game. A press flashes a brightness overlay and reports the cell. A pan is reduced to a first and
 * a second direction, and only an L-shaped pair such as RIGHT_DOWN is reported on release. The
 * flash is a two-step tween in Update that freezes while Global.PAUSE is set, and SetMarble must
 * run before any gesture so the Game reference exists.
 */
using UnityEngine;
using TouchScript.Gestures;

public class Marble : MonoBehaviour
{
	[HideInInspector] public int row;
	[HideInInspector] public int col;
	[HideInInspector] public string color;

	public tk2dSprite marbleSprite;
	public tk2dSprite brightnessSprite;

	private int animationState;
	private float timeElapsed;
	private float stateLength;
	private float _lastPanX;

	private string[] direction;

	[HideInInspector] public float startX;
	[HideInInspector] public float fromX;
	[HideInInspector] public float destinationX;

	[HideInInspector] public float startY;
	[HideInInspector] public float fromY;
	[HideInInspector] public float destinationY;

	private Game _game;

	// Use this for initialization
	void Start ()
	{
		animationState = 0;
		timeElapsed = 0f;
		stateLength = 0.3f;

		brightnessSprite.color = new Color(1f, 1f, 1f, 0f);

		GetComponent<PanGesture>().Panned += OnMarblePanned;
		GetComponent<PanGesture>().PanCompleted += OnMarblePanComplete;
		GetComponent<PressGesture>().Pressed += OnMarbleSelect;
		GetComponent<FlickGesture>().Flicked += OnRotate;

		// Slot 0 holds the first direction of the pan and slot 1 the perpendicular direction that
		// follows. "none" marks a slot not yet decided.
		direction = new string[]{"none", "none"};
	}

	public void SetMarble(int _col, int _row, string _color, Game _game)
	{
		row = _row;
		col = _col;
		color = _color;
		marbleSprite.SetSprite("marble_" + color);

		// Only the first Game passed is kept; later calls update the cell and color but not the
		// reference.
		if(this._game == null)
		{
			this._game = _game;
		}
	}

	public void ResetMarble()
	{

	}

	public void ChangeColor(string _color)
	{
		color = _color;
		marbleSprite.SetSprite("marble_" + color);
	}

	void OnMarblePressed (object sender, System.EventArgs eventArgs)
	{
		if(Global.PAUSE)
			return;
		
		_game.OnMarbleSelect(this.row, this.col);
	}



	void OnMarblePanned (object sender, System.EventArgs eventArgs)
	{
		PanGesture gesture = sender as PanGesture;

		// Each event's delta is judged on its own. The larger axis picks the first direction once
		// it passes Global.SPIN_TOLERANCE: with a tolerance of 5, a delta of (12, 3) gives RIGHT.
		// Smaller deltas leave the slot undecided.
		if(direction[0] == "none")
		{
			if(Mathf.Abs(gesture.LocalDeltaPosition.x) > Mathf.Abs(gesture.LocalDeltaPosition.y))
			{
				if(gesture.LocalDeltaPosition.x > Global.SPIN_TOLERANCE)
				{
					direction[0] = "RIGHT";
				}
				else if(gesture.LocalDeltaPosition.x < -Global.SPIN_TOLERANCE)
				{
					direction[0] = "LEFT";
				}
			}
			else
			{
				if(gesture.LocalDeltaPosition.y > Global.SPIN_TOLERANCE)
				{
					direction[0] = "UP";
				}
				else if(gesture.LocalDeltaPosition.y < -Global.SPIN_TOLERANCE)
				{
					direction[0] = "DOWN";
				}
			}
		}
		else if(direction[1] == "none")
		{
			if(direction[0] == "RIGHT" || direction[0] == "LEFT")
			{
				if(gesture.LocalDeltaPosition.y > Global.SPIN_TOLERANCE)
				{
					direction[1] = "UP";
				}
				else if(gesture.LocalDeltaPosition.y < -Global.SPIN_TOLERANCE)
				{
					direction[1] = "DOWN";
				}
			}
			else if(direction[0] == "UP" || direction[0] == "DOWN")
			{
				if(gesture.LocalDeltaPosition.x > Global.SPIN_TOLERANCE)
				{
					direction[1] = "RIGHT";
				}
				else if(gesture.LocalDeltaPosition.x < -Global.SPIN_TOLERANCE)
				{
					direction[1] = "LEFT";
				}
			}
		}
	}

	void OnMarblePanComplete (object sender, System.EventArgs eventArgs)
	{
		string dirInput = direction[0] + "_" + direction[1];

		
		// A straight pan yields a pair like RIGHT_none, which matches none of the eight, so
		// nothing is sent.
		if (dirInput == "RIGHT_DOWN" || dirInput == "RIGHT_UP" || dirInput == "LEFT_DOWN" || dirInput == "LEFT_UP" ||
		    dirInput == "DOWN_RIGHT" || dirInput == "DOWN_LEFT" || dirInput == "UP_RIGHT" || dirInput == "UP_LEFT")
		{
			this._game.OnMarbleRelease(dirInput);
		}
		
		direction[0] = "none";
		direction[1] = "none";
	}

	void OnMarbleSelect(object sender, System.EventArgs eventArgs)
	{
		if(Global.PAUSE)
			return;
		
		Brightness ();
		_game.OnMarbleSelect(this.col, this.row);
	}

	void OnRotate (object sender, System.EventArgs eventArgs)
	{
	}

	public void Brightness()
	{
		brightnessSprite.color = new Color(1f, 1f, 1f, 0f);
		animationState = 1;
		timeElapsed = 0;
	}
	
	// Update is called once per frame
	void Update ()
	{
		// Returning before adding deltaTime freezes the flash where it is while paused.
		if(Global.PAUSE)
		{
			return;
		}
		
		timeElapsed += Time.deltaTime;
		
		float timeTemp = Mathf.Min(timeElapsed, stateLength);
		
		switch(this.animationState)
		{
			case 0:
				return;

			case 1: // appear
				// Alpha rises from 0 to 0.8 over 0.3 seconds, then state 2 eases it back to 0.
				float alpha1 = (float)Tweening.CubicEaseIn(timeTemp, 0d, 0.8f, stateLength);
				
				if(timeElapsed >= stateLength)
				{
					this.animationState = 2;
					timeElapsed = 0f;
				}
				

				this.brightnessSprite.color = new Color(1f, 1f, 1f, alpha1);
			break;
			
			case 2: // disappear
				float alpha2 = (float)Tweening.CubicEaseOut(timeTemp, 0.8f, -0.8f, stateLength);
				
				if(timeElapsed >= stateLength)
				{
					this.animationState = 0;
					timeElapsed = 0f;
				}

				this.brightnessSprite.color = new Color(1f, 1f, 1f, alpha2);
			break;
		}
	}
}
