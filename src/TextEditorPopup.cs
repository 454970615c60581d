using UnityEngine;

/// <summary>
/// Popup to edit a text (guild bulletin or description). Confirming hands the text to
/// OnTextUpdated, which saves it and calls back to close the popup; with checkInput an empty text
/// is refused.
/// </summary>
public class TextEditorPopup : PopupPageContainer
{
	public delegate void OnTextUpdatedDelegate(string text, System.Action callback);
	public OnTextUpdatedDelegate OnTextUpdated;

	public UIInput inputField;
	public bool checkInput;

	public void SetDefaultText(string text)
	{
		inputField.value = text;
	}

	/// <summary>
	/// Wired to the confirm button.
	/// </summary>
	public void OnConfirm()
	{
		SoundManger.PlaySound(SoundManger.SoundEffectType.btn_confirm);
		string text = inputField.value;
		if (checkInput && string.IsNullOrEmpty(text.Trim()))
		{
			PopupAlert.ShowAlertMessage(Localization.Get("input_default_text"));
			return;
		}
		if (OnTextUpdated != null)
		{
			OnTextUpdated(text, OnClose);
		}
		else
		{
			OnClose();
		}
	}
}
