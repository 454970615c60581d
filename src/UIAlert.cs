using System.Collections;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// The game's alert dialog, built from a prefab under one shared panel on top of the UI root.
/// The create functions return it hidden and blocking; buttons are added from templates with Add,
/// and Show opens it.
/// </summary>
public class UIAlert : EpisodeAlert
{
	public new static string ConfirmButtonTemplate = "UIAlert-Button-Confirm";
	public new static string CancelButtonTemplate = "UIAlert-Button-Cancel";
	public static string VIPButtonTemplate = "UIAlert-Button-VIP";

	public new static GameObject uiPanelObj;
	public new static UIPanel uiPanel;
	public new static UIPanel uiAPIPanel;

	private static string panelName = "UIAlert-Panel";

	// scene layout
	public UILabel chancesLabel;
	public UILabel chancesResetTimeLabel;
	public UILabel countDownLabel;

	// general
	public string chances = string.Empty;
	public bool showChancesResetTime;

	public new void TouchBlocker(bool on = true)
	{
		if (touchBlocker == null)
		{
			touchBlocker = gameObject.AddComponent<BoxCollider>();
			touchBlocker.size = new Vector3(4096, 4096, 1);
		}
		touchBlocker.enabled = on;
	}

	/// <summary>
	/// Returns null when no UIRoot is found; callers must check before calling Show.
	/// </summary>
	public static UIAlert create(string title, string message = "", Layout layout = Layout.HORIZONTAL, int width = 550, int height = 400, string template = null, string chances = "", bool showChancesResetTime = false)
	{
		string alertTemplate = template != null ? template : "UIAlert";
		UIAlert alert = CreateFrom(alertTemplate, title, message, layout, width, height);
		if (alert != null)
		{
			alert.chances = chances;
			alert.showChancesResetTime = showChancesResetTime;
			if (alert.touchBlocker == null)
			{
				alert.touchBlocker = alert.GetComponent<BoxCollider>();
			}
		}
		return alert;
	}

	/// <summary>
	/// Same as create, with the scroll-view prefab whose scrollModule lists rows.
	/// </summary>
	public static UIAlert CreateWithScrollView(string title, string message = "", Layout layout = Layout.HORIZONTAL, int width = 550, int height = 700)
	{
		return CreateFrom("UIAlert-ScrollView-Template", title, message, layout, width, height);
	}

	private static UIAlert CreateFrom(string alertTemplate, string title, string message, Layout layout, int width, int height)
	{
		UIRoot root = GetUIRoot();
		if (root == null)
		{
			Debug.Log("UIAlert Warning! UIRoot script not found");
			return null;
		}
		if (uiPanel == null)
		{
			uiPanel = CreatePanel(root);
		}
		uiPanel.enabled = true;
		uiPanel.name = panelName;
		// Alerts sit above normal pages; the API panel made in CreatePanel sits above them.
		uiPanel.depth = (int)MessageDepth.MessageBox;
		uiPanel.sortingOrder = (int)MessageDepth.MessageBox;

		UIAlert alertScreen = Instantiate(alertTemplate, uiPanel);
		alertScreen.transform.Reset();
		// Starts transparent so nothing flashes before the open animation scales it in.
		alertScreen.GetComponent<UIWidget>().alpha = 0f;
		alertScreen.title = title;
		alertScreen.message = message;
		alertScreen.layout = layout;
		alertScreen.panel = uiPanel;
		alertScreen.width = width;
		alertScreen.height = height;

		Utility.UpgradeBundleAtlas(alertScreen.transform, true);

		if (alertScreen.titleBadge != null)
		{
			alertScreen.titleBadge.gameObject.SetActive(!string.IsNullOrEmpty(title));
		}

		alertScreen.Hide();
		alertScreen.Block();
		return alertScreen;
	}

	/// <summary>
	/// Confirmation of a purchase: the cost with the icon of its asset, red when the player cannot
	/// pay it, and the remaining chances when given.
	/// </summary>
	public static UIAlert createConfirm(string title, RewardType assetType, int cost, string message, string assetID, string chances = "")
	{
		string iconPath = string.Empty;
		if (assetType == RewardType.Item)
		{
			PlayerData playerData = MainGameController.RunningGame.playerInfo;
			if (assetID != null && playerData.itemDict.ContainsKey(assetID))
			{
				iconPath = playerData.itemDict[assetID].ItemIconPath;
			}
		}

		UIAlert alert = create(title, message, Layout.HORIZONTAL, 550, 338, "UIAlert-Confirm-Template", chances);
		if (alert != null)
		{
			// Exactly one of the two icons is shown: the item picture when there is one. The asset
			// icon names the asset either way: Start's cost check reads it.
			bool showAssetIcon = string.IsNullOrEmpty(iconPath);
			if (alert.m_AssetIcon != null)
			{
				alert.m_AssetIcon.gameObject.SetActive(showAssetIcon);
				alert.m_AssetIcon.SetAsset(assetType, assetID);
			}
			if (!showAssetIcon && alert.itemIcon != null)
			{
				alert.itemIcon.gameObject.SetActive(true);
				alert.itemIcon.filePath = iconPath;
				alert.itemIcon.LoadTex();
			}
			alert.cost = cost;
			alert.consume = Localization.Get("consume") + ": ";
		}
		return alert;
	}

