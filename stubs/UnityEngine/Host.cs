// Part of the Unity engine's stand-in: the player loop a host drives (frames, clock, messages, coroutines, scenes).
using System;
using System.Collections;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using UnityEngine.Events;
using UnityEngine.SceneManagement;

namespace UnityEngine
{
	public static class EngineHost
	{
		internal static readonly List<GameObject> objects = new List<GameObject>();
		internal static readonly List<MonoBehaviour> behaviours = new List<MonoBehaviour>();
		internal static readonly List<Object> doomed = new List<Object>();
		internal static readonly List<Coroutine> routines = new List<Coroutine>();
		internal static readonly List<(MonoBehaviour b, string m, double at)> invokes = new List<(MonoBehaviour, string, double)>();
		static readonly ConcurrentQueue<Action> posted = new ConcurrentQueue<Action>();
		static readonly Dictionary<string, object> javaClasses = new Dictionary<string, object>();
		static readonly Dictionary<(Type, string, int), MethodInfo> methods = new Dictionary<(Type, string, int), MethodInfo>();
		/// <summary>
		/// Each frame advances the clock by exactly this step, so Time.deltaTime outside
		/// FixedUpdate is constant, unlike Unity, where it measures the previous frame.
		/// </summary>
		internal const float deltaTime = 1f / 30;
		internal static double time, fixedTime, levelLoadTime;
		internal static long frame;
		internal static bool inFixed;
		internal static Vector3 acceleration;
		internal static KeyCode? pressedKey, keyDown;
		internal static string sceneName = "";
		static (string name, AsyncOperation op)? pendingLoad;

		public static bool HasQuit { get; internal set; }
		public static string PersistentDataPath { get; set; } = Path.Combine(Path.GetTempPath(), "unity-player", "persistent");
		public static string StreamingAssetsPath { get; set; } = Path.Combine(Path.GetTempPath(), "unity-player", "streaming");
		/// The build's scene list, as Unity's build settings hold it: only these names load.
		public static string[] BuildScenes { get; set; } = new string[0];

		public static void Reset()
		{
			foreach (var g in objects) { g.destroyed = true; g.comps.ForEach(c => c.destroyed = true); }
			objects.Clear(); behaviours.Clear(); doomed.Clear(); routines.Clear(); invokes.Clear();
			while (posted.TryDequeue(out _)) { }
			PlayerPrefs.prefs.Clear();
			time = fixedTime = levelLoadTime = 0;
			frame = 0;
			sceneName = "";
			pendingLoad = null;
			SceneManager.Clear();
			acceleration = Vector3.zero;
			pressedKey = keyDown = null;
			HasQuit = false;
			Physics.gravity = new Vector3(0, -9.81f, 0);
			Screen.sleepTimeout = SleepTimeout.SystemSetting;
		}

		public static void Frame()
		{
			frame++;
			time += deltaTime;
			keyDown = pressedKey;
			pressedKey = null;
			while (posted.TryDequeue(out var action)) Guard(action);
			if (pendingLoad is var (name, op)) { pendingLoad = null; LoadScene(name); op.isDone = true; }
			Starts();
			while (fixedTime + Time.fixedDeltaTime <= time + 1e-9)
			{
				fixedTime += Time.fixedDeltaTime;
				inFixed = true;
				Each("FixedUpdate");
				Physics.Step(Time.fixedDeltaTime);
				inFixed = false;
			}
			Starts();
			Each("Update");
			var due = invokes.Where(i => i.at <= time).ToList();
			invokes.RemoveAll(i => i.at <= time);
			foreach (var i in due) if (i.b) Send(i.b, i.m);
			Resume(false);
			Resume(true);
			keyDown = null;
			while (doomed.Count > 0)
			{
				var list = doomed.ToList();
				doomed.Clear();
				list.ForEach(DestroyNow);
			}
		}

		public static void Run(float seconds)
		{
			var end = time + seconds - 1e-6;
			while (time < end) Frame();
		}

		public static bool RunUntil(Func<bool> condition, float realSecondsLimit = 10f)
		{
			var watch = Stopwatch.StartNew();
			while (!condition())
			{
				if (watch.Elapsed.TotalSeconds > realSecondsLimit) return false;
				Frame();
				Thread.Sleep(5);
			}
			return true;
		}

