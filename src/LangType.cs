/// <summary>
/// Language tag type, used as the default of Translate's fontName; none is its only member.
/// </summary>
public enum LangType
{
	none
}
