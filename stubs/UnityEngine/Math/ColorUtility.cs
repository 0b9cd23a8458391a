// Stand-in for Unity's ColorUtility: parses "#RGB", "#RGBA", "#RRGGBB", "#RRGGBBAA" and Unity's named colours.
using System;
using System.Collections.Generic;
using System.Globalization;

namespace UnityEngine {
	public static class ColorUtility {
		private static readonly Dictionary<string, string> named = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase) {
			{ "red", "FF0000" }, { "cyan", "00FFFF" }, { "blue", "0000FF" }, { "darkblue", "0000A0" },
			{ "lightblue", "ADD8E6" }, { "purple", "800080" }, { "yellow", "FFFF00" }, { "lime", "00FF00" },
			{ "fuchsia", "FF00FF" }, { "white", "FFFFFF" }, { "silver", "C0C0C0" }, { "grey", "808080" },
			{ "black", "000000" }, { "orange", "FFA500" }, { "brown", "A52A2A" }, { "maroon", "800000" },
			{ "green", "008000" }, { "olive", "808000" }, { "navy", "000080" }, { "teal", "008080" },
			{ "aqua", "00FFFF" }, { "magenta", "FF00FF" },
		};

		public static bool TryParseHtmlString(string htmlString, out Color color) {
			color = new Color(0f, 0f, 0f, 0f);
			if (string.IsNullOrEmpty(htmlString)) return false;
			string hex;
			if (htmlString[0] == '#') {
				hex = htmlString.Substring(1);
				if (hex.Length == 3 || hex.Length == 4) {
					string wide = "";
					foreach (char c in hex) wide += new string(c, 2);
					hex = wide;
				}
			} else if (!named.TryGetValue(htmlString, out hex)) {
				return false;
			}
			if (hex.Length == 6) hex += "FF";
			if (hex.Length != 8) return false;
			uint value;
			if (!uint.TryParse(hex, NumberStyles.AllowHexSpecifier, CultureInfo.InvariantCulture, out value)) return false;
			color = new Color(((value >> 24) & 0xFF) / 255f, ((value >> 16) & 0xFF) / 255f, ((value >> 8) & 0xFF) / 255f, (value & 0xFF) / 255f);
			return true;
		}
	}
}
