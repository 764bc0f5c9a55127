// Stand-in for Unity's services: Debug, PlayerPrefs, JsonUtility, Resources, Application, SceneManagement, Input, attributes, Profiler.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Text;
using System.Text.Encodings.Web;
using System.Text.Json;

namespace UnityEngine {

public interface ILogger { bool logEnabled { get; set; } }
// Writes to stderr.
public static class Debug {
	sealed class Logger : ILogger { public bool logEnabled { get; set; } = true; }
	public static ILogger unityLogger { get; } = new Logger();
	static void Write(string kind, object message) { if (unityLogger.logEnabled) Console.Error.WriteLine(kind + message); }
	public static void Log(object message) => Write("", message);
	public static void LogWarning(object message) => Write("Warning: ", message);
	public static void LogError(object message) => Write("Error: ", message);
	public static void LogException(Exception exception) => Write("Exception: ", exception);
}

// Kept in the file named by the environment variable GAME_PLAYERPREFS, else game-playerprefs.json in the temp folder; Save writes it.
public static class PlayerPrefs {
	static Dictionary<string, object> prefs;
	static string FilePath => Environment.GetEnvironmentVariable("GAME_PLAYERPREFS") is string p && p != "" ? p : Path.Combine(Path.GetTempPath(), "game-playerprefs.json");
	static Dictionary<string, object> Loaded {
		get {
			if (prefs != null) return prefs;
			prefs = new Dictionary<string, object>();
			if (File.Exists(FilePath))
				foreach (var kv in JsonSerializer.Deserialize<Dictionary<string, string[]>>(File.ReadAllText(FilePath)))
					prefs[kv.Key] = kv.Value[0] == "i" ? int.Parse(kv.Value[1], CultureInfo.InvariantCulture)
						: kv.Value[0] == "f" ? float.Parse(kv.Value[1], CultureInfo.InvariantCulture) : kv.Value[1];
			return prefs;
		}
	}
	internal static void Forget() => prefs = null;
	static T Get<T>(string key, T def) => Loaded.TryGetValue(key, out var v) && v is T t ? t : def;
	public static int GetInt(string key, int defaultValue = 0) => Get(key, defaultValue);
	public static float GetFloat(string key, float defaultValue = 0f) => Get(key, defaultValue);
	public static string GetString(string key, string defaultValue = "") => Get(key, defaultValue);
	public static void SetInt(string key, int value) => Loaded[key] = value;
	public static void SetFloat(string key, float value) => Loaded[key] = value;
	public static void SetString(string key, string value) => Loaded[key] = value;
	public static void DeleteKey(string key) => Loaded.Remove(key);
	public static void Save() {
		var data = Loaded.ToDictionary(kv => kv.Key, kv => kv.Value switch {
			int i => new[] { "i", i.ToString(CultureInfo.InvariantCulture) },
			float f => new[] { "f", f.ToString("R", CultureInfo.InvariantCulture) },
			_ => new[] { "s", (string)kv.Value } });
		File.WriteAllText(FilePath, JsonSerializer.Serialize(data));
	}
}

// Public and [SerializeField] instance fields only (not properties, not readonly/[NonSerialized]); nested [Serializable] types,
// arrays and List<T>; enums as ints; a missing key keeps the default; text that isn't a JSON object throws ArgumentException.
public static class JsonUtility {
	public static string ToJson(object obj) => ToJson(obj, false);
	public static string ToJson(object obj, bool prettyPrint) {
		if (obj == null) return "";
		var ms = new MemoryStream();
		using (var w = new Utf8JsonWriter(ms, new JsonWriterOptions { Indented = prettyPrint, Encoder = JavaScriptEncoder.UnsafeRelaxedJsonEscaping }))
			Write(w, obj, obj.GetType(), 0);
		return Encoding.UTF8.GetString(ms.ToArray());
	}
	public static T FromJson<T>(string json) => (T)FromJson(json, typeof(T));
	public static object FromJson(string json, Type type) { var o = Create(type); FromJsonOverwrite(json, o); return o; }
	public static void FromJsonOverwrite(string json, object objectToOverwrite) {
		JsonDocument doc;
		try { doc = JsonDocument.Parse(json ?? ""); } catch (JsonException e) { throw new ArgumentException("JSON parse error: " + e.Message, e); }
		using (doc) {
			if (doc.RootElement.ValueKind != JsonValueKind.Object) throw new ArgumentException("JSON must represent an object type.");
			Fill(doc.RootElement, objectToOverwrite);
		}
	}

