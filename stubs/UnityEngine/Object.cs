// Part of the Unity engine's stand-in: the object model (Object, GameObject, Component, Transform).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine.Events;

namespace UnityEngine
{
	public class Object
	{
		[NonSerialized] internal bool destroyed;
		string objName = "";

		public string name
		{
			get { return this is Component c ? c.go.objName : objName; }
			set { if (this is Component c) c.go.objName = value; else objName = value; }
		}

		public static implicit operator bool(Object o) => !ReferenceEquals(o, null) && !o.destroyed;
		public static bool operator ==(Object a, Object b) => ReferenceEquals(a, b) || (!a && !b);
		public static bool operator !=(Object a, Object b) => !(a == b);
		public override bool Equals(object o) => o is Object x ? this == x : o == null && !this;
		public override int GetHashCode() => base.GetHashCode();
		public override string ToString() => name;

		public static void Destroy(Object obj) { if (obj) EngineHost.doomed.Add(obj); }
		public static void DestroyImmediate(Object obj) => EngineHost.DestroyNow(obj);

		public static void DontDestroyOnLoad(Object target)
		{
			var t = (target as GameObject ?? (target as Component)?.go)?.transform;
			while (t.p != null) t = t.p;
			t.go.keep = true;
		}

		public static T Instantiate<T>(T original) where T : Object
		{
			var src = original as GameObject ?? (original as Component)?.go;
			if (src == null) return (T)original.MemberwiseClone();
			var map = new Dictionary<Object, Object>(ReferenceEqualityComparer.Instance);
			var copy = CloneTree(src, map);
			copy.name = src.name + "(Clone)";
			// Every instance field not marked NonSerialized is copied, public or private, whereas
			// Unity copies only serialized fields, that is public ones or those marked
			// SerializeField.
			foreach (var pair in map)
				if (pair.Key is Component)
					for (var t = pair.Key.GetType(); t != typeof(Object); t = t.BaseType)
						foreach (var f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
							if (!f.IsDefined(typeof(NonSerializedAttribute))) f.SetValue(pair.Value, Remap(f.GetValue(pair.Key), map));
			copy.transform.localPosition = src.transform.position;
			copy.transform.localRotation = src.transform.rotation;
			copy.Refresh();
			return (T)map[original];
		}

		static GameObject CloneTree(GameObject g, Dictionary<Object, Object> map)
		{
			var c = new GameObject(g.name, false) { active = g.active };
			map[g] = c;
			foreach (var k in g.comps) c.Attach((Component)(map[k] = (Component)Activator.CreateInstance(k.GetType(), true)));
			foreach (var kid in g.transform.kids)
			{
				var kc = CloneTree(kid.go, map).transform;
				kc.p = c.transform;
				c.transform.kids.Add(kc);
			}
			return c;
		}

		static object Remap(object v, Dictionary<Object, Object> map)
		{
			switch (v)
			{
				case Object o: return map.TryGetValue(o, out var m) ? m : o;
				// Events come back as new empty objects, so no listener carries over, while Unity
				// keeps the persistent listeners set in the Inspector.
				case UnityEventBase e: return Activator.CreateInstance(e.GetType(), true);
				case Array a when a.Rank == 1:
					var na = (Array)a.Clone();
					if (!a.GetType().GetElementType().IsValueType)
						for (int i = 0; i < na.Length; i++) na.SetValue(Remap(na.GetValue(i), map), i);
					return na;
				case IList l when v.GetType().IsGenericType && v.GetType().GetGenericTypeDefinition() == typeof(List<>):
					var nl = (IList)Activator.CreateInstance(v.GetType());
					foreach (var x in l) nl.Add(Remap(x, map));
					return nl;
				default: return v;
			}
		}
	}

	public sealed class GameObject : Object
	{
		[NonSerialized] internal readonly List<Component> comps = new List<Component>();
		[NonSerialized] internal bool keep;
		internal bool active = true;

		public GameObject(string name) : this(name, true) { }

