/*
 * Shows a marble-colored hint sprite for one grid cell and dims it when a compared marble color
 * differs. SetColorHintSprite relies on Awake having already fetched the sprite.
 */
using UnityEngine;
using TouchScript.Gestures;

public class ColorHint : MonoBehaviour
{
	[HideInInspector] public int row;
	[HideInInspector] public int col;
	[HideInInspector] public string color;

	private int animationState;
	private float timeElapsed;
	private float stateLength;

	private tk2dSprite colorHintSprite;
	// Use this for initialization
	void Start ()
	{
	}

	void Awake ()
	{
		colorHintSprite = GetComponent<tk2dSprite>();
	}
	
	// Update is called once per frame
	void Update ()
	{
	}

	public void SetColorHintSprite (int _col, int _row, string _color)
	{
		col = _col;
		row = _row;
		color = _color;

		colorHintSprite.SetSprite("marble_" + color);
	}

	public void CheckMatch (string _color)
	{
		Debug.Log ("MY COLOR : " + color);
		Debug.Log ("MARBLE COLOR : " + _color);
		// The color names must match exactly. A match restores full opacity, and anything else,
		// including null, drops the alpha to half.
		if(_color == color)
		{
			Debug.Log("SAME");
			colorHintSprite.color = new Color(1f, 1f, 1f, 1f);
		}
		else
		{
			Debug.Log("NOT SAME");
			colorHintSprite.color = new Color(1f, 1f, 1f, 0.5f);
		}
	}

}
