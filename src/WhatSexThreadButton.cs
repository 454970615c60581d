using System;
using UnityEngine;

/// <summary>
/// A sub-thread entry of the WhatSex page: its name and icon; a click runs the page's action.
/// </summary>
public class WhatSexThreadButton : MonoBehaviour
{
	public UILabel nameLabel;
	public ImageFromFile iconLoader;
	public UIButton button;

	private Action onClick;

	public void Setup(WhatSexSubThreadSetting setting, Action onClick)
	{
		this.onClick = onClick;
		nameLabel.text = setting.name;
		if (!string.IsNullOrEmpty(setting.icon_path))
			iconLoader.LoadTex(setting.icon_path);
		button.onClick.Clear();
		button.onClick.Add(new EventDelegate(OnClick));
	}

	public void OnClick()
	{
		if (onClick != null)
			onClick();
	}
}
