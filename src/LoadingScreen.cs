using TMPro;
using UnityEngine;

/// <summary>
/// Full-screen loading page with the song title and the load progress in percent.
/// </summary>
public class LoadingScreen : MonoBehaviour
{
	public TextMeshProUGUI title;
	public TextMeshProUGUI progress;

	public bool Shown {
		set {
			gameObject.SetActive(value);
		}
	}

	/// <summary>
	/// Takes a fraction 0..1; larger values (ChapterItem passes 100) show as full.
	/// </summary>
	public void SetProgress(float value) {
		progress.text = string.Format("{0:0}%", Mathf.Clamp01(value) * 100f);
	}

	public void SetTitle(string text) {
		title.text = text;
	}
}
