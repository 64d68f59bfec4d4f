public static class NumeralHelper
{
	static readonly int[] values = { 1000, 900, 500, 400, 100, 90, 50, 40, 10, 9, 5, 4, 1 };
	static readonly string[] numerals = { "M", "CM", "D", "CD", "C", "XC", "L", "XL", "X", "IX", "V", "IV", "I" };

	/// <summary>
	/// Roman numeral of a positive number, e.g. 14 gives XIV; zero or less gives an empty string.
	/// </summary>
	public static string ToRomanNumeral(int number) {
		string result = string.Empty;
		for (int i = 0; i < values.Length; i++) {
			while (number >= values[i]) {
				result += numerals[i];
				number -= values[i];
			}
		}
		return result;
	}
}
