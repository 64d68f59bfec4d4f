/// <summary>
/// Kind of menu page; Default is its only member.
/// </summary>
public enum MenuPageType
{
	Default
}
