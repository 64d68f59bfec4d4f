/*
 * Fills the attached TextMeshPro text from the localization manager by tag, default, material and
 * font settings, redoing it only when the current language id differs.
 */
using UnityEngine;
using TMPro;

public class Translatable : MonoBehaviour
{
	public string tag_;
	public string def;
	public string materialName;
	public int fontPack;
	public LangType fontName = LangType.none;
	/// <summary>
	/// -1 forces the first call to translate.
	/// </summary>
	private int current = -1;

	public void Translate()
	{
		if (current != LocalizationManager.Instance.CurrentLangId || current < 0)
		{
			TextMeshProUGUI text = GetComponent<TextMeshProUGUI>();
			LocalizationManager.Instance.Translate(text, tag_, def, materialName, fontPack, fontName);
			current = LocalizationManager.Instance.CurrentLangId;
		}
	}
}
