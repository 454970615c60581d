/*
 * Shows the result screen of a death match. Show reveals the score and currency labels only for
 * nonzero amounts, picks the win or lose object and its music, and plays an entry animation
 * followed by a looping idle. The returned observable completes three seconds after the entry
 * animation ends, or, when a confirm button is shown, on OnConfirmClicked. setBattleResults fills
 * one cell for each battle.
 */
using System;

using UniRx;

using UnityEngine;

public class DeathMatchResultPage : MonoBehaviour
{
	public GameObject winObj;
	public GameObject loseObj;
	public UILabel scoreReward;
	public UILabel currencyReward;
	public DeathMatchBattleCell[] battleResultCellList;
	public UIButton confirmBtn;
	private Subject<Unit> context;

	public IObservable<Unit> Show(bool win, bool showConfirmBtn = false, int scoreEarn = 0, int currencyEarn = 0)
	{
		base.gameObject.SetActive(true);
		if (scoreEarn != 0)
		{
			scoreReward.gameObject.SetActive(true);
			// A positive score gets a "+ " prefix, e.g. 30 shows as "+ 30".
			scoreReward.text = ((scoreEarn <= 0) ? "- " : "+ ") + scoreEarn;
		}
		if (currencyEarn != 0)
		{
			currencyReward.gameObject.SetActive(true);
			currencyReward.text = "+ " + currencyEarn;
		}
		if (showConfirmBtn)
		{
			confirmBtn.gameObject.SetActive(true);
		}
		// A new subject is made on each call, so OnConfirmClicked completes only the one from the
		// most recent Show.
		context = new Subject<Unit>();
		GameObject gameObject = loseObj;
		if (win)
		{
			gameObject = winObj;
			SoundManger.PlayBackgroundMusic(SoundManger.SoundEffectType.battle_success, false);
		}
		else
		{
			SoundManger.PlayBackgroundMusic(SoundManger.SoundEffectType.battle_fail_02, false);
		}
		gameObject.gameObject.SetActive(true);
		SkeletonAnimation componentInChildren = gameObject.GetComponentInChildren<SkeletonAnimation>();
		if (componentInChildren)
		{
			componentInChildren.state.SetAnimation(0, ECoreGameComp.ANI_NAME_KEY_ENTRY, false);
			componentInChildren.state.AddAnimation(0, ECoreGameComp.ANI_NAME_KEY_IDLE, true, 0f);
			if (!showConfirmBtn)
			{
				// End fires for each track entry that ends, so the name check starts the 3 s timer
				// only after the entry animation. AddTo ties the timer to this component's
				// lifetime.
				componentInChildren.state.End += delegate(Spine.AnimationState state1, int trackIndex1)
				{
					if (state1.GetCurrent(trackIndex1).Animation.Name == ECoreGameComp.ANI_NAME_KEY_ENTRY)
					{
						Observable.Timer(TimeSpan.FromSeconds(3.0)).Subscribe(delegate
						{
							context.OnCompleted();
						}).AddTo(this);
					}
				};
			}
		}
		return context.AsObservable<Unit>();
	}

	public void setBattleResults(DeathMatchBattle[] results)
	{
		// Requires results to be no longer than battleResultCellList. Cells past results.Length
		// keep their previous active state.
		for (int i = 0; i < results.Length; i++)
		{
			battleResultCellList[i].gameObject.SetActive(true);
			battleResultCellList[i].SetupBattleDetail(results[i]);
		}
	}

	public void OnConfirmClicked()
	{
		if (context != null)
		{
			context.OnCompleted();
		}
	}

	public void ShowFinalResult()
	{
	}
}
