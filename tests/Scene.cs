using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

[assembly: Xunit.CollectionBehavior(DisableTestParallelization = true)]

/// Builds what a scene would hold: a fresh player with a "Canvas", objects whose serialized fields are made as a prefab's are.
public static class Scene
{
	/// The build's scene list: the start screens' scenes and the scenes the app loads by name.
	static readonly string[] BuildScenes = { "NotRightWifiScene", "YTYLMain", "Control", "FYDControl", "HDMediaBrowser", "Help", "MediaBrowser",
		"RealtekSettings", "Settings", "Simulator", "YTYLControl", "YTYLHelp" };

	/// A fresh player (engine, phone, app state) holding only the "Canvas"; returns the Canvas.
	public static Transform Reset()
	{
		EngineHost.Reset();
		EngineHost.BuildScenes = BuildScenes;
		Phone.Reset();
		Phone.Install();
		App.hardware = HardwardType.Unknown;
		App.currentWifiName = string.Empty;
		App.preWifiName = null;
		return Canvas();
	}

	public static Transform Canvas()
	{
		var canvas = new GameObject("Canvas");
		canvas.AddComponent<Canvas>();
		return canvas.transform;
	}

	/// An object named name under parent holding the components, each filled (see Fill), woken once all are in place.
	public static GameObject Object(string name, Transform parent, params Type[] components)
	{
		var go = new GameObject(name);
		go.SetActive(false);
		go.transform.SetParent(parent);
		foreach (var type in components)
			Fill(go.AddComponent(type));
		go.SetActive(true);
		return go;
	}

	/// A button as the screens hold it: its image, an icon and a label.
	public static Button Button(string name, Transform parent)
	{
		var go = Object(name, parent, typeof(Image), typeof(Button));
		Object("Icon", go.transform, typeof(Image));
		Object("Label", go.transform, typeof(Text));
		return go.GetComponent<Button>();
	}

	/// A stick as the screens hold it: its image, the knob and the knob's circle.
	public static Joystick Stick(string name, Transform parent)
	{
		var go = Object(name, parent, typeof(Image));
		Object("Circle", Object("JoystickKnob", go.transform, typeof(Image)).transform, typeof(Image));
		return go.AddComponent<Joystick>();
	}

	/// The toast prefab (a Toast with its label; an asset, so it outlives scene loads) and the ToastManager that shows it, as a screen's scene
	/// holds them; returns the prefab.
	public static GameObject ToastPrefab()
	{
		var assets = new GameObject("ToastAssets");
		assets.SetActive(false);
		UnityEngine.Object.DontDestroyOnLoad(assets);
		var toast = Object("Toast", assets.transform, typeof(Toast));
		Object("Text", toast.transform, typeof(Text));
		Object("ToastManager", null, typeof(ToastManager)).GetComponent<ToastManager>().toastPrefab = toast;
		return toast;
	}

	/// The texts of the toasts on screen.
	public static string[] Toasts() => GameObject.Find("Canvas").GetComponentsInChildren<Toast>().Select(t => t.GetComponentInChildren<Text>().text).ToArray();

	/// Gives each empty public or [SerializeField] field of c (except those named in skip) what a prefab holds: a GameObject or
	/// Component field a child named after the field with that component (the app's own ones filled in turn), an event or list field
	/// a new one. Sprites, textures, clips stay empty. Returns c.
	public static T Fill<T>(T c, params string[] skip) where T : Component => Fill(c, 2, skip);

	static T Fill<T>(T c, int depth, string[] skip) where T : Component
	{
		for (var type = c.GetType(); type != typeof(MonoBehaviour) && type != null; type = type.BaseType)
			foreach (var f in type.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
			{
				var t = f.FieldType;
				if (!(f.IsPublic || f.IsDefined(typeof(SerializeField))) || f.IsDefined(typeof(NonSerializedAttribute)) || skip.Contains(f.Name) || f.GetValue(c) != null || t.IsAbstract)
					continue;
				if (typeof(UnityEventBase).IsAssignableFrom(t) || t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>))
					f.SetValue(c, Activator.CreateInstance(t));
				if (t != typeof(GameObject) && !typeof(Component).IsAssignableFrom(t))
					continue;
				var child = new GameObject(f.Name);
				child.transform.SetParent(c.transform);
				if (t == typeof(GameObject))
					f.SetValue(c, child);
				else if (typeof(Transform).IsAssignableFrom(t))
					f.SetValue(c, child.transform);
				else
				{
					var made = child.AddComponent(t);
					f.SetValue(c, made);
					if (depth > 0 && t.Assembly == typeof(App).Assembly)
						Fill(made, depth - 1, skip);
				}
			}
		return c;
	}
}