	static object Create(Type t) => t.IsValueType || t.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null) != null
		? Activator.CreateInstance(t, true) : RuntimeHelpers.GetUninitializedObject(t);
	static Type ElementType(Type t) => t.IsArray ? t.GetElementType() : t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>) ? t.GetGenericArguments()[0] : null;
	static bool Supported(Type t) {
		if (t.IsPrimitive || t.IsEnum || t == typeof(string)) return true;
		var e = ElementType(t);
		if (e != null) return ElementType(e) == null && Supported(e);
		return !typeof(Object).IsAssignableFrom(t) && !t.IsAbstract && t.Assembly != typeof(object).Assembly
			&& (t.IsDefined(typeof(SerializableAttribute), false) || t.IsValueType && t.Namespace == "UnityEngine");
	}
	static IEnumerable<FieldInfo> Fields(Type type) {
		var chain = new List<Type>();
		for (var t = type; t != null && t != typeof(object); t = t.BaseType) chain.Insert(0, t);
		return chain.SelectMany(t => t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
			.Where(f => (f.IsPublic || f.IsDefined(typeof(SerializeField))) && !f.IsInitOnly && !f.IsDefined(typeof(NonSerializedAttribute)) && Supported(f.FieldType));
	}
	static void Write(Utf8JsonWriter w, object v, Type t, int depth) {
		if (t == typeof(string)) w.WriteStringValue((string)v ?? "");
		else if (t == typeof(bool)) w.WriteBooleanValue((bool)v);
		else if (t.IsEnum) w.WriteNumberValue(Convert.ToInt64(v));
		else if (v is float f) { if (float.IsFinite(f)) w.WriteNumberValue(f); else w.WriteStringValue(f.ToString(CultureInfo.InvariantCulture)); }
		else if (v is double d) { if (double.IsFinite(d)) w.WriteNumberValue(d); else w.WriteStringValue(d.ToString(CultureInfo.InvariantCulture)); }
		else if (v is ulong u) w.WriteNumberValue(u);
		else if (t.IsPrimitive) w.WriteNumberValue(Convert.ToInt64(v));
		else if (ElementType(t) is Type et) {
			w.WriteStartArray();
			if (v != null) foreach (var item in (IList)v) Write(w, item, et, depth + 1);
			w.WriteEndArray();
		} else {
			w.WriteStartObject();
			if (v == null && depth < 8) v = Create(t);
			if (v != null && depth < 10) foreach (var fi in Fields(t)) { w.WritePropertyName(fi.Name); Write(w, fi.GetValue(v), fi.FieldType, depth + 1); }
			w.WriteEndObject();
		}
	}
	static void Fill(JsonElement e, object target) {
		foreach (var f in Fields(target.GetType()))
			if (e.TryGetProperty(f.Name, out var v)) f.SetValue(target, Read(v, f.FieldType, f.GetValue(target)));
	}
	static object Read(JsonElement v, Type t, object current) {
		var k = v.ValueKind;
		if (t == typeof(string)) return k == JsonValueKind.String ? v.GetString() : k == JsonValueKind.Null ? null : v.GetRawText();
		if (t == typeof(bool)) return k == JsonValueKind.True || k == JsonValueKind.Number && v.GetDouble() != 0;
		if (t.IsEnum || t.IsPrimitive) {
			if (k == JsonValueKind.String && t.IsEnum) return Enum.Parse(t, v.GetString());
			double d = k == JsonValueKind.String ? double.Parse(v.GetString(), CultureInfo.InvariantCulture) : k == JsonValueKind.Number ? v.GetDouble() : 0;
			if (t == typeof(float)) return (float)d;
			if (t == typeof(double)) return d;
			object n = k == JsonValueKind.Number && v.TryGetInt64(out var l) ? l : (object)Math.Truncate(d);
			if (t == typeof(ulong) && k == JsonValueKind.Number && v.TryGetUInt64(out var ul)) n = ul;
			return t.IsEnum ? Enum.ToObject(t, Convert.ToInt64(n)) : Convert.ChangeType(n, t, CultureInfo.InvariantCulture);
		}
		if (ElementType(t) is Type et) {
			if (k != JsonValueKind.Array) return current;
			var items = v.EnumerateArray().Select(x => Read(x, et, null)).ToList();
			IList list = t.IsArray ? Array.CreateInstance(et, items.Count) : (IList)Activator.CreateInstance(t);
			for (int i = 0; i < items.Count; i++) if (t.IsArray) list[i] = items[i]; else list.Add(items[i]);
			return list;
		}
		if (k != JsonValueKind.Object) return current;
		var o = current ?? Create(t);
		Fill(v, o);
		return o;
	}
}

