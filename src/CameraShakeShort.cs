using UnityEngine;

/// <summary>
/// Jitters the transform around the position captured on enable while prevShake stays above zero,
/// then snaps it back there.
/// </summary>
public class CameraShakeShort : MonoBehaviour {
	
	//Transform of the camera to shake. Grabs the gameObject's transform
	//if null.
	public Transform camTransform;
	
	// How long the object should shake for.
	public float shake = 0.1f;
	public float prevShake = 0;
	
	// Amplitude of the shake. A larger value shakes the camera harder.
	public float shakeAmount = 0.001f;
	public float decreaseFactor = 0.0001f;
	
	Vector3 originalPos;
	
	void Awake()
	{
		if (camTransform == null)
		{
			camTransform = GetComponent(typeof(Transform)) as Transform;
		}
	}
	
	void OnEnable()
	{
		originalPos = camTransform.localPosition;
	}

	/// <summary>
	/// Restarts the shake with a new duration and amplitude; a zero duration stops it on the next
	/// frame.
	/// </summary>
	public void Shake(float newShake=0, float newAmount=0.001f){
		prevShake = newShake;
		shakeAmount = newAmount;
	}
	void Update()
	{
		if (prevShake > 0)
		{
			camTransform.localPosition = originalPos + Random.insideUnitSphere * shakeAmount;
			// With deltaTime 0.016 and decreaseFactor 0.0001, each frame removes only 0.0000016.
			prevShake -= Time.deltaTime * decreaseFactor;

		}
		else
		{
			prevShake = 0;
			camTransform.localPosition = originalPos;
		}
	}
}
