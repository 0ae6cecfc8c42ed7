// Stand-in for the Unity engine: the frame loop in simulated time, lifecycle messages, coroutines,
// Invoke, deferred Destroy, Time and Input.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine {
	public static class Engine {
		internal class Invocation { public string method; public float at; }

		internal static readonly List<GameObject> objects = new List<GameObject>();
		static readonly List<MonoBehaviour> behaviours = new List<MonoBehaviour>();
		static readonly List<MonoBehaviour> pendingAwake = new List<MonoBehaviour>();
		static readonly List<KeyValuePair<Object, float>> doomed = new List<KeyValuePair<Object, float>>();
		static readonly Dictionary<(Type, string), MethodInfo> methods = new Dictionary<(Type, string), MethodInfo>();
		static readonly Dictionary<Type, bool> editMode = new Dictionary<Type, bool>();
		static int loading;

		public static float frameTime = 1f / 60f;
		public static bool quitRequested;
		public static event Action FixedTick, Tick, Resetting;

		// Builds a scene: components are awoken once the whole build has run, as when Unity loads a scene.
		public static void Load(Action build) {
			loading++;
			try { build(); } finally { loading--; }
			if (loading > 0) return;
			MonoBehaviour[] woken = pendingAwake.ToArray();
			pendingAwake.Clear();
			foreach (MonoBehaviour mb in woken) if (!mb.destroyed && mb.gameObject.activeInHierarchy) Wake(mb);
		}

		public static void Run(float seconds) {
			int frames = (int)Math.Round(seconds / frameTime);
			for (int i = 0; i < frames && !quitRequested; i++) Step();
		}

		public static void Step() {
			Time.Advance(frameTime);
			Input.BeginFrame();
			foreach (MonoBehaviour mb in Live()) {
				if (!mb.started && mb.awoken && mb.isActiveAndEnabled && Runs(mb)) {
					mb.started = true;
					Call(mb, "Start");
				}
			}
			// Raised once per frame while timeScale is above zero. Unity runs FixedUpdate once for
			// each fixed step that has passed, which may be zero or several times a frame.
			if (Time.timeScale > 0f) FixedTick?.Invoke();
			Broadcast("Update");
			foreach (MonoBehaviour mb in Live()) RunInvokes(mb);
			foreach (MonoBehaviour mb in Live()) Resume(mb, false);
			Tick?.Invoke();
			Broadcast("LateUpdate");
			foreach (MonoBehaviour mb in Live()) Resume(mb, true);
			foreach (var d in doomed.Where(d => d.Value <= Time.time).ToArray()) {
				doomed.Remove(d);
				DestroyNow(d.Key);
			}
			SceneManagement.SceneManager.LoadPending();
		}

		public static void Reset() {
			Resetting?.Invoke();
			foreach (GameObject go in objects.ToArray()) MarkDestroyed(go);
			objects.Clear(); behaviours.Clear(); pendingAwake.Clear(); doomed.Clear();
			Time.Reset();
			Input.Reset();
			quitRequested = false;
			Application.isPlaying = true;
		}

		static MonoBehaviour[] Live() {
			behaviours.RemoveAll(b => b.destroyed);
			return behaviours.ToArray();
		}

		static bool Runs(MonoBehaviour mb) {
			if (Application.isPlaying) return true;
			Type t = mb.GetType();
			if (!editMode.TryGetValue(t, out bool runs)) editMode[t] = runs = t.IsDefined(typeof(ExecuteInEditMode), true);
			return runs;
		}

		static void Broadcast(string message) {
			foreach (MonoBehaviour mb in Live())
				if (mb.started && mb.isActiveAndEnabled && Runs(mb)) Call(mb, message);
		}

		internal static IEnumerable<Object> Find(Type type) {
			foreach (GameObject go in objects.ToArray()) {
				if (go.destroyed || !go.activeInHierarchy) continue;
				if (type.IsInstanceOfType(go)) yield return go;
				foreach (Component c in go.GetComponents(type)) yield return c;
			}
		}

		internal static MethodInfo Method(Type type, string name) {
			if (methods.TryGetValue((type, name), out MethodInfo found)) return found;
			for (Type t = type; found == null && t != null && t != typeof(Object); t = t.BaseType)
				found = t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)
					.FirstOrDefault(m => m.Name == name && m.GetParameters().Length <= 1);
			return methods[(type, name)] = found;
		}

		// Calls a message by name, as Unity does, private ones too; a coroutine message is started.
		internal static bool Call(Component target, string name, object arg = null) {
			MethodInfo m = Method(target.GetType(), name);
			if (m == null) return false;
			try {
				object result = m.Invoke(target, m.GetParameters().Length == 0 ? null : new[] { arg });
				if (result is IEnumerator routine && target is MonoBehaviour mb) mb.StartCoroutine(routine);
			} catch (TargetInvocationException e) {
				Debug.LogError(e.InnerException);
			}
			return true;
		}

		internal static void Added(Component c) {
			if (!(c is MonoBehaviour mb)) return;
			if (!mb.awoken) Cloner.Defaults(mb);
			behaviours.Add(mb);
			if (!mb.gameObject.activeInHierarchy) return;
			if (loading > 0) pendingAwake.Add(mb);
			else Wake(mb);
		}

		static void Wake(MonoBehaviour mb) {
			if (!mb.awoken) {
				mb.awoken = true;
				Call(mb, "Awake");
			}
			if (!mb.destroyed && !mb.onEnableCalled && mb.isActiveAndEnabled) {
				mb.onEnableCalled = true;
				Call(mb, "OnEnable");
			}
		}

		static void Sleep(MonoBehaviour mb) {
			if (!mb.onEnableCalled) return;
			mb.onEnableCalled = false;
			Call(mb, "OnDisable");
		}

		internal static void ActiveChanged(GameObject go, bool nowActive) {
			foreach (GameObject g in go.Tree(true).ToArray()) {
				foreach (MonoBehaviour mb in g.components.OfType<MonoBehaviour>().ToArray()) {
					if (mb.destroyed) continue;
					if (nowActive && g.activeInHierarchy) {
						if (loading > 0) pendingAwake.Add(mb);
						else Wake(mb);
					} else if (!nowActive && !g.activeInHierarchy) {
						Sleep(mb);
						mb.StopAllCoroutines();
					}
				}
			}
		}

		internal static void EnabledChanged(Behaviour b, bool value) {
			if (!(b is MonoBehaviour mb)) return;
			if (value) Wake(mb);
			else Sleep(mb);
		}

		internal static void ScheduleDestroy(Object obj, float delay) { doomed.Add(new KeyValuePair<Object, float>(obj, Time.time + delay)); }

		internal static void DestroyNow(Object obj) {
			if (obj.destroyed) return;
			if (obj is GameObject go) {
				foreach (GameObject g in go.Tree(true).ToArray())
					foreach (MonoBehaviour mb in g.components.OfType<MonoBehaviour>().ToArray()) Retire(mb);
				if (go.transform.parent != null) go.transform.parent.children.Remove(go.transform);
				MarkDestroyed(go);
			} else if (obj is Component c) {
				if (c is MonoBehaviour mb) Retire(mb);
				c.destroyed = true;
				c.gameObject.components.Remove(c);
			} else obj.destroyed = true;
		}

		static void Retire(MonoBehaviour mb) {
			if (mb.destroyed) return;
			Sleep(mb);
			if (mb.awoken) Call(mb, "OnDestroy");
			mb.StopAllCoroutines();
		}

		static void MarkDestroyed(GameObject go) {
			foreach (GameObject g in go.Tree(true).ToArray()) {
				foreach (Component c in g.components) c.destroyed = true;
				g.destroyed = true;
				objects.Remove(g);
			}
		}

		static void RunInvokes(MonoBehaviour mb) {
			foreach (Invocation inv in mb.invokes.ToArray()) {
				if (mb.destroyed || inv.at > Time.time) continue;
				mb.invokes.Remove(inv);
				// A method that cannot be found is skipped without a message. Unity logs an error
				// for it.
				Call(mb, inv.method);
			}
		}

		internal static Coroutine StartCoroutine(MonoBehaviour owner, IEnumerator routine) {
			Coroutine co = new Coroutine(routine);
			if (!owner.gameObject.activeInHierarchy) {
				Debug.LogError("Coroutine couldn't be started because the game object '" + owner.name + "' is inactive!");
				co.done = true;
				return co;
			}
			owner.routines.Add(co);
			co.Step();
			return co;
		}

		static void Resume(MonoBehaviour mb, bool endOfFrame) {
			foreach (Coroutine co in mb.routines.ToArray()) {
				if (mb.destroyed) co.done = true;
				if (co.done) { mb.routines.Remove(co); continue; }
				if ((co.waiting is WaitForEndOfFrame) == endOfFrame && co.Ready()) co.Step();
			}
		}
	}

	public class YieldInstruction { }
	public sealed class WaitForEndOfFrame : YieldInstruction { }
	public sealed class WaitForSeconds : YieldInstruction {
		internal float seconds;
		public WaitForSeconds(float seconds) { this.seconds = seconds; }
	}
	public sealed class WaitUntil : YieldInstruction {
		internal Func<bool> predicate;
		public WaitUntil(Func<bool> predicate) { this.predicate = predicate; }
	}
	public class AsyncOperation : YieldInstruction {
		public bool isDone { get; internal set; }
	}

	public sealed class Coroutine : YieldInstruction {
		readonly Stack<IEnumerator> stack = new Stack<IEnumerator>();
		internal bool done;
		internal object waiting;
		float resumeAt;
		int frame;

		internal Coroutine(IEnumerator routine) { stack.Push(routine); }

		internal bool Ready() {
			if (waiting is WaitForEndOfFrame) return true;
			if (frame == Time.frameCount) return false;
			switch (waiting) {
				case WaitForSeconds _: return Time.time >= resumeAt;
				case WaitUntil w: return w.predicate();
				case Coroutine c: return c.done;
				case AsyncOperation op: return op.isDone;
				default: return true;
			}
		}

		internal void Step() {
			while (!done) {
				IEnumerator top = stack.Peek();
				bool more;
				try {
					more = top.MoveNext();
				} catch (Exception e) {
					Debug.LogError(e);
					done = true;
					return;
				}
				if (!more) {
					stack.Pop();
					if (stack.Count == 0) done = true;
					continue;
				}
				if (top.Current is IEnumerator nested) {
					stack.Push(nested);
					continue;
				}
				waiting = top.Current;
				frame = Time.frameCount;
				if (waiting is WaitForSeconds w) resumeAt = Time.time + w.seconds;
				return;
			}
		}
	}

	public static class Time {
		public static float deltaTime { get { return scaledDelta; } }
		public static float unscaledDeltaTime { get; private set; }
		/// <summary>
		/// This is the plain scaled delta. Unity smooths it over recent frames.
		/// </summary>
		public static float smoothDeltaTime { get { return scaledDelta; } }
		public static float timeScale = 1f;
		public static float time { get; private set; }
		public static float unscaledTime { get; private set; }
		/// <summary>
		/// This advances by the simulated frame time, not by the wall clock as Unity's does.
		/// </summary>
		public static float realtimeSinceStartup { get; private set; }
		public static int frameCount { get; private set; }
		static float scaledDelta;

		internal static void Advance(float dt) {
			frameCount++;
			unscaledDeltaTime = dt;
			scaledDelta = dt * timeScale;
			time += scaledDelta;
			unscaledTime += dt;
			realtimeSinceStartup += dt;
		}

		internal static void Reset() {
			timeScale = 1f;
			time = unscaledTime = realtimeSinceStartup = scaledDelta = unscaledDeltaTime = 0f;
			frameCount = 0;
		}
	}

	public enum KeyCode {
		None = 0, Escape = 27, Space = 32,
		A = 97, B, C, D, E, F, G, H, I, J, K, L, M, N, O, P, Q, R, S, T, U, V, W, X, Y, Z
	}

	public static class Input {
		static readonly HashSet<KeyCode> held = new HashSet<KeyCode>(), down = new HashSet<KeyCode>(), up = new HashSet<KeyCode>();
		static readonly List<KeyValuePair<KeyCode, bool>> queued = new List<KeyValuePair<KeyCode, bool>>();

		// The host or a test presses and releases keys; they take effect at the next frame.
		public static void Press(KeyCode key) { queued.Add(new KeyValuePair<KeyCode, bool>(key, true)); }
		public static void Release(KeyCode key) { queued.Add(new KeyValuePair<KeyCode, bool>(key, false)); }

		internal static void BeginFrame() {
			down.Clear(); up.Clear();
			foreach (var k in queued) {
				if (k.Value && held.Add(k.Key)) down.Add(k.Key);
				if (!k.Value && held.Remove(k.Key)) up.Add(k.Key);
			}
			queued.Clear();
		}

		internal static void Reset() { held.Clear(); down.Clear(); up.Clear(); queued.Clear(); }

		public static bool GetKeyDown(KeyCode key) { return down.Contains(key); }
		public static bool GetKeyUp(KeyCode key) { return up.Contains(key); }
		public static bool anyKeyDown { get { return down.Count > 0; } }
	}

	public static class Debug {
		public static void Log(object message) { Console.WriteLine(message); }
		public static void LogWarning(object message) { Console.WriteLine("Warning: " + message); }
		public static void LogError(object message) { Console.WriteLine("Error: " + message); }
	}
}