public class TextAsset : Object {
	internal TextAsset(byte[] data) { bytes = data; }
	public byte[] bytes { get; }
	public string text => Encoding.UTF8.GetString(bytes);
}

// Loads from the Resources folder beside the Game assembly (Application.dataPath/Resources): a file becomes a TextAsset;
// any other asset type (Texture2D, AudioClip, Sprite...) is a blank placeholder, file or not.
public static class Resources {
	internal static readonly Dictionary<(string, Type), Object> cache = new Dictionary<(string, Type), Object>();
	public static T Load<T>(string path) where T : Object => (T)Load(path, typeof(T));
	public static Object Load(string path, Type type) {
		if (cache.TryGetValue((path, type), out var hit) && hit) return hit;
		Object o = null;
		if (type.IsAssignableFrom(typeof(TextAsset))) {
			var dir = Path.Combine(Application.dataPath, "Resources", Path.GetDirectoryName(path) ?? "");
			var file = Directory.Exists(dir) ? Directory.GetFiles(dir).FirstOrDefault(f => Path.GetFileNameWithoutExtension(f) == Path.GetFileName(path) && !f.EndsWith(".meta")) : null;
			if (file != null) o = new TextAsset(File.ReadAllBytes(file));
		} else o = type == typeof(Texture2D) ? new Texture2D(1, 1) : (Object)Activator.CreateInstance(type, true);
		if (o is null) return null;
		o.name = Path.GetFileName(path);
		return cache[(path, type)] = o;
	}
}

public static class Application {
	static string dataPath_;
	/// <summary>The host registers this to receive every ExternalCall (function name and arguments) meant for the web page.</summary>
	public static Action<string, object[]> ExternalCallHandler;
	public static void ExternalCall(string functionName, params object[] args) => ExternalCallHandler?.Invoke(functionName, args);
	public static int targetFrameRate { get; set; } = -1;
	public static bool runInBackground { get; set; }
	/// <summary>
	/// Fixed false in this stub, whereas Unity reports true when the game runs inside the Editor.
	/// </summary>
	public static bool isEditor => false;
	// The folder of the Game assembly; Resources/ lies in it.
	public static string dataPath => dataPath_ ??= Path.GetDirectoryName(AppDomain.CurrentDomain.GetAssemblies().FirstOrDefault(a => a.GetName().Name == "Game")?.Location ?? "") is string d && d != "" ? d : AppContext.BaseDirectory;
	// GAME_PERSISTENT_DATA, else game-data in the temp folder.
	public static string persistentDataPath {
		get {
			var p = Environment.GetEnvironmentVariable("GAME_PERSISTENT_DATA") is string e && e != "" ? e : Path.Combine(Path.GetTempPath(), "game-data");
			Directory.CreateDirectory(p);
			return p;
		}
	}
	/// <summary>
	/// This stub only logs the address through Debug.Log, unlike Unity, which passes it to the
	/// system's browser or URL handler.
	/// </summary>
	public static void OpenURL(string url) => Debug.Log("OpenURL " + url);
	/// <summary>
	/// This stub only raises PlayerLoop.QuitRequested and returns, unlike Unity, which shuts the
	/// player down (and ignores the call in the Editor).
	/// </summary>
	public static void Quit() => PlayerLoop.QuitRequested = true;
}

