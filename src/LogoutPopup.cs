/*
 * Shows a titled confirmation popup whose confirm button stays disabled until the user ticks a
 * box. Confirming runs the stored callback, if there is one, and then closes the popup with the
 * cancel sound.
 */
using UnityEngine;

public class LogoutPopup : PopupPageContainer {

	public GameObject tick;
	public UIButton confirmBtn;
	public UILabel messageLabel;
	public System.Action callBack;
	public bool tickEnable = true;

	protected override void Start () {
		base.Start();
	}

	public void Setup(string title, string message, System.Action callBack)
	{
		this.TitleLabel.text = title;
		this.messageLabel.text = message;
		this.callBack = callBack;
		// tickEnable starts true, so this first toggle opens the popup with the tick hidden and
		// confirm disabled.
		this.TickClick();
	}

	public void TickClick()
	{
		this.tickEnable = !this.tickEnable;
		this.tick.SetActive(this.tickEnable);
		this.confirmBtn.isEnabled = this.tickEnable;
		this.confirmBtn.SetState(this.tickEnable ? UIButtonColor.State.Normal : UIButtonColor.State.Disabled, false);
	}
	
	public void OnConfirm()
	{
		if (this.callBack != null)
			this.callBack();
		this.OnClose();
	}

	public override void OnClose ()
	{
		SoundManger.PlaySound(SoundManger.SoundEffectType.btn_cancel);
		base.OnClose ();
	}
}
