using UnityEngine;

/// <summary>
/// A goal marker whose sprite follows its colour.
/// </summary>
public class Key : MonoBehaviour
{
	public int row;
	public int col;
	public string color;
	public tk2dSprite keySprite;

	// Use this for initialization
	void Start ()
	{
	}
	
	// Update is called once per frame
	void Update ()
	{
	}

	public void ChangeColor(string _color)
	{
		color = _color;
		// Needs a sprite named "goal_" plus the colour, for example "goal_blue".
		keySprite.SetSprite("goal_" + color);
	}
}
