// Stand-in for the Unity engine's object model (Object, GameObject, Component, MonoBehaviour), coroutines, Time and the player loop.
// The host drives it: UnityEngine.PlayerLoop.RunFrame(float deltaTime) runs one frame; PlayerLoop.Reset() destroys every object and resets time, input and scenes.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Runtime.ExceptionServices;

namespace UnityEngine {

public class Object {
	static int nextId;
	int id = ++nextId;
	internal bool destroyed;
	internal string _name = "";
	public string name {
		get => this is Component c && c.go is not null ? c.go._name : _name;
		set { if (this is Component c && c.go is not null) c.go._name = value; else _name = value; }
	}
	public int GetInstanceID() => id;
	public override int GetHashCode() => id;
	public override bool Equals(object o) => o is Object x ? this == x : o == null && destroyed;
	public override string ToString() => name + " (" + GetType().FullName + ")";
	internal static bool Dead(Object o) => o is null || o.destroyed;
	// As in Unity: against a real null, a destroyed object counts as null; two real references compare by identity.
	public static bool operator ==(Object a, Object b) => a is null || b is null ? Dead(a) && Dead(b) : ReferenceEquals(a, b);
	public static bool operator !=(Object a, Object b) => !(a == b);
	public static implicit operator bool(Object o) => !Dead(o);

	public static void Destroy(Object obj) => Destroy(obj, 0f);
	public static void Destroy(Object obj, float t) { if (!Dead(obj)) PlayerLoop.pendingDestroy.Add((obj, Time.time + t)); }
	public static void DestroyImmediate(Object obj) { if (!Dead(obj)) PlayerLoop.DestroyNow(obj); }
	public static void DontDestroyOnLoad(Object obj) {
		var go = obj as GameObject ?? (obj as Component)?.go;
		if (go is not null) go.transform.root.gameObject.sceneHandle = SceneManagement.SceneManager.DontDestroyHandle;
	}
	public static T FindObjectOfType<T>() where T : Object => FindObjectsOfType<T>().FirstOrDefault();
	public static T[] FindObjectsOfType<T>() where T : Object => PlayerLoop.objects.Where(g => !g.destroyed && g.activeInHierarchy)
		.SelectMany(g => g is T t ? new[] { t } : g.components.OfType<T>()).ToArray();

	// Only GameObjects (prefabs) are copied here.
	public static GameObject Instantiate(GameObject original, Transform parent) => Instantiate(original, parent, false);
	public static GameObject Instantiate(GameObject original, Transform parent, bool worldPositionStays) {
		var map = new Dictionary<object, object>(ReferenceEqualityComparer.Instance);
		var copy = CloneTree(original, map);
		foreach (var pair in map.ToArray())
			if (pair.Key is Component from && from is not Transform) CopyFields(from, pair.Value, map);
		copy._name = original._name + "(Clone)";
		copy.transform.SetParentRaw(parent, worldPositionStays);
		if (copy.activeInHierarchy) PlayerLoop.Walk(copy, true);
		return copy;
	}
	static GameObject CloneTree(GameObject src, Dictionary<object, object> map) {
		var g = new GameObject(src._name, src.transform is RectTransform) { activeSelf_ = src.activeSelf_, tag = src.tag, layer = src.layer };
		map[src] = g; map[src.transform] = g.transform;
		g.transform.CopyFrom(src.transform);
		foreach (var c in src.components.Skip(1)) {
			var n = (Component)Activator.CreateInstance(c.GetType(), true);
			n.go = g; g.components.Add(n); map[c] = n;
			if (c is Behaviour b) ((Behaviour)n)._enabled = b._enabled;
			if (n is MonoBehaviour mb) PlayerLoop.behaviours.Add(mb);
		}
		foreach (var child in src.transform.children) CloneTree(child.gameObject, map).transform.SetParentRaw(g.transform, false);
		return g;
	}
	// Copies field values the way a prefab copy carries them: Objects of the copied hierarchy are remapped to their copies,
	// arrays, lists and [Serializable] classes are copied, other references (delegates, dictionaries...) keep the copy's own value.
	static void CopyFields(object from, object to, Dictionary<object, object> map) {
		// Private fields without [SerializeField] are copied here as well, unlike a Unity prefab
		// copy, which carries only serialized fields and leaves other fields at their defaults or
		// initializer values.
		for (var t = from.GetType(); t != null && t != typeof(Component) && t != typeof(Behaviour) && t != typeof(MonoBehaviour) && t != typeof(object); t = t.BaseType)
			foreach (var f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
				if (!f.IsInitOnly && !f.IsDefined(typeof(NonSerializedAttribute)) && TryCopy(f.GetValue(from), map, out var v)) f.SetValue(to, v);
	}
	static bool TryCopy(object v, Dictionary<object, object> map, out object r) {
		r = v;
		if (v == null || v is string || v.GetType().IsValueType) return true;
		if (map.TryGetValue(v, out var done)) { r = done; return true; }
		if (v is Object) return true;
		var t = v.GetType();
		if (v is Array a) {
			var na = Array.CreateInstance(t.GetElementType(), a.Length); map[v] = r = na;
			for (int i = 0; i < a.Length; i++) if (TryCopy(a.GetValue(i), map, out var e)) na.SetValue(e, i);
			return true;
		}
		if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>)) {
			var nl = (IList)Activator.CreateInstance(t); map[v] = r = nl;
			foreach (var e in (IList)v) nl.Add(TryCopy(e, map, out var x) ? x : null);
			return true;
		}
		if (!t.IsDefined(typeof(SerializableAttribute), false) || t.Assembly == typeof(object).Assembly || v is Delegate) return false;
		var n = RuntimeHelpers.GetUninitializedObject(t); map[v] = r = n;
		CopyFields(v, n, map);
		return true;
	}
}