	public new static UIAlert createUnlock(string title, RewardData costData, string message, int before, int after)
	{
		UIAlert alert = create(title, message, Layout.HORIZONTAL, 562, 426, "UIAlert-Unlock-Template");
		if (alert != null)
		{
			if (alert.rewardIcon != null)
			{
				alert.rewardIcon.SetupRewardData(costData);
				alert.rewardIcon.setDepth(240);
			}
			// A negative result is shown as a red "0".
			alert.before = before + string.Empty;
			alert.after = Converter.ColorString((after >= 0 ? after.ToString() : "0"), after <= 0 ? EColor.LIGHT_RED : EColor.LIGHT_GREEN);
		}
		return alert;
	}

	// -----
	// Adds UI elements (buttons) into the alert's table
	// -----
	public T Add<T>(string template) where T : Component
	{
		GameObject go = Resources.Load(template) as GameObject;
		if (go == null)
		{
			Debug.Log("! NGUI-Alert Warning cannot load: " + template);
			return null;
		}
		return Add<T>(go);
	}

	/// <summary>
	/// Each added row gets a 230 cell width, a render order offset of 230 and z = -100, so it draws
	/// in front of the alert body.
	/// </summary>
	public T Add<T>(GameObject go) where T : Component
	{
		GameObject goo = NGUITools.AddChild(table.gameObject, go);
		table.cellWidth = 230;
		UIWidget w = goo.GetComponent<UIWidget>();
		if (w != null)
		{
			Utility.AddRenderOrder(w.gameObject, 230);
			w.transform.localPosition = new Vector3(w.transform.localPosition.x, w.transform.localPosition.y, -100);
		}
		T component = goo.GetComponent<T>();
		if (component == null)
		{
			component = goo.AddComponent<T>();
		}
		return component;
	}

	public new void Block()
	{
		// Touches outside the dialog are swallowed instead of reaching the page below.
		BoxCollider box = GetComponent<BoxCollider>();
		if (box != null)
		{
			box.size = new Vector3(4096f, 4096f, -1f);
		}
	}

	private static UIAlert Instantiate(string alertTemplate, UIPanel panel)
	{
		GameObject template = Resources.Load(alertTemplate) as GameObject;
		UIWidget blackBG = panel.GetComponentInChildren<UISprite>();
		GameObject obj = NGUITools.AddChild(panel.gameObject, template);

		UIAlert alert = obj.GetComponent<UIAlert>();
		if (alert == null)
		{
			alert = obj.AddComponent<UIAlert>();
		}
		alert.panelBox = blackBG != null ? blackBG.GetComponent<BoxCollider>() : null;
		return alert;
	}

	private static UIPanel CreatePanel(UIRoot root)
	{
		if (uiPanelObj == null)
		{
			GameObject template = Resources.Load(panelName) as GameObject;
			uiPanelObj = NGUITools.AddChild(root.gameObject, template);
			uiPanelObj.transform.localPosition = Vector3.zero;
			uiPanelObj.name = panelName;

			// The API error panel is a child panel above the alerts, on the same layer.
			uiAPIPanel = new GameObject().AddComponent<UIPanel>();
			uiAPIPanel.transform.parent = uiPanelObj.transform;
			uiAPIPanel.gameObject.layer = uiPanelObj.layer;
			uiAPIPanel.transform.localPosition = Vector3.zero;
			uiAPIPanel.transform.localScale = Vector3.one;
			uiAPIPanel.depth = uiAPIPanel.sortingOrder = 11000;
		}
		UIPanel result = uiPanelObj.GetComponent<UIPanel>();
		if (result == null)
		{
			result = uiPanelObj.AddComponent<UIPanel>();
		}
		return result;
	}

	/// <summary>
	/// Sets the alert's size; vertical rows stretch to the container minus the padding.
	/// </summary>
	public override void Resize()
	{
		GetComponent<UIWidget>().width = width;
		GetComponent<UIWidget>().height = height;

		if (table == null)
		{
			return;
		}
		UIWidget container = NGUITools.FindInParents<UIWidget>(table.gameObject);
		List<Transform> rows = table.GetChildList();
		if (rows.Count > 0 && container != null)
		{
			Vector2 newSize = new Vector2(container.width, container.height);
			if (newSize != lastScreenSize)
			{
				lastScreenSize = newSize;
				if (layout == Layout.VERTICAL)
				{
					rows.ForEach(child =>
					{
						UIWidget myW = child.GetComponent<UIWidget>();
						myW.leftAnchor.target = container.transform;
						myW.leftAnchor.absolute = (int)padding.x;
						myW.rightAnchor.target = container.transform;
						myW.rightAnchor.absolute = (int)padding.x * -1;
					});
				}
			}
		}
	}

