/*
 * Classic-stage panel that shows either a sorted opponent list or a notice explaining why the list
 * is unavailable. Update does its polling only during FIXURE_PREP. Once server time passes
 * classicStartTime, it sets the manager's status to FIXURE_START itself, calls Setup and disables
 * itself; any other status disables it at once. Setup requests the opponents, SetOpponentList
 * sorts them into scrollModule, and the scroll module calls UpdateOpponentCell to fill each row.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using GameEngine_Battle;

public class DeathMatchClassicMatchPage : MonoBehaviour
{
	public DeathMatchManager manager;
	public UIScrollModule scrollModule;
		public UnityEngine.Transform noticeForClassic;
		public UILabel classicNoticeLabel;
		void Update()
	{
		// manager is assigned in Setup unless the inspector sets it; while it is null, Update does
		// nothing on each frame.
		if (manager != null)
		{
			if(manager.PhaseStatus == DeathMatchType.FIXURE_PREP){
				DateTime t= GameTime.Instance.ServerTime;
				if (t > manager.classicStartTime)
				{
					manager.PhaseStatus = DeathMatchType.FIXURE_START;
					Setup ();
					enabled = false;
				}
			}else{
				enabled = false;
			}
		}
	}
	public void Setup()
	{
			manager = DeathMatchManager.instance;
			// Both values are compared as enum integers. The list appears only when the player
			// qualified for at least the current phase and the stage has started.
			if((int)manager.ownPlayer.qualifiedStage >= (int)manager.Phase && manager.PhaseStatus == DeathMatchType.FIXURE_START){
				noticeForClassic.gameObject.SetActive(false);
				// The pool is built in a coroutine while the opponent request is already on its
				// way.
				StartCoroutine(scrollModule.initPool(5, UpdateOpponentCell, 1, 2));
				manager.GetOpponent(false, SetOpponentList);
			}else{
					noticeForClassic.gameObject.SetActive(true);
					// The notices are checked in order: stage ended, feature locked, qualified
					// this phase, earlier rank, then the generic message.
					if(manager.PhaseStatus == DeathMatchType.FIXURE_END){
						classicNoticeLabel.text = Localization.Get("DeathMatchClassicMessage_End");
					}else if(!manager.IsUnLock){
						// The text is wrapped in an NGUI colour tag that "[-]" closes.
						classicNoticeLabel.text = "[362E2BFF]" + Localization.Format("unlock_require_18", manager.unlockRank)+ "[-]" ;
					}else if(manager.ownPlayer.qualifiedStage == manager.Phase){
						classicNoticeLabel.text = Localization.Format("DeathMatchClassicMessage_Success", manager.ownPlayer.lastQualifieRank.ToString());
					}else if(manager.ownPlayer.lastQualifieRank > 0){
						classicNoticeLabel.text = Localization.Format("DeathMatchClassicMessage_1", manager.ownPlayer.lastQualifieRank.ToString());
					}else{
						classicNoticeLabel.text = Localization.Get("DeathMatchClassicMessage_1_2");
					}
			}
	}
	public void UpdateOpponentCell( GameObject go, object data )
	{
		DeathMatchPlayerCell cell = go.GetComponent<DeathMatchPlayerCell> ();
		DeathMatchPlayer opponent = data as DeathMatchPlayer;
		cell.SetupPlayerData(opponent);
		
		cell.onClickCell = delegate (object cellObj){
				// The team popup waits for the detail request to finish, and it is given the
				// opponent object from the list.
				manager.GetOpponentDetail(opponent.uid, (DeathMatchPlayer opponentDetail)=>{
	            	manager.ShowPlayerTeamDetail(opponent);
				});
		};
	}
	public void SetOpponentList(List<DeathMatchPlayer> opponentList)
	{
		// A null or empty list leaves the scroll module's earlier data unchanged.
		if(opponentList != null && opponentList.Count > 0)
		{
			// Sorts by point from highest to lowest, so points 120, 300, 50 become 300, 120, 50.
			opponentList.Sort((DeathMatchPlayer x, DeathMatchPlayer y) => {
				return y.point.CompareTo(x.point);
			});
            List<object> dataList = new List<object>();
            for (int i = 0; i < opponentList.Count; ++i)
            {
                dataList.Add(opponentList[i]);
            }
            scrollModule.SetDataList(dataList,false);
		}
	}
}
