/*
 * Popup that collects a short code from a text input. As the player types, it strips non-word
 * characters and underscores and cuts the text to inputLength characters. OnConfirm plays a sound,
 * passes the filtered text to the confirm callback, then closes through the base popup. The
 * onClose callback runs only when OnClose itself is called.
 */
using System.Collections.Generic;
using System.Text.RegularExpressions;
using UnityEngine;

public class PasswordInputPopup : PopupPageContainer
{
	public UIInput inputField;
	public UILabel password;
	public UILabel messageLabel;

	private int inputLength;

	private string final = string.Empty;

	private System.Action<string> onComfirm;
	private System.Action onClose;

	public void Setup(System.Action<string> onComfirm, System.Action onClose = null, int inputLength = 4, string message = "", UIInput.KeyboardType keyboardType = UIInput.KeyboardType.Default, UIInput.InputType inputType = UIInput.InputType.Standard)
	{
		this.onComfirm = onComfirm;
		this.onClose = onClose;
		messageLabel.text = message;
		this.inputLength = inputLength;
		inputField.keyboardType = keyboardType;
		inputField.inputType = inputType;
	}

	public void OnInputPassword()
	{
		// \W|_ removes every non-word character plus the underscore, e.g. "a_b-1" becomes "ab1".
		inputField.value = Regex.Replace(inputField.value, "\\W|_", string.Empty);

		final = inputField.value;

		if (final.Length > inputLength)
		{
			// Keeps only the first inputLength characters: with the default 4, "12345" becomes
			// "1234".
			inputField.value = final = final.Remove(inputLength, final.Length - inputLength);
		}
	}

	public void OnConfirm()
	{
		SoundManger.PlaySound(SoundManger.SoundEffectType.btn_confirm);

		if (onComfirm != null)
		{
			onComfirm(final);
		}

		base.OnClose();
	}

	public override void OnClose()
	{
		base.OnClose();

		if (onClose != null)
		{
			onClose();
		}
	}
}
