using System;
using UnityEngine;

/// <summary>
/// One labelled input row of the test setup screen: shows its name and a default value, and hands
/// each change of the value to its callback.
/// </summary>
public class InputEntity : MonoBehaviour
{
	public UILabel nameLabel;
	public UIInput input;

	private Action<string> onInputSubmit;

	public void Setup(string name, string defaultText, Action<string> inInputSubmit)
	{
		this.name = name;
		nameLabel.text = name;
		onInputSubmit = inInputSubmit;
		input.value = defaultText;
		EventDelegate.Add(input.onChange, OnInputChanged);
	}

	private void OnInputChanged()
	{
		if (onInputSubmit != null)
		{
			onInputSubmit(input.value);
		}
	}
}
