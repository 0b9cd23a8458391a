using Newtonsoft.Json.Converters;

/// <summary>
/// Reads and writes enums as their EnumMember names, e.g. "Full". Numbers are refused as well as
/// unknown names, so a script with a bad value fails to load instead of picking a wrong member.
/// </summary>
public class StringEnumConverterWithFix : StringEnumConverter
{
	public StringEnumConverterWithFix() {
		this.AllowIntegerValues = false;
	}
}
