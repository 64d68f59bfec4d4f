// Stands in for LeanPool 1.x (Lean.LeanPool): a pool of clones of one prefab, with delayed despawns.
using System.Collections.Generic;
using UnityEngine;

namespace Lean
{
	public class LeanPool : MonoBehaviour
	{
		public GameObject Prefab;
		[System.NonSerialized] List<GameObject> cache = new List<GameObject>();
		[System.NonSerialized] List<KeyValuePair<GameObject, float>> delayed = new List<KeyValuePair<GameObject, float>>();
		[System.NonSerialized] int total;

		public GameObject FastSpawn(Vector3 position, Quaternion rotation, Transform parent = null)
		{
			if (Prefab == null) return null;
			GameObject clone = null;
			while (clone == null && cache.Count > 0)
			{
				clone = cache[cache.Count - 1];
				cache.RemoveAt(cache.Count - 1);
			}
			if (clone == null)
			{
				clone = (GameObject)Instantiate(Prefab, position, rotation);
				clone.name = Prefab.name + " " + ++total;
			}
			clone.transform.localPosition = position;
			clone.transform.localRotation = rotation;
			clone.transform.SetParent(parent, false);
			clone.SetActive(true);
			clone.SendMessage("OnSpawn", SendMessageOptions.DontRequireReceiver);
			return clone;
		}

		public void FastDespawn(GameObject clone, float delay = 0)
		{
			if (clone == null) return;
			int i = delayed.FindIndex(d => d.Key == clone);
			if (delay > 0)
			{
				if (i < 0) delayed.Add(new KeyValuePair<GameObject, float>(clone, delay));
				return;
			}
			if (i >= 0) delayed.RemoveAt(i);
			cache.Add(clone);
			clone.SendMessage("OnDespawn", SendMessageOptions.DontRequireReceiver);
			clone.SetActive(false);
			clone.transform.SetParent(transform, false);
		}

		protected virtual void Update()
		{
			for (int i = delayed.Count - 1; i >= 0; i--)
			{
				if (i >= delayed.Count) continue;
				var d = delayed[i];
				delayed[i] = new KeyValuePair<GameObject, float>(d.Key, d.Value - Time.deltaTime);
				if (d.Value - Time.deltaTime <= 0)
				{
					delayed.RemoveAt(i);
					FastDespawn(d.Key);
				}
			}
		}
	}
}
