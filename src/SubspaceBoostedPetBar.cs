/*
 * Fills one row of the boosted-pet list with a token icon, an icon for the given pet and two rows
 * of three bonus labels. The pet icon comes from the player's own pet when it is owned; otherwise
 * it comes from server base data and is marked as not summoned.
 */
using UnityEngine;

public class SubspaceBoostedPetBar : MonoBehaviour {
	public AssetIconModule tokenIcon;
	public UILabel[] attackUpLabel;
	public UILabel[] tokenUpLabel;


	public void SetData(string petId){
		tokenIcon.SetAsset(SubspaceManager.Instance.gachaSetting.drawOnceCost.First().RewardType,SubspaceManager.Instance.gachaSetting.drawOnceCost.First().AssetId);
		// The icon is parented to this bar and its transform reset, then it is moved to x = -205
		// and scaled to 1.2.
		GameObject obj = Instantiate(Resources.Load("Prefabs/Common/PetIconPrefab") as GameObject);
		obj.transform.parent = transform;
		obj.transform.Reset();
		obj.transform.localPosition = new Vector3(-205,0,0);
		obj.transform.localScale = new Vector3(1.2f,1.2f,1);
		PetIconController_v2 icon = obj.GetComponent<PetIconController_v2>();
        // PetIdMap maps a pet id to its index in PetList. If neither lookup finds the id,
        // setupIcon is not called.
        if (MainGameController.RunningGame.playerInfo.PetIdMap.ContainsKey(petId))
        {
            icon.setupIcon(MainGameController.RunningGame.playerInfo.PetList[MainGameController.RunningGame.playerInfo.PetIdMap[petId]], PetIconController_v2.Mode.Normal, false, true, false);
        }
        else if (ServerSettingManager.Instance.dict_AllPetBaseInfo.ContainsKey(petId))
        {
            icon.setupIcon(ServerSettingManager.Instance.dict_AllPetBaseInfo[petId], PetIconController_v2.Mode.Normal, false, true, false);
            icon.blackMask.SetActive(true);
            icon.notSummonedLabel.text = Localization.Get("nonSummonedPet");
            icon.notSummonedLabel.gameObject.SetActive(true);
        }
        icon.promptRoot.gameObject.SetActive(false);
		// Each label array needs at least three entries. A second argument of 0 fills the attack
		// labels and 1 fills the token labels, each using the values 1, 3 and 5.
		attackUpLabel[0].text = SubspaceManager.GetPetBonusText(petId,0,1) + "";
		attackUpLabel[1].text = SubspaceManager.GetPetBonusText(petId,0,3) + "";
		attackUpLabel[2].text = SubspaceManager.GetPetBonusText(petId,0,5) + "";

		tokenUpLabel[0].text = SubspaceManager.GetPetBonusText(petId,1,1) + "";
		tokenUpLabel[1].text = SubspaceManager.GetPetBonusText(petId,1,3) + "";
		tokenUpLabel[2].text = SubspaceManager.GetPetBonusText(petId,1,5) + "";
	}
}