public sealed class GameObject : Object {
	internal readonly List<Component> components = new List<Component>();
	internal bool activeSelf_ = true;
	internal int sceneHandle;
	public string tag { get; set; } = "Untagged";
	public int layer { get; set; }
	public GameObject() : this("New Game Object") { }
	public GameObject(string name) : this(name, false) { }
	public GameObject(string name, params Type[] components) : this(name, components.Any(t => typeof(RectTransform).IsAssignableFrom(t))) {
		foreach (var t in components) AddComponent(t);
	}
	internal GameObject(string name, bool rect) {
		_name = name;
		components.Add(rect ? new RectTransform { go = this } : new Transform { go = this });
		sceneHandle = SceneManagement.SceneManager.CurrentHandle;
		PlayerLoop.objects.Add(this);
	}
	public Transform transform => (Transform)components[0];
	public bool activeSelf => activeSelf_;
	public bool activeInHierarchy => activeSelf_ && !destroyed && (transform._parent is null || transform._parent.go.activeInHierarchy);
	public void SetActive(bool value) {
		if (activeSelf_ == value || destroyed) return;
		bool was = activeInHierarchy;
		activeSelf_ = value;
		PlayerLoop.ApplyActivation(this, was);
	}

	public T AddComponent<T>() where T : Component => (T)AddComponent(typeof(T));
	public Component AddComponent(Type type) {
		if (typeof(Transform).IsAssignableFrom(type)) {
			if (type == typeof(RectTransform) && transform is not RectTransform) transform.ReplaceWithRect();
			return transform;
		}
		foreach (RequireComponent req in type.GetCustomAttributes(typeof(RequireComponent), true))
			foreach (var rt in req.types) if (rt != null && GetComponent(rt) == null) AddComponent(rt);
		var c = (Component)Activator.CreateInstance(type, true);
		c.go = this;
		components.Add(c);
		if (c is MonoBehaviour mb) { PlayerLoop.behaviours.Add(mb); if (activeInHierarchy) mb.Wake(); }
		return c;
	}
	public T GetComponent<T>() { foreach (var c in components) if (c is T t && !c.destroyed) return t; return default; }
	public Component GetComponent(Type type) => components.FirstOrDefault(c => type.IsInstanceOfType(c) && !c.destroyed);
	public T[] GetComponents<T>() => components.Where(c => !c.destroyed).OfType<T>().ToArray();
	public T GetComponentInChildren<T>(bool includeInactive = false) => GetComponentsInChildren<T>(includeInactive).FirstOrDefault();
	public T[] GetComponentsInChildren<T>(bool includeInactive = false) {
		var list = new List<T>();
		void Add(GameObject g) {
			if (!includeInactive && !g.activeInHierarchy) return;
			list.AddRange(g.GetComponents<T>());
			foreach (var ch in g.transform.children) Add(ch.go);
		}
		Add(this);
		return list.ToArray();
	}
	// Calls the method of that name (private too) on every MonoBehaviour of this object, if it is active.
	public void SendMessage(string methodName) => SendMessage(methodName, null);
	public void SendMessage(string methodName, object value) {
		if (!activeInHierarchy) return;
		bool found = false;
		foreach (var mb in components.OfType<MonoBehaviour>().ToArray()) {
			if (mb.destroyed || PlayerLoop.Method(mb.GetType(), methodName) == null) continue;
			found = true;
			PlayerLoop.Send(mb, methodName, value);
		}
		if (!found) Debug.LogError("SendMessage " + methodName + " has no receiver!");
	}
	public static GameObject Find(string name) {
		if (name.Contains('/')) {
			var parts = name.TrimStart('/').Split('/', 2);
			return PlayerLoop.objects.Where(g => g.transform._parent is null && g._name == parts[0] && g.activeInHierarchy)
				.Select(g => g.transform.Find(parts[1])).FirstOrDefault(t => t != null && t.go.activeInHierarchy)?.go;
		}
		return PlayerLoop.objects.FirstOrDefault(g => g._name == name && g.activeInHierarchy);
	}
}

