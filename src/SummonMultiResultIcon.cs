/*
 * One slot of the multi-summon result grid: a reward icon under a rarity cover, with a pulsing
 * "new" badge for pets and god pets and a suffix on fragment names. SetResultData fills the slot
 * and keeps the icon non-interactive; RemoveCover later hides the cover and plays the reveal
 * animation. The page reads DataReward to decide how each slot is revealed.
 */
using UnityEngine;

public class SummonMultiResultIcon : SummonResultIcon {
    private const string RARITY_COVER_SPRITENAME = "Summon_Card_";
    [SerializeField]
    protected UISprite m_NewIcon;
    [SerializeField]
    protected UISprite m_RarityCover;
    private RewardData _rewardData;
    private TweenScale tween;

    
    void setRarityCover(int Rarity)
    {
        // Sprite name is the prefix plus the name of the rarity the int is cast to.
        m_RarityCover.spriteName = RARITY_COVER_SPRITENAME + Converter.GetRarityName((GameEngine_Pet.Rarity)Rarity);
    }

    public void SetResultData(RewardData data)
    {
        _rewardData = data;
        m_RewardIcon.SetupRewardData(_rewardData);
        // Tooltips and the collider stay off while covered; the page turns tooltips back on once
        // every slot is revealed.
        m_RewardIcon.disablePopupTips = true;
        m_RewardIcon.GetComponent<BoxCollider>().enabled = false;
        m_RarityCover.gameObject.SetActive(true);
        m_RarityCover.GetComponent<BoxCollider>().enabled = false;
        // Rewards with no PetData fall back to rarity 0 for the cover.
        setRarityCover(m_RewardIcon.petIcon.PetData == null? 0 : m_RewardIcon.petIcon.PetData.defaultStar);
        // new sign
        m_NewIcon.gameObject.SetActive(_rewardData.RewardType == RewardType.GodPet || _rewardData.RewardType == RewardType.Pet);

        // The tween is built on first use and reused on later refills, so repeated calls do not
        // stack tweens.
        if(tween == null)
        {
            tween = CommonMethod.scaleTo(m_NewIcon.gameObject, EAnimation.BATTLE_SELECTION_NEW_ICON_SCALE, 
                EAnimation.BATTLE_SELECTION_NEW_ICON_SCALE_TWEEN_DURATION, 0.0f, UITweener.Style.PingPong, UITweener.Method.EaseOut);
        } 
        tween.enabled = true;

        if (m_PetName != null)
        {
            string assetName = Converter.GetAssetName(_rewardData.RewardType,_rewardData.AssetId);
            // Pet and god fragments get a suffix so they read differently from the whole pet.
            if(_rewardData.RewardType == RewardType.PetFragment || _rewardData.RewardType == RewardType.GodFragment)
                assetName += "(碎片)";
            m_PetName.text = assetName;
        }
    }

    public void RemoveCover()
    {
        if(m_RarityCover != null)
            m_RarityCover.gameObject.SetActive(false);

        StartCoroutine(AnimationManager.PlayLevelUpAnimation(gameObject.transform, 0f, Vector3.zero, 2000));
    }

    public RewardData DataReward
    {
        get { return _rewardData; } 
    }
    
}
