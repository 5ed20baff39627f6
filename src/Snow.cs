/*
 * Animates one snowflake falling through a rectangle centered on the origin, with its size,
 * opacity, speed and sideways drift chosen randomly in Init. Init must follow Awake so the sprite
 * exists.
 */
using UnityEngine;

public class Snow : MonoBehaviour {
	private float wind;
	private float speed;
	private float blur;
	private float opacity;
	
	private float random;
	private bool changed;
	
	private float angle;
	private float angle2 = 8f;
	private float vy;
	
	private float scaleFactor;
	
	private float areaWidth;
	private float areaHeight;

	private tk2dSprite snowSprite;
	// Use this for initialization
	void Start ()
	{
	}

	void Awake()
	{
		snowSprite = this.gameObject.GetComponent<tk2dSprite>();
	}
	
	public void Init(float _areaWidth, float _areaHeight, float _scaleMax)
	{
		areaWidth = _areaWidth;
		areaHeight = _areaHeight;
		scaleFactor = _scaleMax;

		Reset();

		Vector3 pos = this.transform.position;

		pos.x = Random.Range(0f, 1f) * (areaWidth / 2) * Random.Range(-1f, 1f);
		pos.y = areaHeight / 2 + Random.Range(0, 100);

		this.transform.position = pos;
	}
	
	void Reset()
	{
		// Random.Range with ints excludes the maximum, so vy falls between 1.0 and 1.9.
		vy = Random.Range(10, 20) / 10f;
		
		float sinus1 = Mathf.Sin(angle2) * 8f;
		float sinus2 = Mathf.Sin(angle) * sinus1;
		
		wind = sinus2 / 2f;
		
		angle += 0.2f;
		angle2 += 0.22f;
		
		// The product of two uniforms times two lies in 0 to 2 and favors small values. For
		// example, random 0.5 gives a speed of 1.5 times vy, an opacity of 0.5 and a base scale of
		// 0.25 plus scaleFactor.
		random = Random.Range(0f, 1f) * Random.Range(0f, 1f) * 2f;
    	speed = (random + 1f) * vy;
    	
    	opacity = random >= 1 ? 1 : ((2 - random * 2) / 2);
    	
    	wind = (Random.Range(0f, 1f) * 2f - 1f) + wind;
		float baseScale = random / 2f + scaleFactor;

		float y;

    	y = baseScale * (Mathf.Abs(Random.Range(0f, 1f) - 0.5f) + 0.5f);
    			
		snowSprite.color = new Color(1f, 1f, 1f, opacity);
		this.gameObject.transform.localScale = new Vector3(baseScale, y);
	}
	
	// Update is called once per frame
	void Update ()
	{
		if(Global.PAUSE)
			return;
		
		Vector3 pos = this.transform.position;
		pos.x += wind;
		pos.y -= speed;

		// Leaving the sides or the bottom respawns the flake 50 units above the top at a random x.
		if(pos.x < -(areaWidth / 2) || pos.x > (areaWidth / 2) || pos.y < -(areaHeight / 2))
		{
			pos.x = Random.Range(0f, 1f) * (areaWidth / 2) * Random.Range(-1f, 1f);
			pos.y = areaHeight / 2 + 50f;
		}

		this.transform.position = pos;
	}
}
