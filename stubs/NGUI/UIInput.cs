// Stand-in for the NGUI library: UIInput, a text field: keeps its value, shows it on its label and runs onChange with UIInput.current the input (onSubmit waits for a Return key, which no input here sends)
using System.Collections.Generic;
using UnityEngine;

public class UIInput : MonoBehaviour
{
	public enum InputType { Standard }

	public enum KeyboardType { Default }

	public UILabel label;
	public InputType inputType = InputType.Standard;
	public KeyboardType keyboardType = KeyboardType.Default;
	public List<EventDelegate> onChange = new List<EventDelegate>();
	public List<EventDelegate> onSubmit = new List<EventDelegate>();
	// The input whose onChange runs (NGUI's): a handler that a prefab's copies share finds its copy.
	public static UIInput current;

	[SerializeField] string mValue = "";
	string mDefaultText = "";

	public bool isSelected { get; set; }

	/// <summary>The prefab would name the label; without one, the label under the field, else a new one.</summary>
	void Awake()
	{
		if (label == null) label = GetComponentInChildren<UILabel>();
		if (label == null) label = NGUITools.AddChild<UILabel>(gameObject);
	}

	/// <summary>The text shown while the value is empty.</summary>
	public string defaultText
	{
		get { return mDefaultText; }
		set
		{
			mDefaultText = value ?? "";
			UpdateLabel();
		}
	}

	public string value
	{
		get { return mValue; }
		set
		{
			string v = value ?? "";
			if (v == mValue) return;
			mValue = v;
			UpdateLabel();
			Run(onChange);
		}
	}

	public void UpdateLabel()
	{
		if (label == null) return;
		if (string.IsNullOrEmpty(mValue)) label.text = mDefaultText;
		else label.text = mValue;
	}

	void Run(List<EventDelegate> list)
	{
		UIInput before = current;
		current = this;
		try { EventDelegate.Execute(list); }
		finally { current = before; }
	}
}
