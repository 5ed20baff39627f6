/*
 * Handles one stage tile on the selection screen. SetStageButton reads the stored status for the
 * current difficulty and shows it. Tapping an unlocked tile sets the current stage and opens the
 * game screen.
 */
using UnityEngine;

public class StageSelectButton : MonoBehaviour {
	public tk2dSprite _button;
	public tk2dTextMesh _levelText;
	public tk2dTextMesh _levelTextShadow;
	
	[HideInInspector]
	public string _stageStatus;
	/// <summary>
	/// One-based, as shown on the tile; the stored status and Global.CURRENT_STAGE use _stageNumber
	/// - 1.
	/// </summary>
	public int _stageNumber;
	
	private SoundManager _soundManager;
	Main _main;
	
	// Use this for initialization
	void Start () {
		GetComponent<tk2dUIItem>().OnClick += OnStageClick;
		_main = GameObject.Find("Main").GetComponent<Main>();
		_soundManager = GameObject.Find("SoundManager").GetComponent<SoundManager>();
	}
	
	// Update is called once per frame
	void Update () {
	
	}
	
	void OnStageClick () {
		// "black" marks a locked stage: a tap does nothing and plays no sound.
		if (_stageStatus == "black") {
			return;
		}
		else {
			_soundManager.PlaySFX("SFX_BUTTON_TAP");
			Global.CURRENT_STAGE = _stageNumber -1;
			_main.ChangeScreen("Game");
		}
	}
	
	public void SetStageButton () {
		if (Global.CURRENT_LEVEL == "easy") {
			_stageStatus = SaveManager.EASY_STAGE_STATUS[_stageNumber-1];
		}
		else if (Global.CURRENT_LEVEL == "normal") {
			_stageStatus = SaveManager.NORMAL_STAGE_STATUS[_stageNumber-1];
		}
		else if (Global.CURRENT_LEVEL == "hard") {
			_stageStatus = SaveManager.HARD_STAGE_STATUS[_stageNumber-1];
		}
		
		Debug.Log("SET SPRITE : " + _stageStatus);
		// The status string also serves as the sprite name.
		_button.SetSprite(_stageStatus);
		
		// Locked tiles show no number.
		if (_stageStatus == "black") {
			_levelText.text = string.Empty;
			_levelTextShadow.text = string.Empty;
		}
		else {
			_levelText.text = _stageNumber.ToString("0");
			_levelTextShadow.text = _stageNumber.ToString("0");
		}
	}
}