public enum KeyCode { None, Return, Escape, Alpha0, Alpha1, Alpha2, Alpha3, Alpha4, Alpha5, Alpha6, Alpha7, Alpha8, Alpha9,
	A, C, D, F, H, I, M, S, W, X, Z, Keypad0, Keypad1, Keypad2, Keypad3, Keypad4, Keypad5, Keypad6, Keypad7, Keypad8, Keypad9,
	UpArrow, DownArrow, RightArrow, LeftArrow, RightShift, LeftShift }
public enum TouchPhase { Began, Moved, Ended = 3, Canceled = 4 }
public struct Touch {
	public Vector2 position { get; set; }
	public Vector2 deltaPosition { get; set; }
	public TouchPhase phase { get; set; }
}
// State the host sets (SetKey, SetMouseButton, mousePosition, mouseScrollDelta, touches); nothing is pressed otherwise.
// Down/up flags last one frame: PlayerLoop.RunFrame clears them at its end.
public static class Input {
	static readonly HashSet<KeyCode> held = new HashSet<KeyCode>(), down = new HashSet<KeyCode>(), up = new HashSet<KeyCode>();
	static readonly bool[] mHeld = new bool[3], mDown = new bool[3], mUp = new bool[3];
	public static Vector3 mousePosition { get; set; }
	public static Vector2 mouseScrollDelta { get; set; }
	public static Touch[] touches { get; set; } = new Touch[0];
	public static int touchCount => touches.Length;
	public static Touch GetTouch(int index) => touches[index];
	public static bool GetKey(KeyCode key) => held.Contains(key);
	public static bool GetKeyDown(KeyCode key) => down.Contains(key);
	public static bool GetKeyUp(KeyCode key) => up.Contains(key);
	public static bool GetMouseButton(int button) => mHeld[button];
	public static bool GetMouseButtonDown(int button) => mDown[button];
	public static bool GetMouseButtonUp(int button) => mUp[button];
	public static bool anyKeyDown => down.Count > 0 || mDown.Any(b => b);
	public static void SetKey(KeyCode key, bool pressed) {
		if (pressed == held.Contains(key)) return;
		if (pressed) { held.Add(key); down.Add(key); } else { held.Remove(key); up.Add(key); }
	}
	public static void SetMouseButton(int button, bool pressed) {
		if (pressed == mHeld[button]) return;
		mHeld[button] = pressed;
		(pressed ? mDown : mUp)[button] = true;
	}
	internal static void EndFrame() { down.Clear(); up.Clear(); Array.Clear(mDown); Array.Clear(mUp); mouseScrollDelta = default; }
	internal static void Reset() { EndFrame(); held.Clear(); Array.Clear(mHeld); mousePosition = default; touches = new Touch[0]; }
}

public enum TouchScreenKeyboardType { Default }
// Inert: the keyboard stays visible until the host sets its status.
public class TouchScreenKeyboard {
	public enum Status { Visible, Done, Canceled, LostFocus }
	public static Rect area => default;
	public Status status { get; set; }
	public string text { get; set; }
	public bool active { get; set; } = true;
	/// <summary>
	/// Every argument except text is ignored and no keyboard is shown: status starts as Visible and
	/// active as true until the host changes them. Unity instead opens the device's on-screen
	/// keyboard.
	/// </summary>
	public static TouchScreenKeyboard Open(string text, TouchScreenKeyboardType keyboardType, bool autocorrection, bool multiline, bool secure, bool alert, string textPlaceholder, int characterLimit)
		=> new TouchScreenKeyboard { text = text };
}

[AttributeUsage(AttributeTargets.Field)] public sealed class SerializeField : Attribute { }
[AttributeUsage(AttributeTargets.Class, AllowMultiple = true)] public sealed class RequireComponent : Attribute {
	internal readonly Type[] types;
	public RequireComponent(Type requiredComponent) { types = new[] { requiredComponent }; }
}
public sealed class ExecuteInEditMode : Attribute { }
public sealed class AddComponentMenu : Attribute { public AddComponentMenu(string menuName, int order = 0) { } }
}

