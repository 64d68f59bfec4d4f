// Stands in for the Unity engine here: the player loop. EngineHost is the host program's and the tests' handle on it.
using System;
using System.Collections.Generic;
using System.Reflection;
using UnityEngine.EventSystems;
using UnityEngine.SceneManagement;

namespace UnityEngine
{
	public static class EngineHost
	{
		internal static List<GameObject> objects = new List<GameObject>();
		internal static List<Behaviour> behaviours = new List<Behaviour>();
		internal static List<Coroutine> coroutines = new List<Coroutine>();
		internal static List<(MonoBehaviour b, string m, float t)> invokes = new List<(MonoBehaviour, string, float)>();
		internal static List<(Object o, float t)> doomed = new List<(Object, float)>();
		internal static List<(string n, AsyncOperation op)> loads = new List<(string, AsyncOperation)>();
		internal static int hold, frame;
		internal static string scene = "";
		static Dictionary<string, Action> builders = new Dictionary<string, Action>();
		static Action<string> fallback;
		static HashSet<(Collider, Collider)> contacts = new HashSet<(Collider, Collider)>();
		static readonly Dictionary<(Type, string), MethodInfo> methods = new Dictionary<(Type, string), MethodInfo>();
		static List<Action> later = new List<Action>();
		internal static event Action Resetting;

		// Runs a plug-in's callback at the start of the next frame, as a service answering later would.
		internal static void Later(Action a) => later.Add(a);

		public static IEnumerable<GameObject> Objects => objects.ToArray();

		public static void SetPaths(string dataPath, string persistentDataPath)
		{
			Application.dataPath = dataPath;
			Application.persistentDataPath = persistentDataPath;
		}
		public static void RegisterScene(string name, Action build) => builders[name] = build;
		public static void RegisterDefaultScene(Action<string> build) => fallback = build;

		public static void LoadScene(string name)
		{
			foreach (var g in objects.ToArray()) if (g.tr.p is null && !g.keep) Kill(g);
			scene = name;
			hold++;
			try
			{
				if (builders.TryGetValue(name, out var b)) b();
				else fallback?.Invoke(name);
			}
			finally { hold--; }
			foreach (var g in objects.ToArray()) if (g.tr.p is null) g.Sync();
			SceneManager.Loaded();
		}

		public static void Frame(float delta)
		{
			frame++;
			Time.unscaledTime += delta;
			// Unlike Unity, deltaTime is not capped by a maximum delta here, so a long frame hands
			// its whole length, times timeScale, to Update and timers.
			Time.deltaTime = delta * Time.timeScale;
			Time.time += Time.deltaTime;
			var ls = loads.ToArray();
			loads.Clear();
			foreach (var (n, op) in ls) { LoadScene(n); op.done = true; }
			var lt = later.ToArray();
			later.Clear();
			foreach (var a in lt)
				try { a(); }
				catch (Exception e) { Log(e); }
			for (int i = 0; i < behaviours.Count; i++)
			{
				var b = behaviours[i];
				if (b.live && !b.started && !b.dead) { b.started = true; b.Send("Start"); }
			}
			Each("Update");
			int count = coroutines.Count;
			for (int i = 0; i < count; i++)
			{
				var c = coroutines[i];
				if (!c.done && !(c.wait is WaitForEndOfFrame) && c.Ready) c.Step();
			}
			for (int i = 0; i < invokes.Count; i++)
			{
				var v = invokes[i];
				if (v.t > Time.time) continue;
				invokes.RemoveAt(i--);
				if (v.b) v.b.Send(v.m);
			}
			Each("LateUpdate");
			foreach (var c in coroutines.FindAll(c => !c.done && c.wait is WaitForEndOfFrame)) if (!c.done) c.Step();
			Triggers();
			foreach (var g in objects.ToArray())
			{
				// Here visible means active with an enabled Renderer, while Unity asks whether a
				// camera sees it; OnBecameInvisible is never sent.
				bool v = g.activeInHierarchy && g.comps.Exists(c => c is Renderer r && r.enabled);
				if (v && !g.seen) g.SendMessage("OnBecameVisible", SendMessageOptions.DontRequireReceiver);
				g.seen = v;
			}
			var d = doomed;
			doomed = new List<(Object, float)>();
			foreach (var (o, t) in d) if (t <= Time.time) Kill(o); else doomed.Add((o, t));
			behaviours.RemoveAll(b => b.dead);
			coroutines.RemoveAll(c => c.done);
		}

		static void Each(string message)
		{
			int n = behaviours.Count;
			for (int i = 0; i < n; i++)
			{
				var b = behaviours[i];
				if (b.live && b.started && !b.dead) b.Send(message);
			}
		}

