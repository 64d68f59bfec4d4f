// Stands in for the Unity engine here: UnityEngine.Object (fake null, Instantiate as a deep clone, deferred Destroy).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
	internal interface ISerializedCopy { object CopyFor(Func<object, object> remap); }

	public class Object
	{
		static int ids;
		internal int id = ++ids;
		internal string _name = "";
		internal bool dead;

		public string name
		{
			get => this is Component c ? c.go._name : _name;
			set { if (this is Component c) c.go._name = value; else _name = value; }
		}
		public override string ToString() => name + " (" + GetType().FullName + ")";
		/// <summary>
		/// Equals here is plain reference equality, so a destroyed object does not equal null
		/// through it, whereas Unity's Equals treats a destroyed object as null, as its == does.
		/// </summary>
		public override bool Equals(object other) => base.Equals(other);
		public override int GetHashCode() => id;

		public static implicit operator bool(Object exists) => exists is not null && !exists.dead;
		public static bool operator ==(Object x, Object y) => x ? ReferenceEquals(x, y) : !y;
		public static bool operator !=(Object x, Object y) => !(x == y);

		internal virtual Object Clone() => (Object)MemberwiseClone();

		public static Object Instantiate(Object original) => Make(original, null, null, default);
		public static T Instantiate<T>(T original) where T : Object => (T)Make(original, null, null, default);
		public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation) where T : Object => (T)Make(original, null, position, rotation);

		public static void Destroy(Object obj, float t = 0) { if (obj) EngineHost.doomed.Add((obj, Time.time + t)); }
		public static void DestroyImmediate(Object obj) => EngineHost.Kill(obj);
		[Obsolete("use Object.Destroy instead.")]
		public static void DestroyObject(Object obj, float t = 0) => Destroy(obj, t);
		public static void DontDestroyOnLoad(Object target)
		{
			var t = (target as GameObject ?? (target as Component)?.go)?.tr;
			if (t is null) return;
			while (t.p is not null) t = t.p;
			t.go.keep = true;
		}

		public static T FindObjectOfType<T>() where T : Object { var a = FindObjectsOfType<T>(); return a.Length > 0 ? a[0] : null; }
		public static T[] FindObjectsOfType<T>() where T : Object
		{
			var l = new List<T>();
			foreach (var g in EngineHost.objects)
				if (g.activeInHierarchy)
				{
					if (g is T a) l.Add(a);
					foreach (var c in g.comps) if (c is T b) l.Add(b);
				}
			return l.ToArray();
		}

		static Object Make(Object o, Transform parent, Vector3? pos, Quaternion rot)
		{
			var src = o as GameObject ?? (o as Component)?.go;
			if (src is null)
			{
				var c = o.Clone();
				c.id = ++ids;
				c._name = o.name + "(Clone)";
				return c;
			}
			var map = new Dictionary<Object, Object>(ReferenceEqualityComparer.Instance);
			GameObject root;
			EngineHost.hold++;
			try
			{
				root = Copy(src, map);
				root._name = src._name + "(Clone)";
				foreach (var kv in map) if (kv.Key is Component k) CopyFields(k, kv.Value, map);
				if (parent is not null) root.tr.SetParent(parent, false);
				if (pos.HasValue) { root.tr.position = pos.Value; root.tr.rotation = rot; }
			}
			finally { EngineHost.hold--; }
			root.Sync();
			return o is Component ? map[o] : root;
		}

		static GameObject Copy(GameObject s, Dictionary<Object, Object> map)
		{
			var g = new GameObject(s._name) { active = s.active, isStatic = s.isStatic };
			if (s.tr is RectTransform) g.Add(typeof(RectTransform));
			g.tr.lp = s.tr.lp; g.tr.lr = s.tr.lr; g.tr.ls = s.tr.ls;
			map[s] = g;
			map[s.tr] = g.tr;
			foreach (var c in s.comps)
				if (!(c is Transform))
				{
					var n = (Component)Activator.CreateInstance(c.GetType(), true);
					g.Add(n);
					map[c] = n;
				}
			foreach (var k in s.tr.kids)
			{
				var t = Copy(k.go, map).tr;
				t.p = g.tr;
				g.tr.kids.Add(t);
			}
			return g;
		}

		static void CopyFields(Object from, Object to, Dictionary<Object, Object> map)
		{
			// Unlike Unity, which copies only serialized fields, the clone gets every instance
			// field of the component's own classes, private ones included, except NonSerialized
			// and delegate fields; reference values other than Object references, one-dimensional
			// arrays, List<T> and ISerializedCopy values are shared with the original, not copied.
			for (var t = from.GetType(); t != typeof(Component) && t != typeof(Behaviour) && t != typeof(MonoBehaviour) && t != typeof(Transform); t = t.BaseType)
				foreach (var f in t.GetFields(BindingFlags.DeclaredOnly | BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic))
					if (!f.IsDefined(typeof(NonSerializedAttribute)) && !typeof(Delegate).IsAssignableFrom(f.FieldType)) f.SetValue(to, Remap(f.GetValue(from), map));
			if (from is Behaviour b) ((Behaviour)to).en = b.en;
		}

		static object Remap(object v, Dictionary<Object, Object> map)
		{
			if (v is Object o) return map.TryGetValue(o, out var r) ? r : o;
			if (v is ISerializedCopy s) return s.CopyFor(x => Remap(x, map));
			if (v is Array a && a.Rank == 1)
			{
				var c = (Array)a.Clone();
				for (int i = 0; i < c.Length; i++) c.SetValue(Remap(c.GetValue(i), map), i);
				return c;
			}
			if (v is IList l && v.GetType().IsGenericType && v.GetType().GetGenericTypeDefinition() == typeof(List<>))
			{
				var c = (IList)Activator.CreateInstance(v.GetType());
				foreach (var x in l) c.Add(Remap(x, map));
				return c;
			}
			return v;
		}
	}
}
