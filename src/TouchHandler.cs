/*
 * Smooths the accelerometer reading each frame and broadcasts it through the static
 * RotationChanged delegate.
 */
using UnityEngine;
using DG.Tweening;

public class TouchHandler : MonoBehaviour
{
  
    public float maxDist;
    GameObject lastHitObject;

    Vector2 startPos;

    public delegate void RotationHandler(Vector2 v);

    public static RotationHandler RotationChanged;

    Vector2 rotation;

    void Awake()
    {
        rotation = Vector2.zero;
    }

    void Update()
    {
        // Each frame closes 5% of the gap, so a jump from 0 to 1 reads 0.05, then 0.0975.
        rotation.x = Mathf.Lerp(rotation.x, Input.acceleration.x, 0.05f);
        rotation.y = Mathf.Lerp(rotation.y, Input.acceleration.y, 0.05f);

        if (RotationChanged != null)
            RotationChanged(rotation);
    }
}
