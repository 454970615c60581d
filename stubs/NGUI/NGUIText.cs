// Stand-in for the NGUI library: NGUIText, text alignment and the colour markup of label text
using System.Text.RegularExpressions;

public static class NGUIText
{
	public enum Alignment { Automatic, Left, Center, Right }

	static readonly Regex Markup = new Regex(@"\[(?:[0-9a-fA-F]{6}|[0-9a-fA-F]{8}|-|/?[bisu]|/?sub|/?sup|c|/c)\]");

	/// <summary>The text without colour and style tags such as [FF0000] and [-].</summary>
	internal static string StripSymbols(string text)
	{
		return string.IsNullOrEmpty(text) ? "" : Markup.Replace(text, "");
	}
}