		internal GameObject(string name, bool withTransform)
		{
			this.name = name;
			EngineHost.objects.Add(this);
			// Every new object gets a RectTransform here, whereas Unity gives it a plain
			// Transform.
			if (withTransform) Attach(new RectTransform());
		}

		public Transform transform => (Transform)comps[0];
		public bool activeSelf => active;
		internal bool ActiveInHierarchy => active && !destroyed && (transform.p == null || transform.p.go.ActiveInHierarchy);

		internal IEnumerable<GameObject> Tree(bool activeOnly = false)
		{
			if (activeOnly && !active) yield break;
			yield return this;
			foreach (var k in transform.kids.ToList())
				foreach (var g in k.go.Tree(activeOnly)) yield return g;
		}

		internal void Refresh()
		{
			foreach (var b in Tree().SelectMany(g => g.comps).OfType<MonoBehaviour>().ToList()) b.Refresh();
		}

		public void SetActive(bool value)
		{
			if (active == value) return;
			active = value;
			Refresh();
		}

		internal void Attach(Component c)
		{
			c.go = this;
			comps.Add(c);
			if (c is MonoBehaviour b) EngineHost.behaviours.Add(b);
		}

		public Component AddComponent(Type componentType)
		{
			var c = (Component)Activator.CreateInstance(componentType, true);
			Attach(c);
			(c as MonoBehaviour)?.Refresh();
			return c;
		}

		public T AddComponent<T>() where T : Component => (T)AddComponent(typeof(T));

		public T GetComponent<T>()
		{
			foreach (var c in comps) if (c is T t) return t;
			return default(T);
		}

		IEnumerable<T> InChildren<T>(bool includeInactive) =>
			includeInactive ? Tree().SelectMany(g => g.comps).OfType<T>() : ActiveInHierarchy ? Tree(true).SelectMany(g => g.comps).OfType<T>() : Enumerable.Empty<T>();
		public T GetComponentInChildren<T>() => GetComponentInChildren<T>(false);
		public T GetComponentInChildren<T>(bool includeInactive) => InChildren<T>(includeInactive).FirstOrDefault();
		public T[] GetComponentsInChildren<T>() => GetComponentsInChildren<T>(false);
		public T[] GetComponentsInChildren<T>(bool includeInactive) => InChildren<T>(includeInactive).ToArray();

		/// <summary>
		/// Only an exact name matches here, while Unity's GameObject.Find also accepts a
		/// slash-separated path.
		/// </summary>
		public static GameObject Find(string name) => EngineHost.objects.FirstOrDefault(g => g.name == name && g.ActiveInHierarchy);

		public void SendMessage(string methodName, object value)
		{
			bool found = false;
			foreach (var b in comps.OfType<MonoBehaviour>().ToList()) found |= EngineHost.Send(b, methodName, value);
			if (!found) Debug.LogError("SendMessage " + methodName + " has no receiver!");
		}
	}

	public class Component : Object
	{
		[NonSerialized] internal GameObject go;
		public GameObject gameObject => go;
		public Transform transform => go.transform;
		public T GetComponent<T>() => go.GetComponent<T>();
		public T GetComponentInChildren<T>() => go.GetComponentInChildren<T>();
		public T GetComponentInChildren<T>(bool includeInactive) => go.GetComponentInChildren<T>(includeInactive);
		public T[] GetComponentsInChildren<T>() => go.GetComponentsInChildren<T>();
		public T[] GetComponentsInChildren<T>(bool includeInactive) => go.GetComponentsInChildren<T>(includeInactive);
	}

	public class Behaviour : Component
	{
		bool isEnabled = true;

		public bool enabled
		{
			get { return isEnabled; }
			set { if (isEnabled == value) return; isEnabled = value; (this as MonoBehaviour)?.Refresh(); }
		}
	}

	public class MonoBehaviour : Behaviour
	{
		[NonSerialized] internal bool awoken, started, live;

		internal void Refresh()
		{
			if (destroyed) return;
			bool active = go.ActiveInHierarchy;
			if (active && !awoken) { awoken = true; EngineHost.Send(this, "Awake"); }
			bool on = active && enabled && !destroyed;
			if (on == live) return;
			live = on;
			EngineHost.Send(this, live ? "OnEnable" : "OnDisable");
		}

