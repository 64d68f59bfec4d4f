using System;
using System.Collections;
using UnityEngine;

public static class Invocation
{
	/// <summary>
	/// Coroutine that runs action after delay seconds.
	/// </summary>
	public static IEnumerator ExecuteAfterTime(float delay, Action action) {
		yield return new WaitForSeconds(delay);
		action();
	}
}
