/*
 * Shows one battle mission result: its reward icon, a description looked up from the system
 * config, and a crown and status marker. Setting Status stores the value and redraws at once.
 * Just_Get also starts a short crown animation with a sound. Awake starts every cell at Not_Get.
 */
using GameEngine_Battle;

using System.Collections;

using UnityEngine;

public class MissionResultCell : MonoBehaviour
{
	//----------------------------------------
	// define
	//----------------------------------------
	public enum MissionStatus
	{
		Not_Get = 0,
		Just_Get = 1,
		Got = 2,
	}

	//----------------------------------------
	// public
	//----------------------------------------
	public RewardData RewardData;

	//----------------------------------------
	// protected
	//----------------------------------------
	// component
	[SerializeField]
	protected RewardIconController _rewardIcon;
	[SerializeField]
	protected UISprite _crownSprite;
	[SerializeField]
	protected UILabel _descriptionLabel;
	[SerializeField]
	protected UISprite _statusSprite;

	[SerializeField]
	protected GameObject _lightBurst;

	//----------------------------------------
	// private
	//----------------------------------------
	private MissionStatus _status;

	/// <summary>
	/// The setter redraws even when the value is unchanged, so assigning Just_Get again restarts
	/// the animation.
	/// </summary>
	public MissionStatus Status
	{
		get { return _status; }
		set
		{
			_status = value;
			updateStatusUI();
		}
	}

	//----------------------------------------
	// function
	//----------------------------------------

	// ------ lifecycle ------
	private void Awake()
	{
		// Because this goes through the property, Awake already hides the status sprite before any
		// mission is imported.
		Status = MissionStatus.Not_Get;
	}

	private void Start()
	{

	}

	private void Update()
	{

	}

	// ------ void ------
	public void ImportMission(BattleMission mission)
	{
		RewardData = mission.RewardData;
		_rewardIcon.SetupRewardData(mission.RewardData);
		// The config is read as sys config, then battle_mission_setting, then the mission id, then
		// description. That value is used as a localization key.
		_descriptionLabel.text = Localization.Get(Config.CurrentSetting[ConfigKey.kSysConfig]["battle_mission_setting"][mission.MissionId]["description"].Value);
	}

	private void updateStatusUI()
	{
		switch (_status)
		{
			case MissionStatus.Got:
				_crownSprite.spriteName = "Crown_On_B";
				_statusSprite.spriteName = "Got2";
				// Got sets full alpha here; Just_Get leaves alpha to the coroutine, which starts
				// it at 0 and enables the alpha tween.
				_statusSprite.alpha = 1;
				_statusSprite.width = 100;
				_statusSprite.height = 35;

				break;

			case MissionStatus.Just_Get:

				_crownSprite.spriteName = "Crown_Off_B";
				_statusSprite.spriteName = "Text_Get";
				_statusSprite.width = 100;
				_statusSprite.height = 44;

				// StartCoroutine needs an active GameObject, so Just_Get should be set only while
				// the cell is active.
				StartCoroutine(justGetAnimation());
				break;

			case MissionStatus.Not_Get:
			default:
				_crownSprite.spriteName = "Crown_Off_B";
				_statusSprite.spriteName = string.Empty;
				_statusSprite.alpha = 0;

				break;
		}
	}

	IEnumerator justGetAnimation()
	{
		AudioSource audio;
		SoundManger.PlaySound(SoundManger.SoundEffectType.battle_get_crown);
		_statusSprite.alpha = 0;
		_lightBurst.gameObject.SetActive(true);
		audio = _lightBurst.GetComponentInChildren<AudioSource>();
		if (audio != null)
		{
			// The burst's own audio is muted; the crown sound above plays through SoundManger
			// instead.
			audio.volume = 0.0f;
		}
		_statusSprite.GetComponent<TweenScale>().enabled = true;
		_statusSprite.GetComponent<TweenAlpha>().enabled = true;

		// The crown grows to 1.2 over 0.30 s, switches to the lit sprite, shrinks to 0.8 over 0.10
		// s and settles at 1.0 over 0.05 s, about 0.45 s in all.
		CommonMethod.scaleTo(_crownSprite.gameObject, new Vector3(1.2f, 1.2f, 1.2f), 0.30f, 0, UITweener.Style.Once, UITweener.Method.Linear);

		yield return new WaitForSeconds(0.30f);

		_crownSprite.spriteName = "Crown_On_B";

		CommonMethod.scaleTo(_crownSprite.gameObject, new Vector3(0.8f, 0.8f, 0.8f), 0.10f, 0, UITweener.Style.Once, UITweener.Method.Linear);

		yield return new WaitForSeconds(0.10f);

		CommonMethod.scaleTo(_crownSprite.gameObject, new Vector3(1f, 1f, 1f), 0.05f, 0, UITweener.Style.Once, UITweener.Method.Linear);

		// The coroutine ends one frame after starting the last scale tween, without waiting for
		// that tween to finish.
		yield return null;
	}
}
