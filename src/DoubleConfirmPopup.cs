/*
 * Shows a confirmation dialog whose confirm button works only while a tick box is checked. Setup
 * fills the labels, stores the callback and flips the tick once, so the dialog opens unticked.
 * OnConfirm runs the callback and then closes the dialog.
 */
using UnityEngine;

using System;

/// <summary>
/// Pop up double confirmation dialog.
/// </summary>
public class DoubleConfirmPopup : PopupPageContainer
{
		public GameObject tick;
		public UIButton confirmBtn;
        public UILabel messageLabel;
        public UILabel confirmTips;

        /// <summary>
        /// This starts true so that the flip in Setup leaves it false and the confirm button
        /// disabled until the user ticks.
        /// </summary>
        public bool tickEnable = true;

        public Action callBack;

        protected override void Start()
        {
            base.Start();
        }

        protected override void Update()
        {
            if (Input.GetKeyDown(KeyCode.Escape))
            {
                // Calls the base close directly, so Escape skips the cancel sound that the OnClose
                // override plays.
                base.OnClose();
            }
        }

        public void Setup( string title, string message, string tips, Action callBack)
        {
            TitleLabel.text = title;
            messageLabel.text = message;
            if (confirmTips != null)
            {
                confirmTips.text = tips;
            }

            this.callBack = callBack;

            // This flips the tick rather than setting it, so it relies on tickEnable still being
            // true when Setup runs.
            TickClick();
        }

        public void TickClick()
        {
            tickEnable = !tickEnable;
            tick.SetActive(tickEnable);

            confirmBtn.isEnabled = tickEnable;
            confirmBtn.SetState(tickEnable ? UIButtonColor.State.Normal : UIButtonColor.State.Disabled, false);
        }

        public void OnConfirm()
        {
            if (callBack != null)
            {
                callBack();
            }

            OnClose();
        }

        public override void OnClose()
        {
            SoundManger.PlaySound(SoundManger.SoundEffectType.btn_cancel);
            base.OnClose();
        }
}
