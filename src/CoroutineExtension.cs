using System.Collections;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Named groups of coroutines run side by side; a group is processing while any of them runs.
/// </summary>
public static class CoroutineExtension
{
	static Dictionary<string, List<MonoBehaviour>> groups = new Dictionary<string, List<MonoBehaviour>>();

	public static void ParallelCoroutinesGroup(this IEnumerator routine, MonoBehaviour owner, string group) {
		List<MonoBehaviour> running;
		if (!groups.TryGetValue(group, out running))
			groups[group] = running = new List<MonoBehaviour>();
		running.Add(owner);
		owner.StartCoroutine(Run(routine, running, owner));
	}

	static IEnumerator Run(IEnumerator routine, List<MonoBehaviour> running, MonoBehaviour owner) {
		while (routine.MoveNext())
			yield return routine.Current;
		running.Remove(owner);
	}

	/// <summary>
	/// Drops the owner's routines from every group, for an owner whose coroutines stopped while it
	/// lives on (a deactivated object), so that its later groups don't wait for them.
	/// </summary>
	public static void LeaveGroups(this MonoBehaviour owner) {
		foreach (List<MonoBehaviour> running in groups.Values)
			running.RemoveAll(o => o == owner);
	}

	/// <summary>
	/// Routines whose owner was destroyed no longer count, since their coroutines stopped with it.
	/// </summary>
	public static bool GroupProcessing(string group) {
		List<MonoBehaviour> running;
		if (!groups.TryGetValue(group, out running))
			return false;
		running.RemoveAll(o => o == null);
		return running.Count > 0;
	}
}
