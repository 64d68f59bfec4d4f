using DG.Tweening;
using UnityEngine;

/// <summary>
/// A card's preview picture, drawn by its renderer's material: paper colour, back texture, sepia,
/// saturation, and SaturationY, the height up to which the picture is in colour.
/// </summary>
public class PreviewController : MonoBehaviour
{
	// Colour height that full download progress adds on top of the 0.2 start.
	public float SizeY = 0.8f;
	public bool isSet;

	Material mat;
	// x is sepia, y is saturation, tweened together.
	Vector2 look;
	Tweener t_look;

	public void Init() {
		mat = GetComponent<Renderer>().material;
		Apply(Vector2.zero);
	}

	public float SaturationY {
		set {
			mat.SetFloat("_SaturationY", value);
		}
	}

	public void SetPaperColor(Color color) {
		mat.SetColor("_PaperColor", color);
	}

	public void SetBackTexture(Texture texture) {
		mat.SetTexture("_BackTex", texture);
		isSet = texture != null;
	}

	public void SetSaturation(float value) {
		t_look.KillSafe();
		Apply(new Vector2(look.x, value));
	}

	/// <summary>
	/// Fades to full colour, no sepia, over duration.
	/// </summary>
	public void MakeAlive(float duration) {
		TweenLook(new Vector2(0f, 1f), duration, 0f);
	}

	public void ChangeSepia(float sepia, float duration, float delay) {
		TweenLook(new Vector2(sepia, look.y), duration, delay);
	}

	void TweenLook(Vector2 target, float duration, float delay) {
		t_look.KillSafe();
		t_look = DOTween.To(() => look, Apply, target, duration).SetDelay(delay);
	}

	void Apply(Vector2 value) {
		look = value;
		mat.SetFloat("_Sepia", value.x);
		mat.SetFloat("_Saturation", value.y);
	}
}
