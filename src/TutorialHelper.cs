/*
 * Static lookups from a tutorial step to its battle ID or player meta key. Each handles only its
 * listed steps and returns an empty string for any other.
 */
using UnityEngine;

public class TutorialHelper {

    #region Battle Helper
    public static string GET_TUTORIAL_BATTLE_ID(TutorialStepID StepID) {
        string BattleID = string.Empty;
        switch (StepID) {
            case TutorialStepID.Stage1Battle1: BattleID = ETutorial.TUTORIAL_MAP_1_POINT_1_STAGE_1_ID; break;
        }
        return BattleID;

    }
    #endregion 

    /// <summary>
    /// DrawPet maps to the gacha draw count, Stage1Battle1 to completed battles.
    /// </summary>
    public static string GET_META_KEY(TutorialStepID StepID) {
        string key = string.Empty;
        switch (StepID) {
            case TutorialStepID.Stage1Battle1: key = PlayerMetaKey.COMPLETED_BATTLE; break;
            case TutorialStepID.DrawPet: key = PlayerMetaKey.GACHA_DRAW_COUNT; break;
        }
        return key;
    }
}
