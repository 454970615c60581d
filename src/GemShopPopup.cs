using System;
using UnityEngine;

/// <summary>
/// Gem shop as a popup (from "not enough gems" dialogs, also in battle); onCloseCallBack runs once it has closed.
/// </summary>
public class GemShopPopup : PopupPageContainer
{
	public GemShopPage gemShopPage;
	public Action onCloseCallBack;

	protected override void Awake()
	{
		base.Awake();
		onCloseDelegate = () => {
			if (onCloseCallBack != null)
				onCloseCallBack();
		};
	}

	protected override void Start()
	{
		base.Start();
		TitleLabel.text = Localization.Get("gemShop");
		gemShopPage.Setup();
	}
}