public class Component : Object {
	internal GameObject go;
	public GameObject gameObject => go;
	public Transform transform => go.transform;
	public T GetComponent<T>() => go.GetComponent<T>();
	public T GetComponentInChildren<T>(bool includeInactive = false) => go.GetComponentInChildren<T>(includeInactive);
	public T[] GetComponentsInChildren<T>(bool includeInactive = false) => go.GetComponentsInChildren<T>(includeInactive);
}

public class Behaviour : Component {
	internal bool _enabled = true;
	public bool enabled {
		get => _enabled;
		set { if (_enabled == value) return; _enabled = value; if (this is MonoBehaviour mb && go.activeInHierarchy) { if (value) mb.Wake(); else mb.Sleep(); } }
	}
}

public class MonoBehaviour : Behaviour {
	internal bool awoken, started, live;
	internal void Wake() {
		if (!awoken) { awoken = true; PlayerLoop.Send(this, "Awake"); }
		if (_enabled && !live && !destroyed && go.activeInHierarchy) { live = true; PlayerLoop.Send(this, "OnEnable"); }
	}
	internal void Sleep() { if (live) { live = false; PlayerLoop.Send(this, "OnDisable"); } }
	public Coroutine StartCoroutine(IEnumerator routine) {
		if (!go.activeInHierarchy) { Debug.LogError("Coroutine couldn't be started because the the game object '" + name + "' is inactive!"); return null; }
		var co = new Coroutine { owner = this };
		co.stack.Push(routine);
		PlayerLoop.coroutines.Add(co);
		PlayerLoop.Step(co);
		return co;
	}
	public void StopCoroutine(Coroutine routine) { if (routine != null && routine.owner == this) routine.done = true; }
}

public class YieldInstruction { }
public sealed class Coroutine : YieldInstruction {
	internal MonoBehaviour owner; internal readonly Stack<IEnumerator> stack = new Stack<IEnumerator>();
	internal object wait; internal double until; internal int frame; internal bool done;
}
public sealed class WaitForSeconds : YieldInstruction { internal readonly float seconds; public WaitForSeconds(float seconds) { this.seconds = seconds; } }
public sealed class WaitForEndOfFrame : YieldInstruction { }
public abstract class CustomYieldInstruction : IEnumerator {
	public abstract bool keepWaiting { get; }
	public object Current => null;
	public bool MoveNext() => keepWaiting;
	public virtual void Reset() { }
}
public class WaitForSecondsRealtime : CustomYieldInstruction {
	readonly float seconds; float until = -1;
	public WaitForSecondsRealtime(float time) { seconds = time; }
	public override bool keepWaiting {
		get {
			if (until < 0) until = Time.realtimeSinceStartup + seconds;
			bool wait = Time.realtimeSinceStartup < until;
			if (!wait) until = -1;
			return wait;
		}
	}
}
public sealed class WaitUntil : CustomYieldInstruction {
	readonly Func<bool> predicate;
	public WaitUntil(Func<bool> predicate) { this.predicate = predicate; }
	public override bool keepWaiting => !predicate();
}
public class AsyncOperation : YieldInstruction {
	public bool isDone { get; internal set; }
	public float progress { get; internal set; }
	public bool allowSceneActivation { get; set; } = true;
	internal void Finish() { isDone = true; progress = 1f; }
}

// Time advances only through PlayerLoop.RunFrame; realtimeSinceStartup is the sum of the unscaled frame times.
public static class Time {
	internal static double scaledTime, fixedTime, realtime; internal static float delta, unscaledDelta; internal static bool inFixed;
	public static float time => (float)(inFixed ? fixedTime : scaledTime);
	public static float deltaTime => inFixed ? fixedDeltaTime : delta;
	public static float unscaledDeltaTime => unscaledDelta;
	public static float realtimeSinceStartup => (float)realtime;
	public static float fixedDeltaTime { get; set; } = 0.02f;
	public static float timeScale { get; set; } = 1f;
	public static int frameCount { get; internal set; }
	public static int renderedFrameCount => frameCount;
	internal static void Reset() { scaledTime = fixedTime = realtime = 0; delta = unscaledDelta = 0; inFixed = false; fixedDeltaTime = 0.02f; timeScale = 1f; frameCount = 0; }
}

