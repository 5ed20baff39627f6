using UnityEngine;

/// <summary>
/// Only holds a grid position.
/// </summary>
public class RotateButton : MonoBehaviour
{
	public int col;
	public int row;

	// Use this for initialization
	void Start ()
	{
	}
	
	// Update is called once per frame
	void Update ()
	{
	}
}