		public static void SendFocus(bool focus) => Broadcast("OnApplicationFocus", focus);
		public static void SendPause(bool pause) => Broadcast("OnApplicationPause", pause);
		public static void SendQuit() => Broadcast("OnApplicationQuit");
		public static void SetAcceleration(Vector3 value) => acceleration = value;
		public static void PressKey(KeyCode key) => pressedKey = key;
		public static void Post(Action action) => posted.Enqueue(action);
		public static void RegisterJavaClass(string javaClassName, object standIn) => javaClasses[javaClassName] = standIn;

		internal static object JavaClass(string name) =>
			javaClasses.TryGetValue(name, out var o) ? o : throw new AndroidJavaException("java.lang.ClassNotFoundException: " + name);

		static void Guard(Action action)
		{
			try { action(); }
			catch (Exception e) { Debug.LogError(e); }
		}

		static MonoBehaviour[] Live() { behaviours.RemoveAll(b => b.destroyed); return behaviours.ToArray(); }

		static void Starts()
		{
			foreach (var b in Live())
				if (b.live && !b.started) { b.started = true; Send(b, "Start"); }
		}

		static void Each(string message)
		{
			foreach (var b in Live()) if (b.live && b.started) Send(b, message);
		}

		internal static void Broadcast(string message, params object[] args)
		{
			foreach (var b in Live()) if (b.live) Send(b, message, args);
		}

		static MethodInfo Method(Type type, string name, int argc)
		{
			if (methods.TryGetValue((type, name, argc), out var found)) return found;
			for (var t = type; found == null && t != typeof(MonoBehaviour) && t != null; t = t.BaseType)
			{
				var ms = t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly).Where(m => m.Name == name).ToList();
				found = ms.FirstOrDefault(m => m.GetParameters().Length == argc) ?? ms.FirstOrDefault(m => m.GetParameters().Length == 0);
			}
			return methods[(type, name, argc)] = found;
		}

		internal static bool Send(MonoBehaviour b, string message, params object[] args)
		{
			var m = Method(b.GetType(), message, args.Length);
			if (m == null) return false;
			try
			{
				var r = m.Invoke(b, m.GetParameters().Length == 0 ? null : args);
				if (r is IEnumerator e && message == "Start") b.StartCoroutine(e);
			}
			catch (TargetInvocationException e) { Debug.LogError(e.InnerException); }
			return true;
		}

		internal static Coroutine StartCoroutine(MonoBehaviour owner, IEnumerator routine)
		{
			if (!owner.go.ActiveInHierarchy)
			{
				Debug.LogError("Coroutine couldn't be started because the the game object '" + owner.name + "' is inactive!");
				return null;
			}
			var c = new Coroutine { owner = owner, root = routine };
			c.stack.Push(routine);
			routines.Add(c);
			Step(c);
			return c;
		}

		static void Step(Coroutine c)
		{
			while (c.stack.Count > 0)
			{
				var e = c.stack.Peek();
				bool more;
				try { more = e.MoveNext(); }
				catch (Exception x) { Debug.LogError(x); break; }
				if (!more) { c.stack.Pop(); continue; }
				if (e.Current is IEnumerator nested) { c.stack.Push(nested); continue; }
				c.wait = e.Current;
				c.since = frame;
				c.until = e.Current is WaitForSeconds w ? time + w.seconds : 0;
				return;
			}
			c.done = true;
			routines.Remove(c);
		}

		static void Resume(bool endOfFrame)
		{
			foreach (var c in routines.ToList())
			{
				if (!routines.Contains(c)) continue;
				if (!c.owner || !c.owner.go.ActiveInHierarchy) { routines.Remove(c); continue; }
				if ((c.wait is WaitForEndOfFrame) != endOfFrame) continue;
				bool ready = c.wait switch
				{
					WaitForEndOfFrame _ => true,
					WaitForSeconds _ => time >= c.until - 1e-6,
					WWW w => w.isDone,
					AsyncOperation op => op.isDone,
					Coroutine other => other.done,
					_ => frame > c.since,
				};
				if (ready) Step(c);
			}
		}

