/*
 * Reads a setting text as a yes or no answer, ignoring case and outer spaces; null counts as
 * empty, and text such as "maybe" is neither true nor false.
 */
namespace DVDVideoSoft.Utils
{
	public static class FormattingFunctions
	{
		public static bool IsTrueValue(string value)
		{
			value = (value ?? "").Trim().ToLowerInvariant();
			return value == @"true" || value == @"1" || value == @"yes";
		}

		public static bool IsFalseValue(string value)
		{
			value = (value ?? "").Trim().ToLowerInvariant();
			return value == @"false" || value == @"0" || value == @"no";
		}
	}
}