		internal void Disable()
		{
			if (live) { live = false; EngineHost.Send(this, "OnDisable"); }
		}

		public Coroutine StartCoroutine(IEnumerator routine) => EngineHost.StartCoroutine(this, routine);
		public void StopCoroutine(Coroutine routine) { if (EngineHost.routines.Remove(routine)) routine.done = true; }
		public void StopCoroutine(IEnumerator routine) => EngineHost.routines.RemoveAll(c => c.owner == this && c.root == routine);
		public void Invoke(string methodName, float time) => EngineHost.invokes.Add((this, methodName, EngineHost.time + time));
	}

	public class Transform : Component
	{
		[NonSerialized] internal Transform p;
		[NonSerialized] internal readonly List<Transform> kids = new List<Transform>();
		/// <summary>
		/// localPosition is an internal field here, while Unity exposes it as a public property.
		/// </summary>
		internal Vector3 localPosition;
		public Quaternion localRotation { get; set; } = Quaternion.identity;
		public Vector3 localScale { get; set; } = new Vector3(1, 1, 1);

		public Vector3 position
		{
			// Parent scale plays no part in these positions, while in Unity a parent's scale
			// stretches its children's positions.
			get { return p == null ? localPosition : p.position + p.rotation * localPosition; }
			set { localPosition = p == null ? value : Quaternion.Inverse(p.rotation) * (value - p.position); }
		}

		public Quaternion rotation
		{
			get { return p == null ? localRotation : p.rotation * localRotation; }
			set { localRotation = p == null ? value : Quaternion.Inverse(p.rotation) * value; }
		}

		public Transform parent { get { return p; } set { SetParent(value); } }

		public void SetParent(Transform parent)
		{
			var pos = position;
			var rot = rotation;
			p?.kids.Remove(this);
			p = parent ? parent : null;
			p?.kids.Add(this);
			position = pos;
			rotation = rot;
			go.Refresh();
		}

		/// <summary>
		/// Only direct children are matched, by exact name, while Unity's Transform.Find also
		/// follows slash-separated paths.
		/// </summary>
		public Transform Find(string name) => kids.FirstOrDefault(k => k.name == name);

		public void LookAt(Vector3 worldPosition)
		{
			var d = worldPosition - position;
			if (d.magnitude > 1e-6f) rotation = Quaternion.LookRotation(d);
		}

		public Vector3 TransformDirection(Vector3 direction) => rotation * direction;
		public void Rotate(Vector3 eulers) => localRotation = localRotation * Quaternion.Euler(eulers.x, eulers.y, eulers.z);

		public void SetAsLastSibling()
		{
			if (p == null) return;
			p.kids.Remove(this);
			p.kids.Add(this);
		}
	}

	public sealed class RectTransform : Transform
	{
		public Vector2 sizeDelta { get; set; } = new Vector2(100, 100);
		public Vector2 anchoredPosition { get { return localPosition; } set { localPosition = new Vector3(value.x, value.y, localPosition.z); } }
		public Rect rect => new Rect(-sizeDelta.x / 2, -sizeDelta.y / 2, sizeDelta.x, sizeDelta.y);

		/// <summary>
		/// These offsets treat the anchors as one point and the pivot as the centre, while Unity
		/// measures them from the anchor rectangle and honours the pivot.
		/// </summary>
		public Vector2 offsetMin
		{
			get { return anchoredPosition - sizeDelta / 2; }
			set { var max = offsetMax; sizeDelta = max - value; anchoredPosition = (value + max) / 2; }
		}

		public Vector2 offsetMax
		{
			get { return anchoredPosition + sizeDelta / 2; }
			set { var min = offsetMin; sizeDelta = value - min; anchoredPosition = (min + value) / 2; }
		}
	}

	[AttributeUsage(AttributeTargets.Field)]
	public sealed class SerializeField : Attribute { }

	[AttributeUsage(AttributeTargets.Field, Inherited = true, AllowMultiple = false)]
	public abstract class PropertyAttribute : Attribute { }
}
