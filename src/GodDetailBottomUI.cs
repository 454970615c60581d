/*
 * Fills the god detail footer from a GodBaseInfo. It rebuilds the god icon only when the god or
 * its star changes, then shows level, attack, HP and recovery, a star row and a soul progress bar.
 * Without serialized god data the stats read "???" and the soul target comes from the rarity
 * table's -1 entry. With data, a god at the server star limit shows a max-star tip and a full bar.
 * Both the star limit and the per-rarity soul needs come from ServerSettingManager.Instance.
 */
using UnityEngine;

public class GodDetailBottomUI : DetailBottomUI {
	public GodDetailPage_v2 detail;
	public int godstar=0;
	public string godId = string.Empty;

	[Header("- UI -")]
	public UIWidget iconPlace;
	public UILabel lvCur;
	public UILabel lvMax;
	public UILabel fragment;
	public UIProgressBar fragBar;
	public UILabel atk;
	public UILabel hp;
	public UILabel rhp;
	public UISprite[] stars;
	public UIGrid starsGrid;

	/// <summary>
	/// The icon is rebuilt when the pet id differs from the cached godId or, for a god with
	/// serialized data, when its star id differs from godstar. Repeated calls for the same god keep
	/// the existing icon.
	/// </summary>
	public void Set(GameEngine_Pet.GodBaseInfo god)
	{
		//icon
		if (!god.pet_id.Equals(godId) || ( god.SerialGodData != null && god.SerialGodData.starData.Id != godstar ) )
        {			
            godId = god.pet_id;

            if (god.SerialGodData != null)
				godstar = god.SerialGodData.starData.Id;
            
            // Old icons are removed first, so the freshly instantiated prefab copy is the only
            // child, reset under iconPlace and drawn at depth 20.
            Utility.DestroyChildren(iconPlace.transform);
            var iconGo = GameObject.Instantiate(detail.prefabIcon);
            iconGo.transform.parent = iconPlace.transform;
            iconGo.transform.Reset();
            var icon = iconGo.GetComponent<GodIcon>();
            icon.SetGodIcon(god, false);
            icon.SetDepth(20);
        }
 
		int maxStar = ServerSettingManager.Instance.god_star_limit;

        //熔魂進度正式的Json
        GameEngine_Pet.GodSerializedData serialGod = god.SerialGodData;
        if(serialGod == null)
        {
            lvCur.text = "???";
            lvMax.text = "???";
            atk.text = "???";
            hp.text = "???";
            rhp.text = "???";
            fragment.text = "- / -";
            fragBar.value = 0f;
            //星等
            for (int i = 0; i < this.stars.Length; i++) {
                //level
                stars[i].gameObject.SetActive(i <= maxStar);
                //icon
                stars[i].spriteName = (i >= 0) ? "Star_Off" : "Star";
            }
            starsGrid.repositionNow = true;

            //碎片
            int getStar = ServerSettingManager.Instance.dict_AllPetRaritySettings[god.rarity][-1].PetGodSpiritNeeded;
            // Clamping keeps the bar within 0 to 1: 30 souls against a need of 20 shows "30 / 20"
            // with a full bar.
            fragment.text = string.Format("{0} / {1}", god.starSoul, getStar);
            fragBar.value = Mathf.Clamp01((float)god.starSoul / getStar);
        }else{
            GodStarData starData = serialGod.starData;
            int levelstar = starData.Id;
            
            lvCur.text = serialGod.currentLv.ToString();
            lvMax.text = serialGod.maxLv.ToString();
            atk.text = serialGod.Attack.ToString();
            hp.text = serialGod.FullHP.ToString();
            rhp.text = serialGod.RecoveryHP.ToString();

            //碎片
            if(levelstar >= maxStar){
                // A star id at or past the limit counts as maxed; with a limit of 5, star 5 shows
                // the tip and a full bar.
                fragment.text = Localization.Get("pet_starmax_tips"); //"星等满阶";
                fragBar.value = 1f;
            }else{
                // The requirement is read from the rarity's entry keyed by the current star id,
                // for example [rarity][2] at star 2.
                int getStar = ServerSettingManager.Instance.dict_AllPetRaritySettings[god.rarity][levelstar].PetGodSpiritNeeded;
                if(starData.Id == -1) { 
                    getStar= ServerSettingManager.Instance.dict_AllPetRaritySettings[god.rarity][starData.Id].PetGodSpiritNeeded;
                }
                fragment.text = string.Format("{0} / {1}", serialGod.starSoul, getStar);
                fragBar.value = Mathf.Clamp01((float)serialGod.starSoul / getStar);
            }

            //星等
            for (int i = 0; i < this.stars.Length; i++) {
                //level
                stars[i].gameObject.SetActive( i <= maxStar);
                //icon
                stars[i].spriteName = (i > levelstar) ? "Star_Off" : "Star";
            }
            // Stars with an index up to maxStar are shown, and those up to levelstar are lit. With
            // maxStar 5 and levelstar 2, six stars show and the first three are lit; the grid is
            // then flagged to lay them out on its next update.
            starsGrid.repositionNow = true;
        }
        
	}
}