public static class PlayerLoop {
	internal static readonly List<GameObject> objects = new List<GameObject>();
	internal static readonly List<MonoBehaviour> behaviours = new List<MonoBehaviour>();
	internal static readonly List<Coroutine> coroutines = new List<Coroutine>();
	internal static readonly List<(Object obj, float at)> pendingDestroy = new List<(Object, float)>();
	static readonly Dictionary<(Type, string), MethodInfo> methods = new Dictionary<(Type, string), MethodInfo>();
	static bool quitSent;
	/// <summary>When set, an exception thrown by a message method or coroutine is rethrown after being logged (for tests).</summary>
	public static bool RethrowExceptions;
	/// <summary>Set by Application.Quit; the host should stop driving frames.</summary>
	public static bool QuitRequested { get; internal set; }

	/// <summary>Runs one frame of deltaTime seconds: scene loads, FixedUpdate steps, Update, coroutines, LateUpdate, OnGUI,
	/// end-of-frame coroutines, deferred destroys; then clears the one-frame input flags.</summary>
	public static void RunFrame(float deltaTime) {
		Time.frameCount++;
		Time.delta = deltaTime * Time.timeScale; Time.unscaledDelta = deltaTime;
		Time.scaledTime += Time.delta; Time.realtime += deltaTime;
		SceneManagement.SceneManager.ProcessPending();
		// This loop is not capped: a long deltaTime here runs every FixedUpdate step it covers. In
		// Unity, Time.maximumDeltaTime limits each frame's step, and so the number of fixed steps
		// per frame.
		while (Time.fixedDeltaTime > 0 && Time.fixedTime + Time.fixedDeltaTime <= Time.scaledTime + 1e-6) {
			Time.fixedTime += Time.fixedDeltaTime;
			Time.inFixed = true;
			try { Pass("FixedUpdate"); } finally { Time.inFixed = false; }
		}
		Pass("Update");
		RunCoroutines(false);
		Pass("LateUpdate");
		Pass("OnGUI");
		RunCoroutines(true);
		for (int i = 0; i < pendingDestroy.Count; i++)
			if (pendingDestroy[i].at <= Time.time) { var o = pendingDestroy[i].obj; pendingDestroy.RemoveAt(i--); if (!Object.Dead(o)) DestroyNow(o); }
		behaviours.RemoveAll(b => b.destroyed);
		objects.RemoveAll(g => g.destroyed);
		coroutines.RemoveAll(c => c.done);
		Input.EndFrame();
		if (QuitRequested && !quitSent) { quitSent = true; Broadcast("OnApplicationQuit"); }
	}

	/// <summary>Destroys every object (OnDisable/OnDestroy run), drops coroutines and pending loads, resets Time, Input, Screen and scenes.</summary>
	public static void Reset() {
		bool rethrow = RethrowExceptions;
		RethrowExceptions = false;
		try { foreach (var g in objects.ToArray()) if (!g.destroyed && g.transform._parent is null) DestroyNow(g); } finally { RethrowExceptions = rethrow; }
		objects.Clear(); behaviours.Clear(); coroutines.Clear(); pendingDestroy.Clear();
		Time.Reset(); Input.Reset(); Screen.Reset(); SceneManagement.SceneManager.Reset(); PlayerPrefs.Forget(); Resources.cache.Clear();
		QuitRequested = quitSent = false;
	}

	/// <summary>The page's focus: sends OnApplicationFocus(focus) to every behaviour that has it, as Unity does.</summary>
	public static void Focus(bool focus) => Broadcast("OnApplicationFocus", focus);

	// Sends a message (e.g. "OnApplicationQuit") to every live MonoBehaviour that has it.
	static void Broadcast(string message, object arg = null) {
		foreach (var mb in behaviours.ToArray()) if (!mb.destroyed && mb.awoken && Method(mb.GetType(), message) != null) Send(mb, message, arg);
	}

