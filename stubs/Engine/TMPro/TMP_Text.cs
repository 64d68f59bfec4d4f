// Stands in for TextMeshPro here: TMP_Text, TextMeshProUGUI, TextMeshPro and TMP_FontAsset (state only, nothing is drawn).
using UnityEngine;
using UnityEngine.UI;

namespace TMPro
{
	public abstract class TMP_Text : MaskableGraphic
	{
		[SerializeField] string m_text = "";
		[SerializeField] TMP_FontAsset m_fontAsset;
		[SerializeField] Material m_sharedMaterial;
		public virtual string text { get => m_text; set => m_text = value; }
		public TMP_FontAsset font { get => m_fontAsset; set => m_fontAsset = value; }
		public virtual Material fontSharedMaterial { get => m_sharedMaterial; set => m_sharedMaterial = value; }
	}

	public class TextMeshProUGUI : TMP_Text { }

	public class TextMeshPro : TMP_Text { }

	public class TMP_FontAsset : Object
	{
		internal TMP_FontAsset() { }
	}
}
