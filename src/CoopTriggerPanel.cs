/*
 * Plays the boss reveal for a co-op battle trigger and lets the player start or abandon the fight.
 * ImportEventTriggerData fills the battle cell and creates the boss pet asynchronously, storing it
 * hidden in Pet. Start then runs a timed sequence that reveals the effects and the pet, and in
 * guide mode it ends with a two-step tutorial. Clicking the battle cell calls OnBattleStart, which
 * opens friend selection under this panel's parent.
 */
using System;
using System.Collections;
using System.Collections.Generic;

using SimpleJSON;
using UnityEngine;

public class CoopTriggerPanel : MonoBehaviour
{
    #region Public Varaiables
    #region Sub-Bovject References
    // The Panel holding battle details
    public CooperationBattleCell BattleCell;
    #endregion
    public Pet.OnFinished OnPetAnimFinished;
    public UIButton GiveUpBtn;
    #endregion

    #region Protected Variables
    [SerializeField] protected GameObject _tapFinger;
    [SerializeField] protected GameObject _triggerEffect;
    [SerializeField] protected GameObject _cellBoard;
    [SerializeField] protected GameObject _lightBurst;
    #endregion

    #region Monobehaviour Functions
    void Start()
    {
        StartCoroutine(startAnimation());
    }

    // Update is called once per frame
    void Update()
    {
    }

    /// <summary>
    /// Timeline from Start: the trigger effect at 0.25s, the light burst and pet at 1.0s, and the
    /// tutorial check at 2.0s. The pet is shown only if the pet-creation callback has assigned Pet
    /// by the 1.0s step.
    /// </summary>
    IEnumerator startAnimation()
    {
        yield return new WaitForSeconds(0.25f);
        _triggerEffect.gameObject.SetActive(true);
        yield return new WaitForSeconds(0.75f);
        _lightBurst.SetActive(true);
        if (Pet != null)
        {
            Pet.gameObject.SetActive(true);
            Pet.IdlePlay();
        }
        yield return new WaitForSeconds(1.0f);
        onAnimationEnd();
    }

    /// <summary>
    /// During the tutorial the give-up button is hidden, and the tap finger appears only after the
    /// second tip is dismissed. Outside guide mode, or once the co-op intro has been marked as
    /// seen, nothing happens here.
    /// </summary>
    void onAnimationEnd()
    {
        // Play Tutorial in Guide Mode
        if(Config.isGuideMode && !Config.NormalCoopIntroduced)
        {
            GiveUpBtn.gameObject.SetActive(false);
            GuideDialog.ShowGuideText(Localization.Get("guide_tips_140"), GuideDialogPosition.Bottom, 
                () => {
                    GuideDialog.ShowGuideText(Localization.Get("guide_tips_141"), GuideDialogPosition.Bottom, () => {
                        GuideDialog.DismissGuideText();
                        _tapFinger.SetActive(true);
                    });
                }
            );
        }
    }
    #endregion

    #region Public Functions
    /// <summary>
    /// Boss HP is taken from the boss node, replacing what the CooperationBattleInfo constructor
    /// set, and the source user becomes the local player.
    /// </summary>
    public void ImportEventTriggerData(JSONNode dataNode)
    {
        // Init Cell Element
        CooperationBattleInfo battleInfo = new CooperationBattleInfo(dataNode);
        battleInfo.BossCurrentHP = dataNode["boss"]["current_hp"].AsLong;
        battleInfo.TotalHP = dataNode["boss"]["full_hp"].AsLong;
        battleInfo.SourceUserName = MainGameController.RunningGame.playerInfo.PlayerName;
        BattleCell.importBattleData(battleInfo);
        BattleCell.battleClicked = OnBattleStart;

        // Init Pet Element
        GameEngine_Pet.PetSerializedData_v2 petData = new GameEngine_Pet.PetSerializedData_v2(dataNode["boss"]);
        petData.IsBoss = true;
        // Runs once the pet panel object is ready. The pet is marked as an enemy and forwards its
        // finish event to OnPetAnimFinished. It is scaled up 1.4 times on each axis, so a scale of
        // 1 becomes 1.4, and it starts hidden until startAnimation reveals it.
        var assetsManager = AssetsManager.CreatePetPanelObject(petData, gameObject, (value) => {
            PetPanel petPanel = value as PetPanel;
            petPanel.setIsPlayer(false);

            //Set up Pet Object Script values
            Pet petObjScript = petPanel._petObject.GetComponent<Pet>();
            petObjScript.PetData = petData;
            petObjScript.setIsEnemy(true);
            petObjScript.Finish = OnPetAnimFinished;
            petPanel._petObject.transform.localScale = new Vector3 (
                petPanel._petObject.transform.localScale.x * 1.4f,
                petPanel._petObject.transform.localScale.y * 1.4f,
                petPanel._petObject.transform.localScale.z * 1.4f
            );
            Pet = petObjScript;
            Pet.gameObject.SetActive(false);
        });
    }

    /// <summary>
    /// Clears any chosen teammate before rebuilding the main scene and moving on to the next menu
    /// scene.
    /// </summary>
    public void OnBattleGiveUp()
    {
        if(MainGameController.RunningGame.playerInfo.selectedTeamateData != null)
        {
            MainGameController.RunningGame.playerInfo.selectedTeamateData = null;
        }
        MainGameController.initMainGameScene(true);
        MainGameController.NextMenuScene();
    }

    public void OnBattleStart(CooperationBattleInfo data)
    {
        #region Setting Objects
        // The page controller is placed beside this panel with unit scale and zero local position,
        // and FriendSelectionPage becomes its root page.
        GameObject pageObj = (GameObject)Instantiate(Resources.Load("Prefabs/Pages UI/Navigation/NavPageController")); ;
        pageObj.transform.parent = transform.parent;
        pageObj.transform.localScale = Vector3.one;
        pageObj.transform.localPosition = Vector3.zero;
        PagesManager pagesM = pageObj.GetComponent<PagesManager>();
        pagesM.RootContentLayer = FriendSelectionPage.PushPage();
        #endregion

        #region Disable Currentary Values
        // Hides the tutorial finger in case the guide tutorial showed it.
        if(_tapFinger != null)
        {
            _tapFinger.SetActive(false);
        }
        #endregion
    }
    #endregion

    #region Derived Class References
    /// <summary>
    /// Set by the pet-creation callback in ImportEventTriggerData and null until then, which
    /// startAnimation checks before showing it.
    /// </summary>
    public Pet Pet;
    #endregion
}
