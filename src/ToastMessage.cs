/*
 * Shows a toast message whose text and image start at a given alpha and fade each frame. At nearly
 * zero alpha the toast hides itself and moves back to its default spot. Show must run before the
 * toast is active, since Update uses the image that Show fetches.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class ToastMessage : MonoBehaviour {
  public TextMeshProUGUI text;
  Image img;
  float ratio;
  RectTransform rt;
  float speed = 1.0f;
	void Start() {
	}

	public void Show(string msg, float initialValue = 1) {
		if (img == null)
			img = gameObject.GetComponent<Image> ();
		
		this.ratio = initialValue;

		text.ChangeAlpha(ratio);
		img.ChangeAlpha(ratio);
		this.text.text = msg;
		this.text.font = LocalizationManager.Instance.GetCurrentFont(WorkingFontType.Text);
		
		gameObject.SetActive (true);
	}

	// positions the toast vertically at the given rect transform
	public void SetPosition(RectTransform dest) {
		if (rt == null) {
			rt = gameObject.GetComponent<RectTransform> ();
		}
		
		rt.anchoredPosition = new Vector2 (0, CameraUtilities.switchToRectTransform(dest, rt).y);
	}

	public void DefaultPosition() {
		if (rt == null) {
			rt = gameObject.GetComponent<RectTransform> ();
		}
		rt.anchoredPosition = new Vector2 (0, 200);
	}

	// Update is called once per frame
	void Update() {
		// At speed 1 with a starting value of 1, the fade takes about one second.
		this.ratio -= speed*Time.deltaTime;
		img.ChangeAlpha(ratio);
		text.ChangeAlpha(ratio);

		// Resetting the position here undoes any SetPosition call before the next Show.
		if (ratio < .01f) {
			gameObject.SetActive (false);
			DefaultPosition ();
		}
	}
}
