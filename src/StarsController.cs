/*
 * Switches a fixed row of star objects on to show a count.
 */
using UnityEngine;

public class StarsController : MonoBehaviour
{
	public GameObject[] stars;
	public GameObject[] empty;

	public int Count {
		get {
			return stars.Length;
		}
	}

	public void ShowStars(int count) {
		for (int k = 0; k < stars.Length; k ++) {
			// A count of 2 turns on stars 0 and 1, and a count of 0 or less hides them all.
			stars[k].SetActive(k <= count - 1);
		}
	}

	public GameObject Get(int index) {
		if (index < 0 || index >= stars.Length)
			return null;
		return stars[index];
	}
}