namespace UnityEngine.SceneManagement {
public enum LoadSceneMode { Single, Additive }
public struct Scene {
	internal readonly int handle;
	internal Scene(int handle) { this.handle = handle; }
	public string name => SceneManager.names.TryGetValue(handle, out var n) ? n : "";
	public bool isLoaded => SceneManager.names.ContainsKey(handle);
	public bool IsValid() => isLoaded;
	public GameObject[] GetRootGameObjects() { int h = handle; return PlayerLoop.objects.Where(g => !g.destroyed && g.transform.parent is null && g.sceneHandle == h).ToArray(); }
}
// A scene load runs the builder registered under its name in Builders (creating that scene's objects), otherwise loads an empty scene.
// Loads happen at the start of the next frame, as in Unity.
public static class SceneManager {
	internal const int DontDestroyHandle = -1;
	internal static readonly Dictionary<int, string> names = new Dictionary<int, string> { [1] = "Main", [DontDestroyHandle] = "DontDestroyOnLoad" };
	static int active = 1, loading, nextHandle = 2;
	static readonly List<(string name, LoadSceneMode mode, AsyncOperation op)> pending = new List<(string, LoadSceneMode, AsyncOperation)>();
	/// <summary>Scene builders by scene name, filled by the start or tests.</summary>
	public static readonly Dictionary<string, Action> Builders = new Dictionary<string, Action>();
	internal static int CurrentHandle => loading != 0 ? loading : active;
	public static Scene GetSceneByName(string name) => new Scene(names.Where(kv => kv.Value == name).Select(kv => kv.Key).DefaultIfEmpty(0).Max());
	public static void LoadScene(string sceneName, LoadSceneMode mode = LoadSceneMode.Single) => LoadSceneAsync(sceneName, mode);
	public static AsyncOperation LoadSceneAsync(string sceneName, LoadSceneMode mode = LoadSceneMode.Single) {
		var op = new AsyncOperation();
		pending.Add((sceneName, mode, op));
		return op;
	}
	/// <summary>
	/// Root objects are destroyed and the scene's name dropped at once, and the returned operation
	/// is already finished. In Unity, unloading runs asynchronously and the operation completes on
	/// a later frame.
	/// </summary>
	public static AsyncOperation UnloadSceneAsync(Scene scene) {
		foreach (var g in scene.GetRootGameObjects()) Object.Destroy(g);
		names.Remove(scene.handle);
		var op = new AsyncOperation(); op.Finish(); return op;
	}
	internal static void ProcessPending() {
		foreach (var p in pending.ToArray()) {
			if (!p.op.allowSceneActivation) { p.op.progress = 0.9f; continue; }
			pending.Remove(p);
			if (p.mode == LoadSceneMode.Single) {
				foreach (var g in PlayerLoop.objects.ToArray()) if (!g.destroyed && g.transform.parent is null && g.sceneHandle != DontDestroyHandle) PlayerLoop.DestroyNow(g);
				foreach (var h in names.Keys.Where(h => h != DontDestroyHandle).ToArray()) names.Remove(h);
			}
			var scene = new Scene(nextHandle++);
			names[scene.handle] = p.name;
			if (p.mode == LoadSceneMode.Single) active = scene.handle;
			loading = scene.handle;
			try { if (Builders.TryGetValue(p.name, out var build)) build(); } finally { loading = 0; }
			p.op.Finish();
		}
	}
	internal static void Reset() {
		pending.Clear(); names.Clear(); names[1] = "Main"; names[DontDestroyHandle] = "DontDestroyOnLoad"; active = 1; loading = 0; nextHandle = 2;
	}
}
}

namespace UnityEngine.Profiling {
public static class Profiler {
	/// <summary>
	/// Fixed false in this stub, whereas Unity reports true in the Editor and in development
	/// players. The other properties only store their values, and no profiling happens.
	/// </summary>
	public static bool supported => false;
	public static bool enabled { get; set; }
	public static bool enableBinaryLog { get; set; }
	public static string logFile { get; set; }
}
}
namespace UnityEngine.Assertions { internal static class NamespaceAnchor { } }
namespace UnityEngine.Scripting { internal static class NamespaceAnchor { } }
namespace UnityEngine.SocialPlatforms { internal static class NamespaceAnchor { } }
namespace Unity.Jobs { internal static class NamespaceAnchor { } }