		/// <summary>
		/// Runs once a frame after LateUpdate, between enabled box colliders only, and sends only
		/// OnTriggerEnter when a pair starts to overlap; Unity checks in its physics step, needs a
		/// Rigidbody, and also sends Stay and Exit.
		/// </summary>
		static void Triggers()
		{
			var boxes = new List<(BoxCollider c, float[] b)>();
			foreach (var g in objects) if (g.activeInHierarchy) foreach (var c in g.comps) if (c is BoxCollider k && k.enabled) boxes.Add((k, k.Bounds()));
			var now = new HashSet<(Collider, Collider)>();
			for (int i = 0; i < boxes.Count; i++)
				for (int j = i + 1; j < boxes.Count; j++)
				{
					var (a, p) = boxes[i];
					var (b, q) = boxes[j];
					if (a.go == b.go || !(a.isTrigger || b.isTrigger) || p[0] >= q[3] || q[0] >= p[3] || p[1] >= q[4] || q[1] >= p[4] || p[2] >= q[5] || q[2] >= p[5]) continue;
					now.Add((a, b));
					if (contacts.Contains((a, b))) continue;
					a.go.SendMessage("OnTriggerEnter", b, SendMessageOptions.DontRequireReceiver);
					b.go.SendMessage("OnTriggerEnter", a, SendMessageOptions.DontRequireReceiver);
				}
			contacts = now;
		}

		internal static void Kill(Object o)
		{
			if (!o || o is Transform) return;
			if (o is GameObject g)
			{
				Bye(g);
				g.tr.p?.kids.Remove(g.tr);
				g.tr.p = null;
			}
			else if (o is Component c)
			{
				if (c is Behaviour b) Off(b);
				c.go.comps.Remove(c);
			}
			o.dead = true;
		}
		static void Bye(GameObject g)
		{
			foreach (var c in g.comps.ToArray()) if (c is Behaviour b) Off(b);
			foreach (var k in g.tr.kids.ToArray()) Bye(k.go);
			foreach (var c in g.comps) c.dead = true;
			g.dead = true;
			objects.Remove(g);
		}
		static void Off(Behaviour b)
		{
			if (b.live) { b.live = false; b.Send("OnDisable"); }
			if (b.awoken) b.Send("OnDestroy");
			(b as MonoBehaviour)?.StopAllCoroutines();
			b.dead = true;
		}

		internal static MethodInfo Method(Type type, string name)
		{
			if (methods.TryGetValue((type, name), out var r)) return r;
			for (var t = type; r == null && t != null; t = t.BaseType)
				foreach (var m in t.GetMethods(BindingFlags.DeclaredOnly | BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic))
					if (m.Name == name) { r = m; break; }
			return methods[(type, name)] = r;
		}

		internal static void Log(Exception e) => Console.Error.WriteLine(e is TargetInvocationException t ? t.InnerException : e);

		public static void PointerDown(GameObject target) => Pointer<IPointerDownHandler>(target, (h, e) => h.OnPointerDown(e));
		public static void PointerUp(GameObject target) => Pointer<IPointerUpHandler>(target, (h, e) => h.OnPointerUp(e));
		public static void Click(GameObject target) => Pointer<IPointerClickHandler>(target, (h, e) => h.OnPointerClick(e));
		/// <summary>
		/// Handlers run only on the target's own components, with no raycast, no search up the
		/// parents and no EventSystem in the event, unlike Unity's event system.
		/// </summary>
		static void Pointer<T>(GameObject g, Action<T, PointerEventData> call)
		{
			if (!g || !g.activeInHierarchy || g.comps.Exists(c => c is Collider k && !k.enabled)) return;
			foreach (var c in g.comps.ToArray())
				if (c is T h && (!(c is Behaviour b) || b.en))
					try { call(h, new PointerEventData(null)); }
					catch (Exception e) { Log(e); }
		}

		public static void SetKey(KeyCode key, bool down) { if (!down) Input.keys.Remove(key); else if (Input.keys.Add(key)) Input.downFrame[key] = frame + 1; }
		public static void SetTouches(params Touch[] touches) => Input.all = touches;
		public static void SetAcceleration(Vector3 acceleration) => Input.acceleration = acceleration;
		public static void ApplicationPause(bool paused) => All("OnApplicationPause", paused);
		public static void ApplicationQuit() => All("OnApplicationQuit", null);
		static void All(string message, object arg) { foreach (var b in behaviours.ToArray()) if (b.live) b.Send(message, arg); }

		public static void Reset()
		{
			foreach (var g in objects.ToArray()) if (g.tr.p is null) Kill(g);
			objects.Clear(); behaviours.Clear(); coroutines.Clear(); invokes.Clear(); doomed.Clear(); loads.Clear(); contacts.Clear(); builders.Clear(); later.Clear();
			fallback = null; scene = ""; hold = frame = 0;
			Time.time = Time.deltaTime = Time.unscaledTime = 0;
			Time.timeScale = 1;
			Input.keys.Clear(); Input.all = new Touch[0]; Input.acceleration = default;
			SceneManager.Clear();
			Resetting?.Invoke();
		}
	}
}
