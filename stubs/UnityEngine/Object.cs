// Stand-in for the game engine's object model (UnityEngine.Object, GameObject, Component, Behaviour,
// MonoBehaviour): only the members the game calls, with the engine's documented behaviour.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
	[AttributeUsage(AttributeTargets.Field)] public class SerializeField : Attribute { }
	[AttributeUsage(AttributeTargets.Field)] public class HeaderAttribute : Attribute { public HeaderAttribute(string header) { } }
	[AttributeUsage(AttributeTargets.Field)] public class TooltipAttribute : Attribute { public TooltipAttribute(string tooltip) { } }
	[AttributeUsage(AttributeTargets.Field)] public class RangeAttribute : Attribute { public RangeAttribute(float min, float max) { } }
	[AttributeUsage(AttributeTargets.Field)] public class HideInInspector : Attribute { }
	[AttributeUsage(AttributeTargets.Field)] public class SpaceAttribute : Attribute { public SpaceAttribute() { } public SpaceAttribute(float height) { } }
	[AttributeUsage(AttributeTargets.Field)] public class TextAreaAttribute : Attribute { }
	[AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
	public class RequireComponent : Attribute { public RequireComponent(Type type) { } }
	[AttributeUsage(AttributeTargets.Class)] public class DisallowMultipleComponent : Attribute { }

	public enum HideFlags { None = 0, HideAndDontSave = 61 }
	public enum SendMessageOptions { RequireReceiver, DontRequireReceiver }

	public class Object
	{
		static int nextId;
		readonly int id = ++nextId;
		internal bool destroyed;
		public virtual string name { get; set; }
		public HideFlags hideFlags { get; set; }

		public int GetInstanceID() { return id; }
		public override string ToString() { return name + " (" + GetType().Name + ")"; }

		static bool IsNull(Object o) { return ReferenceEquals(o, null) || o.destroyed; }
		public static bool operator ==(Object a, Object b)
		{
			bool an = IsNull(a), bn = IsNull(b);
			if (an || bn) return an && bn;
			return ReferenceEquals(a, b);
		}
		public static bool operator !=(Object a, Object b) { return !(a == b); }
		public static implicit operator bool(Object o) { return !IsNull(o); }
		public override bool Equals(object other) { return other is Object o ? this == o : other == null && destroyed; }
		public override int GetHashCode() { return id; }

		public static void Destroy(Object obj) { Destroy(obj, 0f); }
		public static void Destroy(Object obj, float t)
		{
			if (IsNull(obj)) return;
			if (t <= 0f) Engine.destroyQueue.Add(obj);
			else Engine.timers.Add(new Engine.Timer { due = Time.time + t, action = () => DestroyImmediate(obj) });
		}
		/// <summary>
		/// A Transform passed here is removed from its GameObject's component list like any other
		/// component. Unity refuses to destroy a Transform and logs an error instead.
		/// </summary>
		public static void DestroyImmediate(Object obj)
		{
			if (IsNull(obj)) return;
			if (obj is GameObject go) go.DestroyTree();
			else if (obj is Component c) c.gameObject.RemoveComponent(c);
			else obj.destroyed = true;
		}
		public static void DontDestroyOnLoad(Object target)
		{
			GameObject go = target as GameObject ?? (target as Component)?.gameObject;
			if (go != null) go.transform.root.gameObject.dontDestroy = true;
		}

		public static T Instantiate<T>(T original) where T : Object { return (T)Cloner.Clone(original, null, null, null); }
		public static T Instantiate<T>(T original, Transform parent) where T : Object { return (T)Cloner.Clone(original, null, null, parent); }
		public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation) where T : Object { return (T)Cloner.Clone(original, position, rotation, null); }
		public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation, Transform parent) where T : Object { return (T)Cloner.Clone(original, position, rotation, parent); }
		public static Object Instantiate(Object original, Vector3 position, Quaternion rotation) { return Cloner.Clone(original, position, rotation, null); }

		public static T FindObjectOfType<T>() where T : Object { return (T)FindObjectOfType(typeof(T)); }
		public static Object FindObjectOfType(Type type) { return FindObjectsOfType(type).FirstOrDefault(); }
		public static T[] FindObjectsOfType<T>() where T : Object { return FindObjectsOfType(typeof(T)).Cast<T>().ToArray(); }
		public static Object[] FindObjectsOfType(Type type)
		{
			if (typeof(GameObject).IsAssignableFrom(type))
				return Engine.SceneObjects().Where(g => g.activeInHierarchy).ToArray();
			return Engine.SceneObjects().Where(g => g.activeInHierarchy)
				.SelectMany(g => g.components).Where(c => type.IsInstanceOfType(c)).ToArray();
		}
	}

	public sealed class GameObject : Object
	{
		internal readonly List<Component> components = new List<Component>();
		internal bool activeSelfField = true, dontDestroy, isPrefab, awoken;
		public Transform transform { get; private set; }
		public string tag { get; set; } = "Untagged";
		public int layer { get; set; }

		public GameObject() : this("New Game Object") { }
		public GameObject(string name) : this(name, false) { }
		public GameObject(string name, params Type[] components) : this(name, false)
		{
			foreach (Type t in components) AddComponent(t);
		}
		internal GameObject(string name, bool prefab)
		{
			this.name = name;
			isPrefab = prefab;
			transform = new Transform();
			Attach(transform);
			if (!prefab) Engine.roots.Add(this);
		}

		public GameObject gameObject { get { return this; } }
		public bool activeSelf { get { return activeSelfField; } }
		public bool activeInHierarchy
		{
			get
			{
				if (destroyed || !activeSelfField || isPrefab) return false;
				Transform p = transform.parent;
				return p == null ? Engine.roots.Contains(this) : p.gameObject.activeInHierarchy;
			}
		}
		public bool inScene { get { return !isPrefab && !destroyed; } }

		public void SetActive(bool value)
		{
			if (activeSelfField == value) return;
			bool was = activeInHierarchy;
			activeSelfField = value;
			if (!was && activeInHierarchy) Engine.Activate(this);
			if (was && !activeInHierarchy) Engine.Deactivate(this);
		}
		/// <summary>
		/// This is a plain string comparison, so an unknown tag just gives false in this stub.
		/// Unity logs an error when the tag is not defined in its tag list.
		/// </summary>
		public bool CompareTag(string t) { return tag == t; }

		void Attach(Component c)
		{
			c.gameObject = this;
			components.Add(c);
		}
		public T AddComponent<T>() where T : Component { return (T)AddComponent(typeof(T)); }
		public Component AddComponent(Type type)
		{
			if (typeof(Transform).IsAssignableFrom(type)) return ReplaceTransform(type);
			Component c = (Component)Activator.CreateInstance(type, true);
			Attach(c);
			if (activeInHierarchy) Engine.Awaken(c);
			return c;
		}
		internal Component AddComponentSilently(Type type)
		{
			Component c = (Component)Activator.CreateInstance(type, true);
			Attach(c);
			return c;
		}
		internal Component ReplaceTransform(Type type)
		{
			if (transform.GetType() == type) return transform;
			Transform old = transform;
			components.Remove(old);
			transform = (Transform)Activator.CreateInstance(type, true);
			transform.gameObject = this;
			components.Insert(0, transform);
			transform.parentField = old.parentField;
			if (old.parentField != null) old.parentField.children[old.parentField.children.IndexOf(old)] = transform;
			transform.children.AddRange(old.children);
			foreach (Transform child in old.children) child.parentField = transform;
			transform.localPosition = old.localPosition;
			transform.localRotation = old.localRotation;
			transform.localScale = old.localScale;
			return transform;
		}
		internal void RemoveComponent(Component c)
		{
			c.destroyed = true;
			components.Remove(c);
			Engine.StopCoroutines(c);
		}

		public T GetComponent<T>() { return (T)(object)GetComponent(typeof(T)); }
		public Component GetComponent(Type type) { return destroyed ? null : components.FirstOrDefault(c => type.IsInstanceOfType(c)); }
		public Component GetComponent(string type) { return components.FirstOrDefault(c => c.GetType().Name == type); }
		public T[] GetComponents<T>() { return components.OfType<T>().ToArray(); }
		public T GetComponentInChildren<T>() { return GetComponentInChildren<T>(false); }
		public T GetComponentInChildren<T>(bool includeInactive) { return GetComponentsInChildren<T>(includeInactive).FirstOrDefault(); }
		public T[] GetComponentsInChildren<T>() { return GetComponentsInChildren<T>(false); }
		public T[] GetComponentsInChildren<T>(bool includeInactive)
		{
			var list = new List<T>();
			Collect(this, includeInactive, list);
			return list.ToArray();
		}
		static void Collect<T>(GameObject g, bool includeInactive, List<T> list)
		{
			if (!includeInactive && !g.activeSelfField) return;
			list.AddRange(g.components.OfType<T>());
			foreach (Transform child in g.transform.children) Collect(child.gameObject, includeInactive, list);
		}
		/// <summary>
		/// The walk up the parents checks every object, including inactive ones, in this stub.
		/// Unity's parameterless GetComponentInParent returns only components on active
		/// GameObjects.
		/// </summary>
		public T GetComponentInParent<T>()
		{
			for (Transform t = transform; t != null; t = t.parent)
			{
				T c = t.gameObject.GetComponent<T>();
				if (c != null) return c;
			}
			return default(T);
		}

		public void SendMessage(string methodName) { SendMessage(methodName, null, SendMessageOptions.RequireReceiver); }
		public void SendMessage(string methodName, object value) { SendMessage(methodName, value, SendMessageOptions.RequireReceiver); }
		/// <summary>
		/// The message goes to every MonoBehaviour on the object even when the object is inactive.
		/// Unity does not send messages to inactive objects.
		/// </summary>
		public void SendMessage(string methodName, object value, SendMessageOptions options)
		{
			bool found = false;
			foreach (MonoBehaviour m in components.OfType<MonoBehaviour>().ToList())
				found |= Messages.Send(m, methodName, value);
			if (!found && options == SendMessageOptions.RequireReceiver)
				Debug.LogError("SendMessage " + methodName + " has no receiver!");
		}

		public static GameObject Find(string name)
		{
			string[] path = name.Trim('/').Split('/');
			foreach (GameObject root in Engine.SceneObjects().Where(g => g.activeInHierarchy && g.name == path[path.Length - 1]))
			{
				Transform t = root.transform;
				bool ok = true;
				for (int i = path.Length - 2; i >= 0 && ok; i--)
				{
					t = t.parent;
					ok = t != null && t.name == path[i];
				}
				if (ok && (!name.StartsWith("/") || t.parent == null)) return root;
			}
			return null;
		}
		public static GameObject FindWithTag(string tag) { return FindGameObjectWithTag(tag); }
		public static GameObject FindGameObjectWithTag(string tag) { return FindGameObjectsWithTag(tag).FirstOrDefault(); }
		/// <summary>
		/// An unknown tag yields an empty array in this stub. Unity throws a UnityException when
		/// the tag is not defined.
		/// </summary>
		public static GameObject[] FindGameObjectsWithTag(string tag)
		{
			return Engine.SceneObjects().Where(g => g.activeInHierarchy && g.tag == tag).ToArray();
		}

		internal void DestroyTree()
		{
			foreach (Transform child in transform.children.ToList()) child.gameObject.DestroyTree();
			foreach (Component c in components) { c.destroyed = true; Engine.StopCoroutines(c); }
			destroyed = true;
			Engine.roots.Remove(this);
			if (transform.parentField != null) transform.parentField.children.Remove(transform);
		}
	}

	public class Component : Object
	{
		public GameObject gameObject { get; internal set; }
		public Transform transform { get { return gameObject.transform; } }
		public override string name { get { return gameObject.name; } set { gameObject.name = value; } }
		public string tag { get { return gameObject.tag; } set { gameObject.tag = value; } }
		public bool CompareTag(string t) { return gameObject.tag == t; }
		public T GetComponent<T>() { return gameObject.GetComponent<T>(); }
		public Component GetComponent(Type type) { return gameObject.GetComponent(type); }
		public Component GetComponent(string type) { return gameObject.GetComponent(type); }
		public T[] GetComponents<T>() { return gameObject.GetComponents<T>(); }
		public T GetComponentInChildren<T>() { return gameObject.GetComponentInChildren<T>(); }
		public T GetComponentInChildren<T>(bool includeInactive) { return gameObject.GetComponentInChildren<T>(includeInactive); }
		public T[] GetComponentsInChildren<T>() { return gameObject.GetComponentsInChildren<T>(); }
		public T[] GetComponentsInChildren<T>(bool includeInactive) { return gameObject.GetComponentsInChildren<T>(includeInactive); }
		public T GetComponentInParent<T>() { return gameObject.GetComponentInParent<T>(); }
		public void SendMessage(string methodName) { gameObject.SendMessage(methodName); }
		public void SendMessage(string methodName, object value) { gameObject.SendMessage(methodName, value); }
		public void SendMessage(string methodName, object value, SendMessageOptions options) { gameObject.SendMessage(methodName, value, options); }
	}

	public class Behaviour : Component
	{
		[SerializeField] bool m_Enabled = true;
		public bool enabled { get { return m_Enabled; } set { m_Enabled = value; if (value && isActiveAndEnabled) Engine.Awaken(this); } }
		public bool isActiveAndEnabled { get { return m_Enabled && !destroyed && gameObject.activeInHierarchy; } }
	}

	public class MonoBehaviour : Behaviour
	{
		internal bool awoken, started;

		public Coroutine StartCoroutine(IEnumerator routine) { return Engine.StartCoroutine(this, routine); }
		public Coroutine StartCoroutine(string methodName)
		{
			return StartCoroutine((IEnumerator)Messages.Find(GetType(), methodName).Invoke(this, null));
		}
		public void StopCoroutine(Coroutine routine) { if (routine != null) routine.stopped = true; }
		public void StopCoroutine(IEnumerator routine) { Engine.StopCoroutine(this, routine); }
		public void StopAllCoroutines() { Engine.StopCoroutines(this); }

		/// <summary>
		/// If the named method does not exist, Messages.Send returns false and nothing is reported
		/// when the timer fires. Unity logs an error that the method could not be called.
		/// </summary>
		public void Invoke(string methodName, float time)
		{
			Engine.timers.Add(new Engine.Timer { due = Time.time + time, owner = this, method = methodName, action = () => Messages.Send(this, methodName, null) });
		}
		public void InvokeRepeating(string methodName, float time, float repeatRate)
		{
			Engine.timers.Add(new Engine.Timer { due = Time.time + time, repeat = repeatRate, owner = this, method = methodName, action = () => Messages.Send(this, methodName, null) });
		}
		public void CancelInvoke() { Engine.timers.RemoveAll(t => t.owner == (object)this); }
		public void CancelInvoke(string methodName) { Engine.timers.RemoveAll(t => t.owner == (object)this && t.method == methodName); }
		public bool IsInvoking(string methodName) { return Engine.timers.Any(t => t.owner == (object)this && t.method == methodName); }
		public static void print(object message) { Debug.Log(message); }
	}

	/// <summary>Finds and calls the engine's named messages by reflection, on the most derived type first.</summary>
	internal static class Messages
	{
		static readonly Dictionary<(Type, string), MethodInfo> cache = new Dictionary<(Type, string), MethodInfo>();
		public static MethodInfo Find(Type type, string name)
		{
			if (cache.TryGetValue((type, name), out MethodInfo m)) return m;
			for (Type t = type; t != null && m == null; t = t.BaseType)
				m = t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)
					.FirstOrDefault(x => x.Name == name && x.GetParameters().Length <= 1);
			return cache[(type, name)] = m;
		}
		public static bool Send(MonoBehaviour target, string name, object arg)
		{
			if (target == null) return false;
			MethodInfo m = Find(target.GetType(), name);
			if (m == null) return false;
			object[] args = m.GetParameters().Length == 0 ? null : new[] { arg };
			object result;
			try { result = m.Invoke(target, args); }
			catch (TargetInvocationException e) { Debug.LogException(e.InnerException); return true; }
			if (result is IEnumerator routine) target.StartCoroutine(routine);
			return true;
		}
	}
}
