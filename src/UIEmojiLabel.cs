using System.Text.RegularExpressions;

/// <summary>
/// A chat label that shows emoji (characters outside the basic plane, drawn from the emoji atlas).
/// </summary>
public class UIEmojiLabel : UILabel
{
	/// <summary>True when text holds an emoji, i.e. a surrogate pair, as Config.RemoveEmoji defines it.</summary>
	public static bool HasEmoji(string text)
	{
		return !string.IsNullOrEmpty(text) && Regex.IsMatch(text, "\\p{Cs}");
	}
}
