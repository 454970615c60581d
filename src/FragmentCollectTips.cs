/*
 * Shows a popup that animates a pet's fragment count, from its current soul to current soul plus a
 * newly gained amount. Setup finds the needed amount in the rarity settings and starts the
 * coroutine. After one second the coroutine animates the label and the progress bar. After another
 * second it shows either a close button or a next-step button, depending on whether the total
 * reaches the requirement. NextStep closes the popup and then runs the optional callback.
 */
using GameEngine_Pet;

using System.Collections;
using UnityEngine;

public class FragmentCollectTips : PopupPageContainer
{
	public UIButtonModule m_CloseBtnModule;

	public UIButtonModule m_NextStepBtnModule;

	public AnimatedProgressBar m_ProgressBar;

	public NumberLabel m_CurrentFragmentLabel;

	public UILabel m_MaxFragmentLabel;

	public UILabel m_collectLabel;

	public UILabel m_MSgLabel1;

	public UILabel m_MSgLabel2;

	public delegate void NextStepDelegate();

	private NextStepDelegate nextStepFunc;

	private int currentSoul;

	private int needSoul;

	private int currentGetAmount;

	public void Setup(CharacterBaseInfo_v2 petData, int currentGetAmount, NextStepDelegate nextStepFunc = null)
	{
		this.nextStepFunc = nextStepFunc;

		// The inner key is the star setting's ID, or -1 when the pet has no serialized data.
		PetRaritySetting tmpPetSetting = ServerSettingManager.Instance.dict_AllPetRaritySettings[petData.rarity][petData.SerialPetData == null ? -1 : petData.SerialPetData.starData.ID];

		currentSoul = petData.starSoul;
		needSoul = tmpPetSetting.PetSpiritNeeded;
		this.currentGetAmount = currentGetAmount;
		m_CurrentFragmentLabel.Set(currentSoul);
		m_MaxFragmentLabel.text = "/" + needSoul;
		// needSoul must be positive; float division by zero gives Infinity or NaN rather than
		// throwing.
		m_ProgressBar.setProgress(1f * (float)currentSoul / (float)needSoul, 0f);
		m_collectLabel.text = Localization.Format("fragmentCollect_collect", currentGetAmount);
		m_MSgLabel2.text = needSoul.ToString();
		if (Config.Language == "en")
		{
			// The label is moved only for English.
			m_MSgLabel2.transform.localPosition = new Vector3(3423254f, -1747f, 0f);
		}
		StartCoroutine(ProgressBarAnimation());
	}

	private IEnumerator ProgressBarAnimation()
	{
		yield return new WaitForSeconds(1f);
		int tmpCurrentFragmentAmount = currentSoul + currentGetAmount;
		m_CurrentFragmentLabel.SetNumberTo(tmpCurrentFragmentAmount);
		// The second argument is the gained fraction. For example, with 30 current, 20 gained and
		// 100 needed, the call passes 0.5 and 0.2.
		m_ProgressBar.setProgress(1f * (float)tmpCurrentFragmentAmount / (float)needSoul, 1f * (float)tmpCurrentFragmentAmount / (float)needSoul - 1f * (float)currentSoul / (float)needSoul);
		yield return new WaitForSeconds(1f);
		// Exactly one of the two buttons ends up active, and the boundary total == needSoul counts
		// as complete.
		m_CloseBtnModule.gameObject.SetActive(tmpCurrentFragmentAmount < needSoul);
		m_NextStepBtnModule.gameObject.SetActive(tmpCurrentFragmentAmount >= needSoul);
	}

	public void NextStep()
	{
		// The popup closes before the callback runs, so the callback may open the next page.
		OnClose();
		if (nextStepFunc != null)
		{
			nextStepFunc();
		}
	}

	/// <summary>
	/// Unknown star values, including 0, fall back to "N ".
	/// </summary>
	private string RareLabel(int star)
	{
		switch (star)
		{
		case 1:
			return "R ";
		case 2:
			return "SR ";
		case 3:
			return "SSR ";
		case 4:
			return "UR ";
		case 999:
			return "EVENT ";
		default:
			return "N ";
		}
	}

	private string RareLabel(Rarity rarity)
	{
		switch (rarity)
		{
		case Rarity.R:
			return "R ";
		case Rarity.SR:
			return "SR ";
		case Rarity.SSR:
			return "SSR ";
		case Rarity.Event:
			return "Event";
		case Rarity.SSR_Plus:
			return "SSR+ ";
		default:
			return "N ";
		}
	}
}
