// Stands in for the Unity engine here: UnityEngine.Component, Behaviour and MonoBehaviour (lifecycle messages, coroutines, Invoke).
using System;
using System.Collections;

namespace UnityEngine
{
	public class Component : Object
	{
		internal GameObject go;
		public GameObject gameObject => go;
		public Transform transform => go.tr;
		public T GetComponent<T>() => go.GetComponent<T>();
		public Component GetComponent(Type type) => go.GetComponent(type);
		public T[] GetComponentsInChildren<T>(bool includeInactive = false) => go.GetComponentsInChildren<T>(includeInactive);
	}

	public class Behaviour : Component
	{
		internal bool en = true, awoken, live, started;
		public bool enabled
		{
			get => en;
			set
			{
				if (en == value) return;
				en = value;
				Sync();
			}
		}
		public bool isActiveAndEnabled => live;

		internal void Sync()
		{
			if (EngineHost.hold > 0 || dead) return;
			bool on = go.activeInHierarchy;
			if (on && !awoken)
			{
				awoken = true;
				Send("Awake");
				on = go.activeInHierarchy && !dead;
			}
			if ((on && en) != live) Send((live = !live) ? "OnEnable" : "OnDisable");
			if (!on) (this as MonoBehaviour)?.StopAllCoroutines();
		}

		internal bool Send(string message, object arg = null)
		{
			var m = EngineHost.Method(GetType(), message);
			if (m == null) return false;
			try
			{
				// Here any message method that returns an IEnumerator is run as a coroutine, Awake
				// and Update included, while Unity lets only some messages, such as Start, be
				// coroutines.
				if (m.Invoke(this, m.GetParameters().Length == 0 ? null : new[] { arg }) is IEnumerator e && this is MonoBehaviour b) b.StartCoroutine(e);
			}
			catch (Exception e) { EngineHost.Log(e); }
			return true;
		}
	}

	public class MonoBehaviour : Behaviour
	{
		public Coroutine StartCoroutine(IEnumerator routine)
		{
			if (!go.activeInHierarchy)
			{
				Console.Error.WriteLine("Coroutine couldn't be started because the game object '" + name + "' is inactive!");
				return null;
			}
			var c = new Coroutine { owner = this };
			c.stack.Push(routine);
			EngineHost.coroutines.Add(c);
			c.Step();
			return c;
		}
		public void StopAllCoroutines() { foreach (var c in EngineHost.coroutines) if (c.owner == this) c.done = true; }
		public void Invoke(string methodName, float time) => EngineHost.invokes.Add((this, methodName, Time.time + time));
	}
}
