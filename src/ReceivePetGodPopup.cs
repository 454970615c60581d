/*
 * Popup that fills in a reward icon and message and, for pet or god-pet rewards, plays a level-up
 * animation with a sound on the icon. If it is set up while inactive, _playAni defers the
 * animation until OnEnable. Closing it re-points the tutorial finger at the bottom bar during the
 * team edit step, then calls OnPageClose.
 */
using UnityEngine;

public class ReceivePetGodPopup : PopupPageContainer
{
    #region Type & Delegate
    public delegate void OnPageCloseDelegate();
    #endregion

    public OnPageCloseDelegate OnPageClose;

    #region SerializeField
    [SerializeField]
    private RewardIconController m_SingleRewardIcon;
    [SerializeField]
    private GameObject m_RewardIconPref;

    [SerializeField]
    private UILabel m_LabConfirm;
    [SerializeField]
    private UILabel m_LabelMessage;

    [SerializeField]
    private GameObject _summonResultPrefab;
    #endregion

    /// <summary>
    /// Set when setup runs on an inactive popup; OnEnable clears it and plays the animation once.
    /// </summary>
    private bool _playAni = false;

    private void playAnimation() {
        SoundManger.PlaySound(SoundManger.SoundEffectType.func_guild_buildingLevelUp);
        
        StartCoroutine(AnimationManager.PlayLevelUpAnimation(this.m_SingleRewardIcon.transform, 0.3f * 2f, Vector3.zero, 2000));
        
    }
    
    public override void OnClose() {
        base.OnClose();

		if (TutorialManager.CurrentTutorial.CurrentTutorialStep () == TutorialStepID.TeamEdit) {
			MainSceneController.CheckTutorialFingerBottomBar();
		}

        if (this.OnPageClose != null)
            this.OnPageClose();
    }

	protected void OnEnable() {
		if (this._playAni) {
			this._playAni = false;
			this.playAnimation();
    	}
	}

	/// <summary>
	/// A null reward only sets the two labels.
	/// </summary>
	public void SetupReceiveResult(RewardData Reward, string Message){
        m_LabConfirm.text = Localization.Get("confirm");
        m_LabelMessage.text = Message;

        if (Reward != null) {
			m_SingleRewardIcon.SetupRewardData(Reward);

			if (Reward.RewardType == RewardType.Pet || Reward.RewardType == RewardType.GodPet) {

				if (this.isActiveAndEnabled) {
					playAnimation();
				} else {
					this._playAni = true;
				}
			}
		}
	}
}
