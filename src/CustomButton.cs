/*
 * Raises releaseActions when a press that began on it ends, and pressActions only on a completed
 * click.
 */
using UnityEngine;
using UnityEngine.EventSystems;

public class CustomButton : MonoBehaviour, IPointerClickHandler, IPointerUpHandler {

    public UnityEngine.Events.UnityEvent pressActions, releaseActions;

    public void OnPointerUp(PointerEventData eventData)
    {
        releaseActions.Invoke();
    }

    public void OnPointerClick(PointerEventData eventData)
    {
        pressActions.Invoke();
    }
}