	static void RunStarts() {
		for (int i = 0; i < behaviours.Count; i++) {
			var mb = behaviours[i];
			if (mb.live && !mb.started && !mb.destroyed) { mb.started = true; Send(mb, "Start"); }
		}
	}
	static void Pass(string message) {
		RunStarts();
		int n = behaviours.Count;
		for (int i = 0; i < n; i++) {
			var mb = behaviours[i];
			if (mb.live && mb.started && !mb.destroyed && Method(mb.GetType(), message) != null) Send(mb, message);
		}
	}

	/// <summary>The message method that SendMessage and the player loop call on a behaviour of this type (private and inherited ones too), or null.</summary>
	public static MethodInfo Method(Type type, string name) {
		if (methods.TryGetValue((type, name), out var m)) return m;
		for (var t = type; m == null && t != null && t != typeof(MonoBehaviour); t = t.BaseType)
			m = t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)
				.FirstOrDefault(x => x.Name == name && x.GetParameters().Length <= 1 && !x.IsGenericMethodDefinition);
		return methods[(type, name)] = m;
	}
	internal static void Send(MonoBehaviour mb, string message, object arg = null) {
		var m = Method(mb.GetType(), message);
		if (m == null) return;
		object result = null;
		try {
			var ps = m.GetParameters();
			result = m.Invoke(mb, ps.Length == 1 ? new[] { arg ?? (ps[0].ParameterType.IsValueType ? Activator.CreateInstance(ps[0].ParameterType) : null) } : null);
		} catch (TargetInvocationException e) { Report(e.InnerException); }
		catch (ArgumentException e) { Report(e); }
		if (result is IEnumerator routine && !mb.destroyed) mb.StartCoroutine(routine);
	}
	internal static void Report(Exception e) {
		Debug.LogException(e);
		if (RethrowExceptions) ExceptionDispatchInfo.Capture(e).Throw();
	}

	internal static void Step(Coroutine co) {
		co.wait = null;
		while (!co.done) {
			var top = co.stack.Peek();
			bool more;
			try { more = top.MoveNext(); } catch (Exception e) { co.done = true; Report(e); return; }
			if (co.done) return;
			if (!more) { co.stack.Pop(); if (co.stack.Count == 0) { co.done = true; return; } continue; }
			var y = top.Current;
			if (y is IEnumerator nested) { co.stack.Push(nested); continue; }
			co.wait = y; co.frame = Time.frameCount;
			if (y is WaitForSeconds w) co.until = Time.scaledTime + w.seconds;
			return;
		}
	}
	static void RunCoroutines(bool endOfFrame) {
		var ready = coroutines.Where(co => {
			if (co.done) return false;
			if (Object.Dead(co.owner) || !co.owner.go.activeInHierarchy) { co.done = true; return false; }
			if (co.wait is WaitForEndOfFrame) return endOfFrame;
			if (endOfFrame || co.frame >= Time.frameCount) return false;
			return co.wait switch { WaitForSeconds _ => Time.scaledTime >= co.until, Coroutine c => c.done, AsyncOperation a => a.isDone, _ => true };
		}).ToList();
		foreach (var co in ready) if (!co.done) Step(co);
	}

	internal static void ApplyActivation(GameObject g, bool was) { if (was != g.activeInHierarchy) Walk(g, !was); }
	internal static void Walk(GameObject g, bool on) {
		if (g.activeInHierarchy != on) return;
		foreach (var mb in g.components.OfType<MonoBehaviour>().ToArray()) {
			if (mb.destroyed) continue;
			if (on) mb.Wake();
			else { mb.Sleep(); foreach (var c in coroutines) if (c.owner == mb) c.done = true; }
		}
		foreach (var ch in g.transform.children.ToArray()) if (ch.go.activeSelf_) Walk(ch.go, on);
	}

	internal static void DestroyNow(Object o) {
		if (o is GameObject g) {
			foreach (var mb in g.GetComponentsInChildren<MonoBehaviour>(true)) Unload(mb);
			g.transform.SetParentRaw(null, false);
			void Mark(GameObject x) { x.destroyed = true; foreach (var c in x.components) c.destroyed = true; foreach (var ch in x.transform.children) Mark(ch.go); }
			Mark(g);
		} else if (o is Component c) {
			// A Transform is silently left in place here. Unity also refuses to destroy a
			// Transform component, but it logs an error when asked to.
			if (c is Transform) return;
			if (c is MonoBehaviour mb) Unload(mb);
			c.go.components.Remove(c);
			c.destroyed = true;
		} else o.destroyed = true;
	}
	static void Unload(MonoBehaviour mb) {
		if (mb.destroyed) return;
		mb.Sleep();
		foreach (var c in coroutines) if (c.owner == mb) c.done = true;
		if (mb.awoken) Send(mb, "OnDestroy");
	}
}
}
