/*
 * Fills a reward-result popup with localized text and a fixed pet reward icon, then plays a
 * level-up sound and scale animation on that icon. Setup does the filling and starts the animation
 * directly. OnEnable can replay it once through the _playAni flag. OnClose notifies any
 * OnPageClose subscriber after the base close has run.
 */
using System.Collections.Generic;
using GameEngine_Pet;
using UnityEngine;

public class FragmentSummonTipsPopup : PopupPageContainer
{

    public FragmentSummonTipsPopup.OnPageCloseDelegate OnPageClose;

    [SerializeField]
    private SummonResultIcon m_ResultIcon;
    [SerializeField]
    private GameObject m_RewardIconPref;
    [SerializeField]
    private UIGrid m_Grid;
    [SerializeField]
    private GameObject m_BtnBar;
    [SerializeField]
    private GameObject m_TopBar;
    [SerializeField]
    private UILabel m_LabConfirm;
    public UILabel message1;
    public UILabel message2;

    /// <summary>
    /// One-shot request: when it is true at enable time, OnEnable clears it before playing, so a
    /// later re-enable does not replay the animation.
    /// </summary>
    private bool _playAni;

    private void playAnimation()
    {
        SoundManger.PlaySound(SoundManger.SoundEffectType.func_guild_buildingLevelUp);
        // Runs as a coroutine on this component, so it stops if the popup object is disabled or
        // destroyed before the animation ends.
        StartCoroutine(AnimationManager.PlayLevelUpAnimation(m_ResultIcon.transform, 0.6f, Vector3.zero, 10500));
    }

    public override void OnClose()
    {
        base.OnClose();
        if (OnPageClose != null)
            OnPageClose.Invoke();
    }

    protected void OnEnable()
    {
        if (_playAni)
        {
            _playAni = false;
            playAnimation();
        }
    }

    public void Setup()
    {
        m_LabConfirm.text = Localization.Get("confirm");
        TitleLabel.text = Localization.Get("GameClearReward");
        message1.text = Localization.Get("FragmentSummonTipMsg1");
        message2.text = Localization.Get("FragmentSummonTipMsg2");

        m_ResultIcon.gameObject.SetActive(true);
        string my_Id = "1055";
        RewardData reward = new RewardData();
        reward.RewardType = RewardType.Pet;
        reward.AssetId = my_Id;
        reward.Value = 1;

        // The icon is filled only when the pet's base info has been loaded; otherwise it is shown
        // and animated without reward data.
        if (ServerSettingManager.Instance.dict_AllPetBaseInfo.ContainsKey(my_Id))
        {
            CharacterBaseInfo_v2 info = ServerSettingManager.Instance.dict_AllPetBaseInfo[my_Id];
            m_ResultIcon.m_RewardIcon.SetupRewardData(reward);
            m_ResultIcon.m_RewardIcon.petIcon.lb_level.text = "1";
            m_ResultIcon.m_RewardIcon.petIcon.createStar(1);
            m_ResultIcon.m_RewardIcon.disablePopupTips = true;
            List<UISprite> stars = m_ResultIcon.m_RewardIcon.petIcon.starList;
            // Star sprites at index 0 to 2 are shown and any later ones are hidden, whatever count
            // createStar was given above.
            for (int j = 0; j < stars.Count; j++)
            {
                stars[j].enabled = j < 3; 
            }
        }

        playAnimation();
    }

    private void PlayEffect()
    {
    }

    public delegate void OnPageCloseDelegate();
}
