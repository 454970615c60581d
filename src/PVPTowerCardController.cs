/*
 * Runs a pick-a-card reward draw. Setup spawns one card per reward and wires each card's callbacks
 * back here. Each pick raises the open count, drops the matching reward and reshuffles the rest
 * onto the remaining cards. Costs are looked up by how many cards are already open, and
 * inAnimation blocks preview flips until every card reports its animation finished.
 */
using System.Collections.Generic;
using UnityEngine;


public class PVPTowerCardController : MonoBehaviour
{
	public UILabel cardCountLabel;
	public UILabel costLabel;
	public UIGrid cardGrid;
	public GameObject confirmButton;
	public int openCount;
	public CardReward cardPrefab;
	bool inAnimation;
	List<RewardData> rewardList = new List<RewardData>();
	List<CardReward> cardList = new List<CardReward>();
	List<int> costList = new List<int>();
	int maxCount;
	bool isOpen = true;


	public void Setup(List<RewardData> rewardList, List<int> costList)
	{
		this.rewardList = rewardList;
		this.costList = costList;
		maxCount = rewardList.Count;
		for (int i = 0; i < rewardList.Count; i++)
		{
			var card = Instantiate(cardPrefab);
			card.transform.parent           = cardGrid.transform;
			card.transform.localPosition    = new Vector3(0f, 0f, -10f);
			card.transform.localScale       = Vector3.one;
			card.updateCardController       = CardChoosed;
			card.shuffleReward              = ShuffleReward;
			card.cardAnimationEnd           = ShuffleAnimationEnd;
			card.SetupData(i, rewardList[i], this);
			cardList.Add(card);
		}
		cardGrid.Reposition();
		UpdateLabel();
	}

	public void CardPreView()
	{
		if (inAnimation)
			return;

		inAnimation = true;
		for (int i = 0; i < cardList.Count; i++)
		{
			if (!cardList[i].choosed)
				cardList[i].RotateCard(isOpen);
		}
		// The first call passes true and each later call passes the opposite value, so previews
		// alternate between the two states.
		isOpen = !isOpen;
	}

	void CardChoosed(CardReward card, RewardData reward)
	{
		openCount += 1;
		UpdateLabel();
		cardList.Remove(card);
		var removeReward = reward;
		// Matches by type, asset and value rather than by reference, so the first equal entry is
		// removed even if it is a different object.
		for (int i = 0; i < rewardList.Count; i++)
		{
			var iReward = rewardList[i];
			if(iReward.RewardType == reward.RewardType && iReward.AssetId == reward.AssetId && iReward.Value == reward.Value)
			{
				removeReward = iReward;
				break;
			}
		}

		rewardList.Remove(removeReward);
		ShuffleReward();

		if (!confirmButton.activeSelf)
			confirmButton.gameObject.SetActive(true);
	}

	public void ShuffleReward()
	{
		// Partial Fisher–Yates shuffle: each of the first cardList.Count slots swaps with a random
		// slot at or after it, so every remaining card gets a random reward. rewardList must hold
		// at least that many entries.
		for (int i = 0; i < cardList.Count; i++)
		{
			var temp    = rewardList[i];
			var index   = Random.Range(i, rewardList.Count);
			rewardList[i]       = rewardList[index];
			rewardList[index]   = temp;
			cardList[i].RefreshReward(rewardList[i]);
		}
	}

	void ShuffleAnimationEnd()
	{
		inAnimation = false;
		for (int i = 0; i < cardList.Count; i++)
		{
			inAnimation |= cardList[i].inAnimation;
		}
	}

	void UpdateLabel()
	{
		if (openCount >= maxCount)
		{
			cardCountLabel.gameObject.SetActive(false);
			costLabel.gameObject.SetActive(false);
		}
		else
		{
			// openCount + 1 is the number of the next card; e.g. with costs [0, 50] and nothing
			// opened, the labels show card 1 and Free.
			cardCountLabel.text = Localization.Format("CardReward_Cost", openCount + 1);
			costLabel.text      = costList[openCount] <= 0 ? Localization.Get("CardReward_Free") : costList[openCount].ToString();
		}
	}

	public int GetOpenCost()
	{
		return costList[openCount];
	}

	public void RefreshNotSyncData(int newCount, List<RewardData> newRewardList)
	{
		openCount   = newCount;
		rewardList  = newRewardList;
		ShuffleReward();
	}
}
