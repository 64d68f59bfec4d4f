/*
 * Toggle button that shows onImage or offImage on its Image. ChangeState flips the state and plays
 * a confirm sound, and StateChanged fires only when the value really changes.
 */
using UnityEngine.UI;
using UnityEngine;
using UnityEngine.EventSystems;

public class ButtonSwitch : MonoBehaviour
{
	public delegate void ButtonSwitchEventHandler ();
	public event ButtonSwitchEventHandler StateChanged;
	
	private bool state=false;
	public Sprite onImage;
	public Sprite offImage;
	
	public void ChangeState() {
		State = !State;
		if (SoundManager.Instance!=null) {
			SoundManager.Instance.PlayGUISound(SoundKeys.uiconfirm, 2f, 1f);
		}
	}

	public bool State {
		get {
			return state;
		}
		set {
			bool prevState=state;
			ShowState(state=value);
			if (StateChanged!=null && prevState!=value)
				StateChanged();
		}
	}
	
	private void ShowState(bool arg) {
		GetComponent<Image>().sprite=state?onImage:offImage;
	}
}
