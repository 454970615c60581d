/*
 * Drives one stage marker on the event story map. SetData is the entry point. It stores the stage,
 * battle, difficulty and lock state and attaches a pet icon for the battle's last enemy. It then
 * counts cleared missions from the player's meta data into a star display, picks the marker sprite
 * by difficulty and activates the object. The pet icon's click callback is OnClickStageIcon, which
 * opens the stage detail popup unless the marker is locked.
 */
using System.Collections.Generic;
using Newtonsoft.Json.Linq;
using UnityEngine;
using GameEngine_Battle;

public class SubspaceStoryMapIcon : MonoBehaviour {
    public bool isLock;
    public SubspaceDifficulty difficulty;
    public StageObject stageObj;
    public BattleObject battleObj;

    private GameObject petIconObj;
    private GameObject missionProgressController;

    public GameObject iconBorder;
    public GameObject lockIcon;
    public UIButton baseIcon;
    public UILabel stageLabel;

    public void Start() {
    }

    public void SetData(SubspaceDifficulty difficulty, StageObject stageObj, BattleObject battleObj, bool isLock, int stageNum) {
        this.difficulty = difficulty;
        this.stageObj = stageObj;
        this.battleObj = battleObj;
        this.isLock = isLock;

        // icon
        if (petIconObj == null) {
            // Created once and reused, so a later SetData call for another stage reparents and
            // sets up the same icon again.
            petIconObj = GameObject.Instantiate(Resources.Load("Prefabs/Common/PetIconPrefab") as GameObject);
        }
        PetIconController_v2 controller = petIconObj.GetComponent<PetIconController_v2>();
        controller.transform.parent = iconBorder.transform;
        controller.transform.Reset();
        controller.transform.localPosition = new Vector3(0f, 7f, 0f);
        // The icon shows the last enemy of the battle's last wave.
        controller.setupIcon(battleObj.Meta.Waves.Last().Enemies.Last(), PetIconController_v2.Mode.IconOnly);
        controller._iconClicked = OnClickStageIcon;
        iconBorder.SetActive(true);

        // lock
        lockIcon.SetActive(isLock);

        // stageNum is zero-based and the label shows it plus one, so index 0 reads 1.
        stageLabel.text = (stageNum + 1).ToString();

        // Check Completed
        JArray completedContent = null;
        PlayerData playerInfo = MainGameController.RunningGame.playerInfo;
		// event_battle_mission maps a chapter id to battle ids, each holding an array of completed
		// mission serial ids. These loops find the array for this battle, if there is one.
		JObject eventBattleMission = (JObject)playerInfo.MetaNode["event_battle_mission"];
        foreach (KeyValuePair<string,JToken> entry in eventBattleMission){
			if (entry.Key == battleObj.ChapterId) {
				foreach(KeyValuePair<string, JToken> entry2 in (JObject)entry.Value) {
					if(entry2.Key == battleObj.BattleId) {
						completedContent = entry2.Value.ToObject<JArray>();
						break;
					}
				}
			}
		}
       	
        int currentProgress = 0;
       	// Counts the missions whose SerialId appears in that array. Missions A, B and C with
       	// completed ["A","C"] give 2 stars, and no array gives 0.
       	foreach (BattleMission mission in battleObj.Meta.Missions) {
            if (completedContent != null) {
                foreach (JToken content in completedContent) {
                    if (content.ToString() == mission.SerialId) {
                        currentProgress += 1;
                    }
                }
            }
        }

        // mission
        if(missionProgressController == null){
            missionProgressController = GameObject.Instantiate(Resources.Load("Prefabs/PageControllers/MainPage/MissionProgress") as GameObject);
        }
        missionProgressController.transform.parent = this.transform;
        missionProgressController.transform.Reset();
        missionProgressController.transform.localPosition = new Vector3(0f, -12f, 0f);
        missionProgressController.transform.localScale = new Vector3(0.9f, 0.9f, 1f);
        missionProgressController.GetComponent<MissionProgressController>().setStar(currentProgress);

        // Only these three difficulties set a sprite; any other value keeps the button's current
        // one.
        if (difficulty == SubspaceDifficulty.Normal) {
            baseIcon.normalSprite = "PVPtower_map_point";
        } else if (difficulty == SubspaceDifficulty.Hard) {
            baseIcon.normalSprite = "PVPtower_map_point_2";
        } else if (difficulty == SubspaceDifficulty.Inferno) {
            baseIcon.normalSprite = "subspace_map_point_3";
        }
        this.gameObject.SetActive(true);
    }

    public void OnClickStageIcon(PetIconController_v2 icon) {
        // A locked marker still shows its icon but opens nothing.
        if (isLock) {
            return;
        }

        GameObject stagePopup = CommonMethod.ShowPopUpPage(Resources.Load("Prefabs/Pages UI/StageSelection/StageDetailPopup") as GameObject);
        StageDetailPopup controller = stagePopup.GetComponent<StageDetailPopup>();
        controller.StageObj         = this.stageObj;
        controller.nowmode          = difficulty.ToString();
        controller.Setup(battleObj);
    }
}
