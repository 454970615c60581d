/*
 * Lets the player pick one reward from a scrolling list and reports its index on confirm.
 * SetOptions stores the list and feeds it to the scroll module, and InitPage disables confirm and
 * builds the pool with OptionUpdate as the per-element callback. OptionUpdate binds each pooled
 * icon, moves the single selectTick onto the chosen icon and greys the others. OnConfirm defers
 * onConfirm(selectIndex) to the close delegate.
 */
using UnityEngine;
using System.Collections.Generic;

public class SelectRewardPopup : PopupPageContainer
{
	[SerializeField]
	protected UIScrollModule m_ScrollModule;

	public GameObject selectTick;

	public UIButton confirmButton;

	public System.Action<int> onConfirm;
	public List<RewardData> options;
	/// <summary>
	/// -1 means nothing chosen; otherwise an index into options found by IndexOf on the clicked
	/// icon's reward data.
	/// </summary>
	public int selectIndex = -1;

	private void OptionUpdate(GameObject go, object data)
	{
		RewardIconController iconController = go.GetComponent<RewardIconController>();
		iconController.SetupRewardData((RewardData)data);
		iconController._iconClicked = (RewardIconController icon) => {
			// Duplicate reward entries resolve to the first index IndexOf reports.
			int i = options.IndexOf(icon.rewardData);
			if (selectIndex != i)
			{
				selectTick.transform.parent = icon.transform;
				selectTick.transform.localPosition = new Vector3(40, 40, 0);
				selectTick.SetActive(true);
				selectIndex = i;
				confirmButton.isEnabled = true;
				UpdateRewardIconColor(icon, true);
				foreach (GameObject subGo in m_ScrollModule.elementPool)
				{
					RewardIconController subIcon = subGo.GetComponent<RewardIconController>();
					// Pooled elements are recycled, so every pooled icon other than the selected
					// one is greyed, not just the previous selection.
					if (selectIndex != -1 && subIcon.rewardData != options[selectIndex])
					{
						UpdateRewardIconColor(subIcon, false);
					}
				}
			}
		};
		// Clicks on the pet icon are forwarded so they select the same reward.
		iconController.petIcon._iconClicked = (PetIconController_v2 petIcon) => {
			iconController._iconClicked(iconController);
		};

		// With no selection every icon stays full colour; once one is chosen, non-matching icons
		// turn grey.
		UpdateRewardIconColor(iconController, selectIndex == -1 || iconController.rewardData == options[selectIndex]);
		// Because pooled objects are rebound to new data, the tick is re-parented when this
		// element now shows the selected reward.
		if (selectTick.transform.parent != go.transform && selectIndex != -1 && iconController.rewardData == options[selectIndex])
		{
			selectTick.transform.parent = go.transform;
			selectTick.transform.localPosition = new Vector3(40, 40, 0);
			selectTick.SetActive(true);
		}
		else
		{
			selectTick.SetActive(false);
		}
	}

	protected void Start()
	{
		base.Start();
	}

	public void UpdateRewardIconColor(RewardIconController rewardIcon, bool isSelect)
	{
		Color color = isSelect ? Color.white : new Color(0.5f, 0.5f, 0.5f, 1);
		foreach (UISprite sprite in rewardIcon.GetComponentsInChildren<UISprite>())
		{
			sprite.color = color;
		}
		foreach (UI2DSprite sprite in rewardIcon.GetComponentsInChildren<UI2DSprite>())
		{
			sprite.color = color;
		}
		foreach (UITexture sprite in rewardIcon.GetComponentsInChildren<UITexture>())
		{
			sprite.color = color;
		}
	}

	public void InitPage()
	{
		TitleLabel.text = Localization.Get("select");
		confirmButton.isEnabled = false;
		StartCoroutine(m_ScrollModule.initPool(20, OptionUpdate, 4, 2));
	}

    public void OnConfirm()
    {
		if (selectIndex != -1)
		{
        	// Without a selection the popup closes without calling onConfirm.
        	onCloseDelegate = () => { onConfirm(selectIndex); };
		}
        OnClose();
    }

	public override void OnClose()
	{
		SoundManger.PlaySound(SoundManger.SoundEffectType.btn_cancel);
		base.OnClose();
	}

	public void SetOptions(List<RewardData> options)
	{
		this.options = options;
		List<object> modList = new List<object>();
		if (options != null)
		{
			foreach (RewardData reward in options)
			{
				modList.Add(reward);
			}
		}
		m_ScrollModule.SetDataList(modList);
	}
}
