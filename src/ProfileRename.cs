/*
 * Drives the rename popup. Show fills the input with the current name and the cost labels. Yes
 * checks gems and switches to the confirm panel, No steps back a panel or closes, and Confirm
 * posts the new name to the server. The two panels and their buttons are toggled in pairs, and the
 * server error callback restores the rename panel so the player can try again. On success the name
 * labels on the profile and the nav bar update and the popup hides.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using SimpleJSON;

public class ProfileRename : MonoBehaviour
{
		public PlayerProfile parent;
		public UIWidget popup;
		public TweenScale tweenScale;
		public TweenAlpha tweenAlpha;
		public UISprite black;
		public UIPanel panelRename;
		public UIPanel panelConfirm;
		public UILabel renameCost;
		public UILabel confirmCost;

		public UIInput inputField;
		public UILabel newName;
		public UIButton btnRename;
		public UIButton btnConfirm;
		public RandomNamer randomName;

		string final = string.Empty;

		public void Show ()
		{
			PlayerData data = MainGameController.RunningGame.playerInfo;
			inputField.value = inputField.label.text = data.PlayerName;
			inputField.UpdateLabel ();
			UILocalize.Set (renameCost, "rename_cost", new object[]{ Config.renameCost });
			UILocalize.Set (confirmCost, "rename_confirm", new object[]{ Config.renameCost });
			panelConfirm.gameObject.SetActive (false);
			panelRename.gameObject.SetActive (true);
			// The object is activated before RandomNamer is added, so that component's Awake runs
			// at once and its generator and word lists are ready for OnClick_RandomName.
			this.gameObject.SetActive (true);
			tweenScale.PlayForward ();
			tweenAlpha.PlayForward ();
			randomName = NGUITools.AddMissingComponent<RandomNamer> (this.gameObject);
		}

		public void Hide ()
		{
				StartCoroutine (coHide ());
		}

		public IEnumerator coHide ()
		{
			SoundManger.PlaySound (SoundManger.SoundEffectType.popup_close);
			parent.info.black.gameObject.SetActive (true);
			tweenScale.PlayReverse ();
			tweenAlpha.PlayReverse ();
			// Waits out the reverse alpha tween plus a 0.03 second margin before deactivating, so
			// the popup finishes fading instead of vanishing mid-animation.
			yield return new WaitForSeconds (tweenAlpha.duration + 0.03f);
			this.gameObject.SetActive (false);
		}

		public void OnInputName ()
		{
			inputField.value = Config.NameRule (inputField.value);
		}

		public void OnClick_RandomName ()
		{
			inputField.value = randomName.GetName ();
		}

		public void OnClick_No ()
		{
			if (panelConfirm.gameObject.activeInHierarchy) {
				SoundManger.PlaySound (SoundManger.SoundEffectType.btn_cancel);
				panelConfirm.gameObject.SetActive (false);
				btnConfirm.gameObject.SetActive (false);
				panelRename.gameObject.SetActive (true);
				btnRename.gameObject.SetActive (true);
			} else {
				SoundManger.PlaySound (SoundManger.SoundEffectType.btn_back);
				Hide ();
			}
		}

		public void OnClick_Yes ()
		{
			SoundManger.PlaySound (SoundManger.SoundEffectType.btn_confirm);
			if (!HasEnoughGem ()) {
				Utility.ShowGemNotEnoughDialog ();
				return;
			}
			panelRename.gameObject.SetActive (false);
			btnRename.gameObject.SetActive (false);
			newName.text = inputField.value;
			panelConfirm.gameObject.SetActive (true);
			btnConfirm.gameObject.SetActive (true);

		}

		public bool HasEnoughGem ()
		{
				// An equal amount is enough: 100 gems against a cost of 100 passes.
				return MainGameController.RunningGame.playerInfo.GemsAmount >= Config.renameCost;
		}

		public void OnClick_Confirm ()
		{
			SoundManger.PlaySound (SoundManger.SoundEffectType.btn_confirm);
			// When the input is oversize, nothing is sent.
			if (Config.isOverSize (inputField.value)) {
				return;
			}
			Utility.showLoadingIndicator ();
			final = inputField.value;
			StartCoroutine (Rename (final));
		}

		public IEnumerator Rename (string name)
		{
			bool wait = true;
			bool fail = false;
			Hashtable param = new Hashtable ();
			param.Add ("display_name", name);
			APIRequest req = new APIRequest (APIPath.ChangeNickname, NetworkHandler.HTTP_METHOD_POST, param);
			APIRequester.Instance.SendAPIRequestWithResponse (req, (responseJSONNode) => {
					wait = false;
					
			}, (www, apiError) => {
					wait = false;
					fail = true;
					this.panelConfirm.gameObject.SetActive (false);
					this.btnConfirm.gameObject.SetActive (false);
					this.panelRename.gameObject.SetActive (true);
					this.btnRename.gameObject.SetActive (true);
			});
			// Both callbacks clear wait. The coroutine yields one frame at a time until either
			// callback runs, and fail tells which one it was.
			while (wait) {
					yield return null;
			}
			if (!fail) {
					this.parent.info.playerName.text = name;
					NavBar.Instance.navTopBar.playerName.text = name;
					Hide ();
			}
			Utility.hideHalfLoadingIndicator ();
			yield break;	
		}



}
