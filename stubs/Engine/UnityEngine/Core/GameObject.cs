// Stands in for the Unity engine here: UnityEngine.GameObject (components, activation, SendMessage).
using System;
using System.Collections.Generic;

namespace UnityEngine
{
	public enum SendMessageOptions { RequireReceiver, DontRequireReceiver }

	public sealed class GameObject : Object
	{
		internal readonly List<Component> comps = new List<Component>();
		internal Transform tr;
		internal bool active = true, keep, seen;

		public GameObject() : this("New Game Object") { }
		public GameObject(string name)
		{
			_name = name;
			Add(tr = new Transform());
			EngineHost.objects.Add(this);
		}
		public GameObject(string name, params Type[] components) : this(name) { foreach (var t in components) Add(t); }

		public Transform transform => tr;
		public GameObject gameObject => this;
		public bool isStatic { get; set; }
		public bool activeSelf => active;
		public bool activeInHierarchy => active && (tr.p is null || tr.p.go.activeInHierarchy);
		public void SetActive(bool value)
		{
			if (active == value) return;
			active = value;
			Sync();
		}

		internal void Sync()
		{
			if (EngineHost.hold > 0 || dead) return;
			foreach (var c in comps.ToArray()) (c as Behaviour)?.Sync();
			foreach (var k in tr.kids.ToArray()) k.go.Sync();
		}

		public T AddComponent<T>() where T : Component => (T)Add(typeof(T));
		internal Component Add(Type type)
		{
			if (typeof(Transform).IsAssignableFrom(type))
			{
				if (!type.IsInstanceOfType(tr)) ((Transform)Activator.CreateInstance(type, true)).Take(tr);
				return tr;
			}
			foreach (RequireComponent r in type.GetCustomAttributes(typeof(RequireComponent), true))
				if (GetComponent(r.m_Type0) is null) Add(r.m_Type0);
			var c = (Component)Activator.CreateInstance(type, true);
			Add(c);
			(c as Behaviour)?.Sync();
			return c;
		}
		internal void Add(Component c)
		{
			c.go = this;
			comps.Add(c);
			if (c is Behaviour b) EngineHost.behaviours.Add(b);
		}

		public T GetComponent<T>() => (T)(object)GetComponent(typeof(T));
		public Component GetComponent(Type type)
		{
			foreach (var c in comps) if (type.IsInstanceOfType(c)) return c;
			return null;
		}
		public T GetComponentInChildren<T>()
		{
			var a = GetComponentsInChildren<T>();
			return a.Length > 0 ? a[0] : default;
		}
		public T[] GetComponentsInChildren<T>(bool includeInactive = false)
		{
			var l = new List<T>();
			Collect(l, includeInactive);
			return l.ToArray();
		}
		void Collect<T>(List<T> l, bool all)
		{
			if (!all && !activeInHierarchy) return;
			foreach (var c in comps) if (c is T t) l.Add(t);
			foreach (var k in tr.kids) k.go.Collect(l, all);
		}

		public void SendMessage(string methodName, SendMessageOptions options) => SendMessage(methodName, null, options);
		public void SendMessage(string methodName, object value = null, SendMessageOptions options = SendMessageOptions.RequireReceiver)
		{
			bool hit = false;
			if (activeInHierarchy) foreach (var c in comps.ToArray()) if (c is Behaviour b && b.Send(methodName, value)) hit = true;
			// With RequireReceiver and no receiver, this stub only writes a line to standard
			// error, whereas Unity logs an error to its console.
			if (!hit && options == SendMessageOptions.RequireReceiver) Console.Error.WriteLine("SendMessage " + methodName + " has no receiver!");
		}
	}
}
