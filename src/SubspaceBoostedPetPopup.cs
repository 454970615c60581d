/*
 * Shows the boosted-pet popup. Start fills the title, the tips and the token icon, then SetData
 * adds one SubspaceBoostedPetBar for each bonus pet entry in the current subspace setting.
 */
using UnityEngine;
using System.Collections.Generic;
public class SubspaceBoostedPetPopup : PopupPageContainer {
	public UIGrid boostedPetGrid;
	public UILabel tipsLabel;
	public UILabel attackTipsLabel;
	public AssetIconModule tokenIcon;
	public UILabel tokenTipsLabel;

	protected override void Start () {
		base.Start ();
		TitleLabel.text = Localization.Get("SubspaceBoostedPetTitle");
		tipsLabel.text = Localization.Get("SubspaceBoosterTips");
		attackTipsLabel.text = Localization.Get("SubspaceBoosterAttackTips");
		tokenIcon.SetAsset(SubspaceManager.Instance.gachaSetting.drawOnceCost.First().RewardType,SubspaceManager.Instance.gachaSetting.drawOnceCost.First().AssetId);
		tokenTipsLabel.text = Localization.Get("SubspaceBoosterTokenTips");
		SetData();
	}
	public void SetData(){
		// Each entry's key is passed to its bar as the pet id. The grid is repositioned only once,
		// after every bar has been parented to it.
		foreach(KeyValuePair<string,SubspaceBoostedPetSetting> item in SubspaceManager.CurrentSubspaceSetting().bonusPetSettings){
			GameObject obj = Instantiate(Resources.Load("Prefabs/Pages UI/SubspaceEvent/SubspaceBoostedPetBar") as GameObject);
			obj.transform.parent = boostedPetGrid.transform;
			obj.transform.Reset();
			SubspaceBoostedPetBar bar = obj.GetComponent<SubspaceBoostedPetBar>();
			bar.SetData(item.Key);
		}
		boostedPetGrid.Reposition();
	}
}