	public new void Start()
	{
		if (titleLabel != null)
		{
			titleLabel.text = title;
		}
		if (messageLabel != null)
		{
			messageLabel.text = message;
		}
		if (chancesLabel != null)
		{
			chancesLabel.gameObject.SetActive(!string.IsNullOrEmpty(chances));
			chancesLabel.text = chances;
		}
		if (chancesResetTimeLabel != null)
		{
			chancesResetTimeLabel.gameObject.SetActive(showChancesResetTime);
			if (showChancesResetTime)
			{
				chancesResetTimeLabel.text = GameTime.Instance.GetDailyResetCountdownString();
			}
		}
		if (costLabel != null)
		{
			bool costEnough = true;
			if (m_AssetIcon != null)
			{
				costEnough = MainGameController.RunningGame.playerInfo.HasEnoughAsset(m_AssetIcon.AssetType, m_AssetIcon.AssetID, cost);
			}
			costLabel.text = cost == 0 ? Converter.ColorString(Localization.Get("freeDraw"), EColor.REGULAR_TEXT) : Converter.ColorString(cost.ToString(), costEnough ? EColor.REGULAR_TEXT : EColor.LIGHT_RED);
		}
	}

	public new void Show(Vector2 position = new Vector2(), EventDelegate.Callback onPopupFinished = null)
	{
		transform.localPosition = new Vector3(position.x, position.y, 0f);
		NGUITools.SetActive(gameObject, true);
		Resize();
		Reorder();
		_onPopupFinished = onPopupFinished;
		StartCoroutine(openPopup());
	}

	/// <summary>
	/// Shows the unlock alert above the other alerts of the panel.
	/// </summary>
	public new void ShowUnlock(Vector2 position = new Vector2(), EventDelegate.Callback onPopupFinished = null)
	{
		transform.localPosition = new Vector3(position.x, position.y, 0f);
		NGUITools.SetActive(gameObject, true);
		Resize();

		int tmpDepth = startDepth + panel.GetComponentsInChildren<UIAlert>().Length * 50;
		GetComponent<UIWidget>().depth = tmpDepth;
		UIButton[] btns = gameObject.GetComponentsInChildren<UIButton>(true);
		foreach (UIButton b in btns)
		{
			UIWidget[] widgets = b.gameObject.GetComponentsInChildren<UIWidget>(true);
			for (int j = 0; j < widgets.Length; j++)
			{
				// Button widgets are numbered upward from the dialog depth so buttons stay on top.
				widgets[j].depth = tmpDepth + j + 1;
			}
		}
		_onPopupFinished = onPopupFinished;
		StartCoroutine(openPopup());
	}

	public override IEnumerator openPopup()
	{
		panel.enabled = true;
		if (panelBox != null)
		{
			panelBox.enabled = true;
		}
		GetComponent<UIWidget>().alpha = 1f;
		SoundManger.PlaySound(SoundManger.SoundEffectType.popup_show_normal);
		if (pageBoard != null)
		{
			pageBoard.transform.localScale = new Vector3(0.01f, 0.01f, 1f);
			CommonMethod.scaleTo(pageBoard.gameObject, Vector3.one, 0.18f, 0, UITweener.Style.Once, UITweener.Method.EaseIn, null);
		}
		// Waits for the 0.18 s scale tween, so the callback and countdown start once it is open.
		yield return new WaitForSeconds(.18f);

		if (autoConfirmTime > 0)
		{
			StartCoroutine(ConfirmCountDown());
		}
		if (_onPopupFinished != null)
			_onPopupFinished();
	}

	protected override IEnumerator closePopup(bool destroyOnClose = false, bool manulClose = false)
	{
		SoundManger.PlaySound(SoundManger.SoundEffectType.popup_close);
		if (pageBoard != null)
		{
			CommonMethod.scaleTo(pageBoard.gameObject, new Vector3(0.01f, 0.01f, 1f), 0.08f, 0.0f, UITweener.Style.Once, UITweener.Method.EaseIn, null);
		}
		yield return new WaitForSeconds(.05f);

		NGUITools.SetActive(gameObject, false);
		// The shared panel stays on while another alert is still open.
		bool otherOpen = false;
		foreach (UIAlert other in panel.GetComponentsInChildren<UIAlert>())
		{
			otherOpen |= other != this;
		}
		if (!otherOpen)
		{
			panel.enabled = false;
			if (panelBox != null)
			{
				panelBox.enabled = false;
			}
		}
		if (destroyOnClose)
			Destroy(gameObject);
	}

	/// <summary>
	/// After AddAutoConfirm, confirms by itself, counting down in the message.
	/// </summary>
	IEnumerator ConfirmCountDown()
	{
		while (autoConfirmTime > 0)
		{
			messageLabel.text = message + "\n" + Localization.Format("alertAutoConfirmMessage", Mathf.CeilToInt(autoConfirmTime - Time.time));
			if (Time.time >= autoConfirmTime)
			{
				// Cleared first so a later open does not confirm again.
				autoConfirmTime = 0;
				EventDelegate.Execute(buttonConfirm.onClick);
			}
			else
			{
				yield return new WaitForSeconds(1);
			}
		}
	}
}
