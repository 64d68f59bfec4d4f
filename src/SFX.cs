/// <summary>
/// GUI sound ids for SoundManager.PlayGUISound; selected is the card expand sound, as LevelItem plays it.
/// </summary>
public static class SFX
{
	public const int selected = 4;
}
