/*
 * Shows summon rewards in a popup. SetupSummonResult reads the JSON rewards array. With more than
 * one reward, it fills a grid with one icon per reward and moves the bars to the large layout.
 * With one reward, it fills the single result icon instead. A single pet or god-pet reward also
 * plays a level-up sound and animation: at once if the popup is active, otherwise deferred to
 * OnEnable through _playAni. Closing refreshes the bottom-bar tutorial finger during the TeamEdit
 * step and raises OnPageClose.
 */
using UnityEngine;
using SimpleJSON;

public class SummonResultPopup : PopupPageContainer {
    #region Event Delegate
    public delegate void OnPageCloseDelegate();
    #endregion

    #region Event Object
    public OnPageCloseDelegate OnPageClose;
    #endregion
    
    #region Property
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
    [SerializeField]
    private GameObject _summonResultPrefab;

    /// <summary>
    /// Local y positions for the button bar and top bar: the normal pair for one reward, the large
    /// pair for a grid of several.
    /// </summary>
    private const float NORMAL_SIZE_BTM_POSITION = -165f;
    private const float NORMAL_SIZE_TOP_POSITION = 206f;
    private const float LARGE_SIZE_BTM_POSITION = -300f;
    private const float LARGE_SIZE_TOP_POSITION = 340;
    /// <summary>
    /// Set when an animation is requested while the popup is inactive. OnEnable consumes it once.
    /// </summary>
    private bool _playAni;
    #endregion

    private void playAnimation()
    {
        SoundManger.PlaySound(SoundManger.SoundEffectType.func_guild_buildingLevelUp);
        StartCoroutine(AnimationManager.PlayLevelUpAnimation(m_ResultIcon.transform, 0.6f, Vector3.zero, 2000));
    }

	// Use this for initialization
	protected void Start () {
        
        base.Start();
    }
	
	public override void OnClose () {
        // The base close runs first, then the tutorial check, and the OnPageClose callback last.
        base.OnClose();
        if (TutorialManager.CurrentTutorial.CurrentTutorialStep() == TutorialStepID.TeamEdit)
        {
            MainSceneController.CheckTutorialFingerBottomBar();
        }
        if (OnPageClose != null)
        {
            OnPageClose();
        }
	}

    protected void OnEnable()
    {
        if (_playAni)
        {
            // The flag is cleared before playing, so enabling the popup again does not replay the
            // animation.
            _playAni = false;
            playAnimation();
        }
    }

    /// <summary>
    /// {{"rewards":[{Data}]}}, {Data} JSONArray<regardData.JsonDump> 
    /// </summary>
    /// <param name="node"></param>
    public void SetupSummonResult(JSONNode node, string Title = "")
    {
        m_LabConfirm.text = Localization.Get("confirm");

        if (node != null)
        {
            // Without a rewards entry, only the confirm label is set.
            if (node["rewards"] != null)
            {
                JSONArray rewards = node["rewards"].AsArray;

                if (rewards.Count > 1)
                {
                    TitleLabel.text = Localization.Get("multiDraw");
                    m_BtnBar.transform.localPosition = new Vector3(0, LARGE_SIZE_BTM_POSITION);
                    m_TopBar.transform.localPosition = new Vector3(0, LARGE_SIZE_TOP_POSITION);
                    m_ResultIcon.gameObject.SetActive(false);
                    foreach (JSONNode itemNode in rewards)
                    {
                        // Each icon is parented to the grid and its scale reset to one. The grid
                        // is repositioned once, after all icons exist.
                        GameObject obj = Instantiate(m_RewardIconPref);
                        RewardIconController ric = obj.GetComponent<RewardIconController>();
                        ric.SetupRewardData(new RewardData(itemNode));
                        obj.transform.parent = m_Grid.transform;
                        obj.transform.localScale = Vector3.one;
                    }
                    m_Grid.Reposition();
                }
                else
                {
                    // An empty Title, the default, falls back to the localized single-draw text.
                    TitleLabel.text = (Title == string.Empty) ? Localization.Get("singleDraw") : Title;
                    m_BtnBar.transform.localPosition = new Vector3(0, NORMAL_SIZE_BTM_POSITION);
                    m_TopBar.transform.localPosition = new Vector3(0, NORMAL_SIZE_TOP_POSITION);
                    m_ResultIcon.gameObject.SetActive(true);
                    RewardData data = new RewardData(rewards[0]);
                    m_ResultIcon.SetResultData(data);
					
                    if(data.RewardType == RewardType.Pet || data.RewardType == RewardType.GodPet){
                        // A coroutine cannot start on an inactive object, so the animation waits
                        // for OnEnable instead.
                        if (this.isActiveAndEnabled)
                        {
                            playAnimation();
                        }
                        else
                        {
                            _playAni = true;
                        }
                    }
                }
            }
        }
    }

    private void PlayEffect()
    {

    }
}
