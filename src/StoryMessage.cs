using UnityEngine;

/// <summary>
/// The text of a story line and the name of who says it; the name plate hides when no one speaks.
/// </summary>
public class StoryMessage : StoryElement
{
	public UILabel nameLabel;
	public UILabel messageLabel;
	public GameObject namePlate;

	public override StoryTween.Target element
	{
		get { return StoryTween.Target.Message; }
	}

	public void Show(string name, string message)
	{
		if (nameLabel != null)
		{
			nameLabel.text = name;
		}
		if (namePlate != null)
		{
			namePlate.SetActive(!string.IsNullOrEmpty(name));
		}
		if (messageLabel != null)
		{
			messageLabel.text = message;
		}
	}
}
