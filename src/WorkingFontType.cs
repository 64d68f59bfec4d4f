/// <summary>
/// Index of a font within a language's font pack, as GetCurrentFont uses it; Text is 0.
/// </summary>
public enum WorkingFontType
{
	Text
}
