/*
 * Popup container whose Start sets a fixed title text; Update only defers to the base class.
 */
using UnityEngine;

public class PVPRewardPopupPage : PopupPageContainer
{
	private void Start()
	{
		base.Start();
		TitleLabel.text = "兌換獎勵";
	}

	private void Update()
	{
		base.Update();
	}
}
