/*
 * Popup that lists the rewards of one total-win tier and lets the player claim it. SetupPageDetail
 * stores the reward id, builds one icon per reward and sets the claim button from the claimed and
 * available flags. The claim button sends the id to DeathMatchManager; on success, OnSuccessClaim
 * plays an effect and reports the id through OnDeathMatchWinRewardClaimed.
 */
using UnityEngine;

public class DeathMatchWinRewardPopup : PopupPageContainer {

	public delegate void DeathMatchWinRewardClaim(int rewardID);

	private enum RecordTab {
		Offence = 0,
		Defence = 1,
	}

	#region inspectorField

	[SerializeField]
	protected UILabel _LabelClose;

	[SerializeField]
	protected UILabel _LabelClaim;

	[SerializeField]
	protected UIButton m_BtnClaim;

	public UIGrid rewardGird;

	public UISprite board;

	#endregion



	public DeathMatchWinRewardClaim OnDeathMatchWinRewardClaimed;

	private int _rewardID;
	

	protected override void Start ()
	{
		base.Start ();
		TitleLabel.text = Localization.Get ("claim_reward");
	}
	
	public void SetupPageDetail(DeathMatchTotalWinReward rewardSetting){

		// A null setting leaves the page empty and _rewardID at 0, which makes the claim button do
		// nothing.
		if (rewardSetting != null) {

			_rewardID = rewardSetting.id;

			for (int i = 0; i < rewardSetting.rewards.Count; i++) {
				RewardIconController controller = (GameObject.Instantiate(Resources.Load("Prefabs/Common/RewardIconPrefab")) as GameObject).GetComponent<RewardIconController>();
				controller.SetupRewardData (rewardSetting.rewards [i]);
				controller.transform.parent = rewardGird.transform;
				controller.transform.localScale = new Vector3 (0.9f, 0.9f, 0.9f);
				controller.name = "RewardIcon_" + i;
			}
			board.SetDimensions (984,160 + (rewardSetting.rewards.Count / 3 + rewardSetting.rewards.Count % 3 == 0 ? 0:1) * 100);

			bool isClaimed = rewardSetting.isClaimed;
			bool isAvailable = rewardSetting.isAvailable;

			// Claimed takes priority, so a claimed reward disables the button whatever isAvailable
			// says. An unclaimed, unavailable reward keeps the claim text but stays disabled.
			if (isClaimed) {
				m_BtnClaim.isEnabled = false;
				_LabelClaim.text = Localization.Get ("claimedAlready");
			} else {
				if (isAvailable) {
					m_BtnClaim.isEnabled = true;
					_LabelClaim.text = Localization.Get ("claim");
				} else {
					if(!isClaimed && !isAvailable){
						m_BtnClaim.isEnabled = false;
						_LabelClaim.text = Localization.Get ("claim");
					}
				}


			}
		}

	}

	public void OnBtnClaimClicked(){
		// Zero is the field's default and means SetupPageDetail never received a reward.
		if (_rewardID != 0) {
			DeathMatchManager.instance.ClaimTrialWinReward(_rewardID,OnSuccessClaim);

		}
	}

	public void OnSuccessClaim(){
		Utility.hideHalfLoadingIndicator ();
		m_BtnClaim.isEnabled = false;
		_LabelClaim.text = Localization.Get ("claimedAlready");
		GameObject obj = (GameObject)GameObject.Instantiate(Resources.Load("Prefabs/Other/LvUp"));
		string anim = "play";
		SoundManger.PlaySound (SoundManger.SoundEffectType.func_guild_buildingEXP);
		// 将特效放到指定位置
		obj.transform.parent = transform;
		// The effect is placed at the popup's centre at three times its size, and its render order
		// is reset so it draws with the page.
		obj.transform.localScale = new Vector3(3f,3f,1f);
		obj.transform.localPosition = Vector3.zero;
		Utility.ResetRenderOrder(obj,1000,true);

		// 执行动画
		SkeletonAnimation comp = obj.GetComponentInChildren<SkeletonAnimation> ();
		// The effect object is scheduled for destruction only when a skeleton animation is found
		// inside it.
		if (comp != null) {
			comp.state.SetAnimation (0, anim, false);
			Destroy (obj, 4f);
		}

		// The exchange bar sets this callback so the matching box is marked opened after a claim.
		if (OnDeathMatchWinRewardClaimed != null) {
			OnDeathMatchWinRewardClaimed (_rewardID);
		}

	}
	
	public override void OnClose ()
	{
		SoundManger.PlaySound (SoundManger.SoundEffectType.btn_cancel);
		base.OnClose ();
	}
	

	
}
