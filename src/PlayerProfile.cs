/*
 * Drives a profile popup made of an info panel and a rename panel, enabling a blocker collider
 * while either is open. Show returns early when the current content layer is a chat page;
 * otherwise it resets and shows the info panel, enables the blocker, and runs the tutorial check.
 * In the SetRepresent tutorial step, two guide texts are chained through their dismiss callbacks
 * before a forced finger points at the change-leader button. SetLeader starts a coroutine that
 * posts the chosen pet serial, polls a flag that either response callback clears, and on success
 * updates player data, the nav bar and the guild member list.
 */
using UnityEngine;
using System.Collections;
using SimpleJSON;

public class PlayerProfile : MonoBehaviour {

	public BoxCollider 	blocker;
	public ProfileInfo 	info;
	public ProfileRename 	rename;

	public BoxCollider tutorialBlocker;

	/// <summary>
	/// Acts only at the SetRepresent step; the second guide text opens from the first one's
	/// callback, and the finger appears only after both have been dismissed.
	/// </summary>
	public void CheckTutorialFinger(){
		if (TutorialManager.CurrentTutorial.CurrentTutorialStep() == TutorialStepID.SetRepresent) 
		{
			GuideDialog.ShowGuideText(Localization.Get("guide_msg_6.02.1"), 
			                          GuideDialogPosition.Bottom, delegate() {

				GuideDialog.ShowGuideText(Localization.Get("guide_msg_6.02.2"),
				                          GuideDialogPosition.Bottom,delegate() {
					
					GuideDialog.DismissGuideText();

					PagesManager manager = MainGameController.RunningGame.pageManager;
					manager.TutorialControl.ShowFingerOnTarget(info.btnChangeLeader.GetComponent<UIWidget>(),
					                                                  TutorialManager.TutorialMode.Forcibly);
				});
			});
		}
	}

	/// <summary>
	/// Swaps the tutorial blocker for the normal blocker, then runs the same two-text guide chain
	/// as CheckTutorialFinger without checking the tutorial step.
	/// </summary>
	public void onTutorialBlockMaskClick(){
		tutorialBlocker.enabled = false;
		blocker.enabled = true;

		GuideDialog.ShowGuideText(Localization.Get("guide_msg_6.02.1"), 
		                          GuideDialogPosition.Bottom, delegate() {
			
			GuideDialog.ShowGuideText(Localization.Get("guide_msg_6.02.2"),
			                          GuideDialogPosition.Bottom,
			                          delegate() {

				GuideDialog.DismissGuideText();
				PagesManager manager = MainGameController.RunningGame.pageManager;
				manager.TutorialControl.ShowFingerOnTarget(info.btnChangeLeader.GetComponent<UIWidget>(),
				                                           TutorialManager.TutorialMode.Forcibly);
		});

		});
	}

	public void Show () {
		SoundManger.PlaySound(SoundManger.SoundEffectType.popup_show_normal);	

		PagesManager manager = MainGameController.RunningGame.pageManager;

		//在聊天室中，person的資訊，按id色像並不會顯示，使用聊天室中的東西
		if(manager._currentDisplayConetentLayer is ChatTemplatePage) {
			return;
		}

		// Alpha goes back to 1 because Hide sets it to 0; setting parent lets the info panel call
		// back into ShowRename and Hide.
		if (info != null) {
			info.GetComponent<UIPanel>().alpha = 1f;
			this.rename.gameObject.SetActive(false);
			this.info.black.gameObject.SetActive(true);
			info.parent = this;
			info.Show();
		}
		blocker.enabled = true;

		// Runs last, so the finger targets the button of a panel that is already shown.
		CheckTutorialFinger();
	}


	public void ShowRename () {
		// Hides the info panel's black sprite while the rename panel is open; Show turns it back
		// on.
		this.info.black.gameObject.SetActive(false);

		this.rename.gameObject.SetActive(true);
		this.rename.parent = this;
		rename.Show();
	}

	/// <summary>
	/// Both panels and the blocker are turned off, and Show undoes each of these steps.
	/// </summary>
	public void Hide () {
		if (info != null) {
			info.GetComponent<UIPanel>().alpha = 0f;
			info.gameObject.SetActive(false);
		}
		rename.gameObject.SetActive(false);

		blocker.enabled = false;
	}

	internal void SetLeader(string serialId, System.Action callback)
	{
		// leaderLast holds the serial that ProfileInfo.Show displayed, so picking the current
		// leader again sends nothing, shows no loading indicator and never calls the callback.
		if (!string.IsNullOrEmpty(serialId) && !serialId.Equals(info.leaderLast))
		{
			Utility.showLoadingIndicator(false, 0.5f);
			StartCoroutine(APIChangeLeader(serialId, callback));
		}

	}

	public IEnumerator APIChangeLeader(string serialId, System.Action callback)
	{
		PlayerData me = MainGameController.RunningGame.playerInfo;
		// A serial that is not in PetList sends no request; it only hides the loading indicator.
		if (me.PetList.ContainsKey(serialId))
		{
			// build data
			Hashtable hashtable = new Hashtable();

			hashtable.Add("pet_serial_id", serialId);

			APIRequest request = new APIRequest(APIPath.SetLeader, NetworkHandler.HTTP_METHOD_POST, hashtable);
			// wait is cleared by whichever callback runs, and error keeps the failure message for
			// the check after the loop.
			bool wait = true;
			string error = string.Empty;
			// On success the callback runs after the player data and nav bar are updated, and
			// before the guild copy is changed. The member list refreshes only when the guild
			// page, its controller and the lobby page all exist.
			APIRequester.Instance.SendAPIRequestWithResponse(request, new APIRequester.OnAPISuccessResponse((JSONNode node) => {
				wait = false;
				me.leaderPetSerial = serialId;
				me.LeaderPetData = me.PetList[serialId];
				(NavBar.Instance.navTopBar).RefreshLeader(false);

				if (callback != null)
					callback();

				TeamateData member =  GuildDataManager.Manager.GetGuildMember(me.GuildId, me.UserID);
				if (member != null) {
					member.leaderPetSerial = serialId;
					member.LeaderPetData = me.LeaderPetData;

					if (MainSceneController.Instance.pageGuild != null) {
						GuildPageCotorller guildController = MainSceneController.Instance.pageGuild.GetComponent<GuildPageCotorller>();
						if (guildController != null) {
							GuildLobbyNavPage guildLobby = guildController.GuildLobbyPage;
							if (guildLobby != null) {
								guildLobby.MembersPanel.RefreshDisplayList();
							}
						}
					}
				}
			}), new APIRequester.OnAPIFailedResponse((WWW www, APIError apiError) => {
				wait = false;
				error = apiError.message;
			}));

			// Yields once per frame until a response arrives; this loop sets no timeout of its
			// own.
			while (wait)
				yield return null;

			Utility.hideHalfLoadingIndicator();

			// The alert appears only for a failure that carries a non-empty message.
			if (!string.IsNullOrEmpty(error))
				Utility.ShowAlertMessageBox(Localization.Get("notice"), error);
		}
		else
			Utility.hideHalfLoadingIndicator();

		yield break;
	}
}
