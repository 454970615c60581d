// Stand-in for the Unity engine: ColorUtility's HTML colour parsing (#RGB, #RRGGBB, #RGBA, #RRGGBBAA; src/ passes no colour names)
using System.Globalization;

namespace UnityEngine
{
	public static class ColorUtility
	{
		public static bool TryParseHtmlString(string htmlString, out Color color)
		{
			color = new Color(0f, 0f, 0f, 0f);
			// A string without a leading '#', such as a colour name, gives false here, while Unity
			// reads it as a literal colour name.
			if (string.IsNullOrEmpty(htmlString) || htmlString[0] != '#') return false;
			string hex = htmlString.Substring(1);
			if (!uint.TryParse(hex, NumberStyles.HexNumber, CultureInfo.InvariantCulture, out uint v)) return false;
			switch (hex.Length)
			{
				case 3: hex = "" + hex[0] + hex[0] + hex[1] + hex[1] + hex[2] + hex[2] + "ff"; break;
				case 4: hex = "" + hex[0] + hex[0] + hex[1] + hex[1] + hex[2] + hex[2] + hex[3] + hex[3]; break;
				case 6: hex += "ff"; break;
				case 8: break;
				default: return false;
			}
			v = uint.Parse(hex, NumberStyles.HexNumber, CultureInfo.InvariantCulture);
			color = new Color32((byte)(v >> 24), (byte)(v >> 16), (byte)(v >> 8), (byte)v);
			return true;
		}
	}
}