		internal static void DestroyNow(Object o)
		{
			if (!o) return;
			if (o is GameObject g)
			{
				var tree = g.Tree().ToList();
				foreach (var b in tree.SelectMany(x => x.comps).OfType<MonoBehaviour>().ToList()) b.Disable();
				g.transform.p?.kids.Remove(g.transform);
				g.transform.p = null;
				foreach (var x in tree)
				{
					objects.Remove(x);
					x.destroyed = true;
					x.comps.ForEach(k => k.destroyed = true);
				}
			}
			else if (o is Component c)
			{
				if (c is Transform) return;
				(c as MonoBehaviour)?.Disable();
				c.go.comps.Remove(c);
				c.destroyed = true;
			}
			else o.destroyed = true;
		}

		static bool InBuild(string name)
		{
			if (Array.IndexOf(BuildScenes, name) >= 0) return true;
			Debug.LogError("Scene '" + name + "' couldn't be loaded because it has not been added to the build settings");
			return false;
		}

		/// <summary>
		/// The switch happens at once and only records the name: root objects not kept are
		/// destroyed before the call returns and no scene content is created, whereas Unity loads
		/// the scene's objects in the next frame.
		/// </summary>
		internal static void LoadScene(string name)
		{
			if (!InBuild(name)) return;
			foreach (var g in objects.Where(g => g.transform.p == null && !g.keep).ToList()) DestroyNow(g);
			sceneName = name;
			levelLoadTime = time;
			SceneManager.Raise(new Scene(name));
		}

		internal static AsyncOperation LoadSceneAsync(string name)
		{
			if (!InBuild(name)) return null;
			var op = new AsyncOperation();
			pendingLoad = (name, op);
			return op;
		}
	}

	public static class Time
	{
		/// <summary>
		/// Time follows the simulated frame clock only, so it advances with Frame calls rather than
		/// with real time as in Unity.
		/// </summary>
		public static float time => (float)EngineHost.time;
		public static float deltaTime => EngineHost.inFixed ? fixedDeltaTime : EngineHost.deltaTime;
		public static float fixedDeltaTime { get; set; } = 0.02f;
		public static float timeSinceLevelLoad => (float)(EngineHost.time - EngineHost.levelLoadTime);
	}

	public class YieldInstruction { }

	public sealed class WaitForSeconds : YieldInstruction
	{
		internal readonly float seconds;
		public WaitForSeconds(float seconds) { this.seconds = seconds; }
	}

	public sealed class WaitForEndOfFrame : YieldInstruction { }

	public sealed class Coroutine : YieldInstruction
	{
		internal MonoBehaviour owner;
		internal IEnumerator root;
		internal readonly Stack<IEnumerator> stack = new Stack<IEnumerator>();
		internal object wait;
		internal long since;
		internal double until;
		internal bool done;
	}

	public class AsyncOperation : YieldInstruction
	{
		public bool isDone { get; internal set; }
		/// <summary>
		/// Progress jumps from 0 straight to 1 here, while Unity reports intermediate values during
		/// the load.
		/// </summary>
		public float progress => isDone ? 1 : 0;
	}
}

namespace UnityEngine.SceneManagement
{
	public struct Scene
	{
		internal Scene(string name) { this.name = name; }
		public string name { get; }
	}

	public enum LoadSceneMode { Single, Additive }

	public static class SceneManager
	{
		public static event UnityAction<Scene, LoadSceneMode> sceneLoaded;
		/// <summary>
		/// The Scene holds only a name, while Unity's also exposes a build index, a path and root
		/// objects.
		/// </summary>
		public static Scene GetActiveScene() => new Scene(EngineHost.sceneName);
		public static void LoadScene(string sceneName) => EngineHost.LoadScene(sceneName);
		public static AsyncOperation LoadSceneAsync(string sceneName) => EngineHost.LoadSceneAsync(sceneName);
		/// <summary>
		/// sceneLoaded always reports Single mode, since no additive loading exists here.
		/// </summary>
		internal static void Raise(Scene scene) => sceneLoaded?.Invoke(scene, LoadSceneMode.Single);
		internal static void Clear() => sceneLoaded = null;
	}
}

namespace UnityEngine.Assertions
{
	/// <summary>
	/// This Assert is empty, while Unity's offers methods such as IsTrue and AreEqual.
	/// </summary>
	public static class Assert { }
}
