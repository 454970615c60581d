/*
 * A confirm popup that shows a single battle cell and, when that cell is selected, routes the
 * battle to a sweep popup, an expedition status popup or battle entry. setupBattle must run first:
 * it builds the cell, points its OnSelected at onConfirmClicked, and stores the battle and info
 * that the later steps read. A coop battle is switched to single play before routing. A sweepable,
 * fully crowned, non-coop stage opens the sweep popup. A player on an expedition gets the record
 * fetched and its status shown. Otherwise enterBattle checks AP before preparing the battle.
 */
using System;using System.Collections;using System.Collections.Generic;using GameEngine_Battle;using UnityEngine;using Object=UnityEngine.Object;public class RedirectBattleConfirmPopup:PopupPageContainer{[SerializeField]private BattleSelectionCell battleCell;public UIButton cancelBtn;public UIButton confirmBtn;public UISprite board;public GameObject battleCellPrefab;public GameObject coopBattleCellPrefab;public GameObject eventBattleCellPrefab;[SerializeField]private StageBattleMode coopBattleMode;[SerializeField]private UIWidget btn_confirm;
/// <summary>
/// The sweep branch needs every mission crowned: for example 3 crowns on a 3-mission stage passes,
/// but 2 of 3 falls through to the later branches.
/// </summary>
private void Awake(){base.Awake();}public StageBattleMode stageBattleMode;public void onConfirmClicked(GameObject sender){if(battle!=null){if(battle.IsCoopBattle){battle.IsCoopBattle=false;battle.coopSinglePlay=true;}int battleFinishCount=Utility.GetNumOfCrownFromBattle(battle);if(battle.Meta.CanSweep&&(battleFinishCount==battle.Meta.Missions.Count)&&!battle.ssType.StartsWith("coop")){GameObject prefab=(GameObject)Resources.Load("Prefabs/Pages UI/Expedition/ExpeditionPopupPage");
// The callback lets the sweep popup refresh this cell with the number of sweeps done.
GameObject obj=CommonMethod.ShowPopUpPage(prefab,false);if(obj.GetComponent<ExpeditionPopupPage>()!=null){ExpeditionPopupPage expeditionPage=obj.GetComponent<ExpeditionPopupPage>();expeditionPage.SetBattle(battle);expeditionPage.updateBattleCell=(int sweepCount)=>{battleCell.RefreshBattleData(sweepCount);};}}else if(MainGameController.RunningGame.playerInfo.IsExpedition&&!battle.IsCoopBattle&&battle.Meta.CanSweep){APIRequest Request=new APIRequest(APIPath.GetExpeditionRecord,NetworkHandler.HTTP_METHOD_GET);
// The loading indicator is hidden in both the success and the error callback, so it never stays
// up. A finished expedition returns without opening any popup.
Utility.showLoadingIndicator(false,0.5f);APIRequester.Instance.SendAPIRequestWithResponse(Request,new APIRequester.OnAPISuccessResponse((SimpleJSON.JSONNode responseJSONNode)=>{Utility.hideHalfLoadingIndicator();if(responseJSONNode["expedition_record"]!=null){SimpleJSON.JSONNode data=responseJSONNode["expedition_record"];ExpeditionData expeditionData=new ExpeditionData(data);if(expeditionData.status==ExpeditionStatus.FINISHED){return;}
GameObject prefab=(GameObject)Resources.Load("Prefabs/Pages UI/Expedition/ExpeditionStatusPopupPage");GameObject obj=CommonMethod.ShowPopUpPage(prefab,false);if(obj.GetComponent<ExpeditionStatusPopupPage>()!=null){ExpeditionStatusPopupPage expeditionPage=obj.GetComponent<ExpeditionStatusPopupPage>();
expeditionPage.SetupExpedition(expeditionData);}}}),(www,apiError)=>{Utility.hideHalfLoadingIndicator();
});}else{enterBattle(battle);}}}public void setupBattle(BattleObject battleData,System.Collections.Hashtable info=null){this.info=info;if((battleData.ChapterId=="997"||battleData.ChapterId=="998")&&!battleData.IsCoopBattle){battleCell=Object.Instantiate(eventBattleCellPrefab).GetComponent<BattleSelectionCell>();battleCell.transform.parent=ContentContainer.
transform;battleCell.transform.localPosition=new Vector3(0,70,0);
}else if(battleData.IsCoopBattle&&Config.coopEnable){battleCell=Object.Instantiate(coopBattleCellPrefab).GetComponent<BattleSelectionCell>();battleCell.transform.parent=ContentContainer.transform;battleCell.transform.localPosition=new Vector3(0,250,0);battleCell.battleButton.gameObject.SetActive(false);
// The coop cell hides its own battle button and is handed to stageBattleMode as its selection bar.
if(stageBattleMode!=null)stageBattleMode.SelectBar=battleCell.gameObject;}else{battleCell=Object.Instantiate(eventBattleCellPrefab).GetComponent<BattleSelectionCell>();battleCell.transform.parent=ContentContainer.transform;battleCell.transform.localPosition=new Vector3(0,70,0);}UIPanel[]panel=battleCell.GetComponentsInChildren<UIPanel>();foreach(UIPanel p in panel){
// Each panel in the cell is lowered by 2 in sorting order. The confirm button is hidden and cancel
// is centred on x while keeping its y, so confirming happens only through the cell's OnSelected.
p.sortingOrder-=2;}confirmBtn.gameObject.SetActive(false);cancelBtn.transform.localPosition=new Vector3(0,cancelBtn.transform.localPosition.y,0);Utility.AddRenderOrder(battleCell.gameObject,ContentContainer.depth);battleCell.transform.parent=ContentContainer.transform;
battleCell.transform.localScale=new Vector3(0.95f,0.95f,0.95f);battleCell.OnSelected=this.onConfirmClicked;battleCell.BattleObj=battleData;battleCell.BattleObj=battleData;battle=battleData;if(battle.IsCoopBattle&&coopBattleMode!=null){coopBattleMode.SelectBattle=battle.JsonData;}}private BattleObject battle;
private void enterBattle(BattleObject battleObject){int needAP=battle.Meta.ApCost;CheckAPBeforeBattle CheckAP=NGUITools.AddMissingComponent<CheckAPBeforeBattle>(gameObject);CheckAP.CheckAP(needAP,()=>{PlayerData player=MainGameController.RunningGame.playerInfo;
// AP is checked again once CheckAP calls back; if it is still short of needAP, nothing happens.
if(player.APAmount>=needAP){BattleManager.PrepareBattle(battleObject,info);FriendSelectionPage.PushPage(battleObject);}});}
/// <summary>
/// Clears the static reward target when the popup is destroyed.
/// </summary>
private Hashtable info;private void OnDestroy(){RaidResultPopup.targetRewardData=null;}}
