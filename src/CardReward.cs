/*
 * Drives one flippable reward card on a card-draw screen owned by a PVPTowerCardController.
 * SetupData stores the card index and controller and fills in the reward. While a flip runs,
 * Update swaps the front and back sprites from the card's rotation. Tapping a face-up card asks
 * the controller for a preview. Tapping a face-down card spends gems through
 * PVPTowerManager.DrawCardReward; on success the card shows the drawn reward, flips and marks
 * itself chosen. RotateCard ends in AnimationFinish, or in CollectCard when a shuffle is wanted,
 * and ShuffleCard later returns the card to the spot CollectCard saved.
 */
using GameEngine_Battle;
using GameEngine_Pet;
using System;
using System.Collections.Generic;
using UnityEngine;

public class CardReward : MonoBehaviour
{
	public delegate void CardAnimationDelegate();

	public delegate void ShuffleRewardDelegate();

	public delegate void UpdateCardControllerDelegate(CardReward card, RewardData reward);

	public UpdateCardControllerDelegate updateCardController;

	public ShuffleRewardDelegate shuffleReward;

	public CardAnimationDelegate cardAnimationEnd;

	public UISprite frontSprite;

	public UISprite backSprite;

	public RewardIconController rewardIcon;

	public UILabel rewardNameLabel;

	public TweenPosition collectTween;

	public TweenPosition shuffleTween;

	public bool choosed;

	public bool inAnimation;

	/// <summary>
	/// Static, so one pending draw request blocks taps on every card, not only the card that made
	/// the request.
	/// </summary>
	public static bool waitApi = false;

	private int cardID;

	private RewardData reward;

	private bool isFront = true;

	private Vector3 oriPos;

	private PVPTowerCardController cardController;

	public void SetupData(int cardID, RewardData reward, PVPTowerCardController cardController)
	{
		this.cardID = cardID;
		this.cardController = cardController;
		RefreshReward(reward);
	}

	private void Update()
	{
		if (inAnimation)
		{
			// This compares the quaternion's y component, not an angle; Euler(0,90,0).y is about
			// 0.707, so the visible face switches when the component crosses that value. Because
			// the check only runs while inAnimation is true, the face stays as last set between
			// flips.
			if (base.transform.localRotation.y >= Quaternion.Euler(0f, 90f, 0f).y)
			{
				isFront = true;
				frontSprite.gameObject.SetActive(true);
				backSprite.gameObject.SetActive(false);
			}
			else
			{
				isFront = false;
				frontSprite.gameObject.SetActive(false);
				backSprite.gameObject.SetActive(true);
			}
		}
	}

	public void RefreshReward(RewardData reward)
	{
		this.reward = reward;
		rewardIcon.SetupRewardData(reward);
		rewardNameLabel.text = Converter.GetAssetName(reward.RewardType, reward.AssetId);
	}

	public void ChooseCard()
	{
		if (choosed || inAnimation || waitApi)
		{
			return;
		}
		if (isFront)
		{
			cardController.CardPreView();
		}
		else
		{
			// When the player has fewer gems than the open cost, an alert offers the gem shop and
			// is pushed forward in z behind a touch blocker.
			if (cardController.GetOpenCost() > MainGameController.RunningGame.playerInfo.GemsAmount)
			{
				UIAlert uIAlert = Utility.ShowConfirmDialog(Localization.Get("GemNoEnoughTitle"), Localization.Get("GemNoEnoughAndAskMessage"), delegate
				{
					Utility.ShowGemShopDialog(true);
				}, delegate
				{
					Utility.CloseLastAlert();
				});
				uIAlert.panel.transform.localPosition = new Vector3(0f, 0f, -120f);
				uIAlert.transform.Reset();
				uIAlert.TouchBlocker(on: true);
				return;
			}
			// Both flags go up before the request, so no card accepts taps until one of the three
			// callbacks clears them.
			waitApi = true;
			inAnimation = true;
			PVPTowerManager.instance.DrawCardReward(cardController.GetOpenCost(), cardController.openCount + 1, delegate(RewardData reward)
			{
				waitApi = false;
				inAnimation = false;
				RefreshReward(reward);
				// inAnimation is cleared first and choosed is set only after this call, because
				// RotateCard does nothing while either flag blocks it.
				RotateCard();
				choosed = true;
				if (updateCardController != null)
				{
					updateCardController(this, reward);
				}
			}, delegate
			{
				waitApi = false;
				inAnimation = false;
			}, delegate(int newCount, List<RewardData> newRewardList)
			{
				waitApi = false;
				inAnimation = false;
				cardController.RefreshNotSyncData(newCount, newRewardList);
			});
		}
	}

	public void RotateCard(bool needShuffle = false)
	{
		if (!choosed && !inAnimation)
		{
			inAnimation = true;
			Quaternion to = Quaternion.Euler(0f, 0f, 0f);
			// A positive y component rotates the card back to 0°; anything else turns it to -180°.
			if (base.transform.localRotation.y > Quaternion.Euler(0f, 0f, 0f).y)
			{
				to = Quaternion.Euler(0f, 0f, 0f);
			}
			else
			{
				to = Quaternion.Euler(0f, -180f, 0f);
			}
			if (needShuffle)
			{
				// On the shuffle path AnimationFinish is not called, so inAnimation stays true
				// after the flip.
				CommonMethod.rotateTo(base.gameObject, to, 0.5f, 0f, UITweener.Style.Once, UITweener.Method.Linear, CollectCard);
			}
			else
			{
				CommonMethod.rotateTo(base.gameObject, to, 0.5f, 0f, UITweener.Style.Once, UITweener.Method.Linear, AnimationFinish);
			}
		}
	}

	public void CollectCard()
	{
		// The saved position is what ShuffleCard tweens back to, so CollectCard has to run before
		// ShuffleCard.
		oriPos = base.transform.localPosition;
		collectTween.from = oriPos;
		collectTween.tweenFactor = 0f;
		collectTween.PlayForward();
	}

	public void ShuffleCard()
	{
		if (shuffleReward != null)
		{
			shuffleReward();
		}
		shuffleTween.to = oriPos;
		shuffleTween.tweenFactor = 0f;
		// The delay staggers the cards by index: card 0 starts after 0.1 s and card 3 after 0.4 s.
		shuffleTween.delay = 0.1f + (float)cardID * 0.1f;
		shuffleTween.PlayForward();
	}

	public void AnimationFinish()
	{
		inAnimation = false;
		if (cardAnimationEnd != null)
		{
			cardAnimationEnd();
		}
		if (choosed)
		{
			// The alert's order value grows with the open count, for example 10002 + 2*5 = 10012
			// after two opens.
			PopupAlert.ShowAlertMessage(Localization.Format("CardReward_GetReward", rewardNameLabel.text, reward.Value), 2f, "FF2B00FF", 10002 + cardController.openCount * 5);
			GameObject gameObject = (GameObject)UnityEngine.Object.Instantiate(Resources.Load("Prefabs/Other/LvUp"));
			gameObject.transform.parent = rewardIcon.transform;
			gameObject.transform.localScale = new Vector3(1.7f, 1.7f, 1.1f);
			gameObject.transform.localPosition = Vector3.zero;
			Utility.ResetRenderOrder(gameObject, 110, true);
			SkeletonAnimation componentInChildren = gameObject.GetComponentInChildren<SkeletonAnimation>();
			if (componentInChildren != null)
			{
				componentInChildren.state.SetAnimation(0, "play", loop: false);
				UnityEngine.Object.Destroy(gameObject, 4f);
			}
		}
	}
}
