/// <summary>
/// GUI sound ids for SoundManager.PlayGUISound (index into the nine sounds/gui files, 1.wav is 0).
/// </summary>
public static class SoundKeys
{
	public const int uiconfirm = 0;
}
