// Stands in for the Unity engine here: UnityEngine.Events (UnityAction, UnityEvent with runtime and persistent listeners).
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine.Events
{
	public delegate void UnityAction();
	public delegate void UnityAction<T0>(T0 arg0);
	public delegate void UnityAction<T0, T1>(T0 arg0, T1 arg1);

	public abstract class UnityEventBase : ISerializedCopy
	{
		List<(Object target, string method, object argument)> persistent = new List<(Object, string, object)>();
		List<Delegate> runtime = new List<Delegate>();

		// A persistent call passes the event's arguments, or the one argument it was given.
		public void AddPersistentListener(Object target, string method, object argument = null) { persistent.Add((target, method, argument)); }
		/// <summary>
		/// Runtime listeners cannot be removed in this stub, unlike Unity's UnityEvent, which has
		/// RemoveListener.
		/// </summary>
		protected void Add(Delegate d) { runtime.Add(d); }

		protected void Call(params object[] args)
		{
			foreach (var (target, method, argument) in persistent.ToList())
			{
				if (target == null) continue;
				object[] a = argument == null ? args : new[] { argument };
				MethodInfo m = target.GetType().GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic)
					.Where(x => x.Name == method).OrderByDescending(x => x.GetParameters().Length)
					.FirstOrDefault(x => x.GetParameters().Length == 0 || x.GetParameters().Length == a.Length && x.GetParameters()[0].ParameterType.IsInstanceOfType(a[0]));
				if (m == null) Debug.LogWarning("Persistent listener " + target.GetType().Name + "." + method + " not found");
				else m.Invoke(target, BindingFlags.DoNotWrapExceptions, null, m.GetParameters().Length == 0 ? null : a, null);
			}
			foreach (Delegate d in runtime.ToList()) d.Method.Invoke(d.Target, BindingFlags.DoNotWrapExceptions, null, args, null);
		}

		object ISerializedCopy.CopyFor(Func<object, object> remap)
		{
			var e = (UnityEventBase)MemberwiseClone();
			e.persistent = persistent.Select(p => ((Object)remap(p.target), p.method, p.argument)).ToList();
			e.runtime = new List<Delegate>();
			return e;
		}
	}

	public class UnityEvent : UnityEventBase
	{
		public void AddListener(UnityAction call) { Add(call); }
		public void Invoke() { Call(); }
	}

	public abstract class UnityEvent<T0> : UnityEventBase
	{
		public void AddListener(UnityAction<T0> call) { Add(call); }
		public void Invoke(T0 arg0) { Call(arg0); }
	}
}
