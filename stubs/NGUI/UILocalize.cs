// Stand-in for the NGUI library: UILocalize, gives its label the text of a localization key (through the game's Localization)
using UnityEngine;

public class UILocalize : MonoBehaviour
{
	public string key;

	void OnEnable()
	{
		UILabel label = GetComponent<UILabel>();
		if (label != null && !string.IsNullOrEmpty(key)) label.text = NGUIGameLink.Localize(key);
	}

	/// <summary>Shows the key's text on the label, formatted with the arguments if any, and keeps the key on the label's UILocalize.</summary>
	public static void Set(UILabel label, string key, params object[] args)
	{
		if (label == null) return;
		UILocalize loc = label.GetComponent<UILocalize>();
		if (loc != null) loc.key = key;
		label.Set(key, args);
	}
}
