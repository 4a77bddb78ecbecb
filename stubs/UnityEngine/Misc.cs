// Part of the Unity engine's stand-in: player services (Debug, Screen, Input, Application, PlayerPrefs, Resources), Camera, sound and effects.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace UnityEngine
{
	public static class Debug
	{
		public static void Log(object message) => Console.WriteLine(message);
		public static void LogError(object message) => Console.Error.WriteLine(message);
	}

	public static class Screen
	{
		/// <summary>
		/// Screen size is fixed at 1280 by 720 here, while Unity reports the actual display.
		/// </summary>
		public static int width => 1280;
		public static int height => 720;
		public static int sleepTimeout { get; set; } = SleepTimeout.SystemSetting;
	}

	public static class SleepTimeout
	{
		public const int NeverSleep = -1;
		public const int SystemSetting = -2;
	}

	public enum KeyCode { None = 0, Escape = 27 }

	public enum RuntimePlatform { Android = 11 }

	public static class Input
	{
		public static Vector3 acceleration => EngineHost.acceleration;
		public static bool GetKeyDown(KeyCode key) => EngineHost.keyDown == key;
	}

	public static class Application
	{
		/// <summary>
		/// Product name and version are fixed here, while Unity takes them from the player
		/// settings.
		/// </summary>
		public static string productName => "Drone";
		public static string version => "1.0";
		public static string persistentDataPath => Directory.CreateDirectory(EngineHost.PersistentDataPath).FullName;
		public static string streamingAssetsPath => EngineHost.StreamingAssetsPath;
		public static RuntimePlatform platform => RuntimePlatform.Android;
		public static void LoadLevel(string name) => SceneManagement.SceneManager.LoadScene(name);

		public static void Quit()
		{
			EngineHost.Broadcast("OnApplicationQuit");
			EngineHost.HasQuit = true;
		}
	}

	public static class PlayerPrefs
	{
		/// <summary>
		/// Preferences live only in memory and are never written to disk, unlike Unity's
		/// PlayerPrefs.
		/// </summary>
		internal static readonly Dictionary<string, object> prefs = new Dictionary<string, object>();
		public static int GetInt(string key, int defaultValue = 0) => prefs.TryGetValue(key, out var v) && v is int i ? i : defaultValue;
		public static void SetInt(string key, int value) => prefs[key] = value;
		public static string GetString(string key) => prefs.TryGetValue(key, out var v) && v is string s ? s : "";
		public static void SetString(string key, string value) => prefs[key] = value;
	}

	public static class Resources
	{
		public static AsyncOperation UnloadUnusedAssets() => new AsyncOperation { isDone = true };
	}

	public sealed class Camera : Behaviour
	{
		/// <summary>
		/// This picks the first enabled camera on an active object, whatever its tag, while Unity
		/// requires the MainCamera tag.
		/// </summary>
		public static Camera main => EngineHost.objects.Where(g => g.ActiveInHierarchy).SelectMany(g => g.comps).OfType<Camera>().FirstOrDefault(c => c.enabled);
		public int pixelWidth => Screen.width;
		public int pixelHeight => Screen.height;
		public float fieldOfView { get; set; } = 60;
		float TanHalf => (float)Math.Tan(fieldOfView * Math.PI / 360);
		float Aspect => (float)pixelWidth / pixelHeight;

		public Vector3 WorldToViewportPoint(Vector3 position)
		{
			var v = Quaternion.Inverse(transform.rotation) * (position - transform.position);
			return new Vector3(0.5f + v.x / (v.z * TanHalf * Aspect) / 2, 0.5f + v.y / (v.z * TanHalf) / 2, v.z);
		}

		public Vector3 ViewportToWorldPoint(Vector3 position)
		{
			var local = new Vector3((position.x - 0.5f) * 2 * position.z * TanHalf * Aspect, (position.y - 0.5f) * 2 * position.z * TanHalf, position.z);
			return transform.position + transform.rotation * local;
		}
	}

	public sealed class Animation : Behaviour
	{
		[NonSerialized] internal string playing;
		public void CrossFade(string animation) => playing = animation;
	}

	public sealed class AudioClip : Object { }

	public sealed class AudioSource : Behaviour
	{
		public AudioClip clip { get; set; }
		public float volume { get; set; } = 1;
		public bool isPlaying { get; private set; }
		public void Play() => isPlaying = true;
		public void Stop() => isPlaying = false;
	}

	public sealed class ParticleSystem : Component
	{
		public bool isPlaying { get; private set; }
		public void Play() => isPlaying = true;
		public void Stop() => isPlaying = false;
	}
}
