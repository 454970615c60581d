/*
 * A page controller that turns on the navigation bar blocker when it wakes and turns it off once
 * it has disappeared. After it appears, it runs an optional callback.
 */
using System;
using UnityEngine;

public class SwitchRootPage : PageControllerBase
{
	public System.Action didAppearCallBack;

	public override void pageSignature()
	{
		signature = PageSignature.SwitchRootPage;
	}

	public override void Awake()
	{
		NavBar.Instance.EnableBlocker();
		base.Awake();
	}

	public override void didAppear()
	{
		base.didAppear();
		if (didAppearCallBack != null)
		{
			didAppearCallBack();
		}
	}

	public override void didDisappear()
	{
		base.didDisappear();
		NavBar.Instance.DisableBlocker();
	}
}
