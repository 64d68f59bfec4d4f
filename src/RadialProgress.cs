using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Round level progress: a radially filled image, Progress in percent.
/// </summary>
public class RadialProgress : MonoBehaviour
{
	public Image fill;
	float progress;

	public float Progress {
		get {
			return progress;
		}
		set {
			progress = value;
			fill.fillAmount = value / 100f;
		}
	}

	public bool Show {
		set {
			gameObject.SetActive(value);
		}
	}
}
