// Stand-in for the game engine's object model (UnityEngine.Object, GameObject, Component,
// Behaviour, MonoBehaviour, Transform) and the scene it keeps. No engine can be had here; the host
// program runs the frame loop over what Engine holds.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine {
	public class Object {
		string objectName = "";
		internal bool destroyed;

		public virtual string name { get { return objectName; } set { objectName = value; } }

		static bool IsNull(Object o) { return ReferenceEquals(o, null) || o.destroyed; }
		public static bool operator ==(Object a, Object b) {
			bool an = IsNull(a), bn = IsNull(b);
			return (an || bn) ? an && bn : ReferenceEquals(a, b);
		}
		public static bool operator !=(Object a, Object b) { return !(a == b); }
		public static implicit operator bool(Object o) { return !IsNull(o); }
		public override bool Equals(object o) { return ReferenceEquals(this, o); }
		public override int GetHashCode() { return base.GetHashCode(); }
		public override string ToString() { return name + " (" + GetType().Name + ")"; }

		/// <summary>Takes effect at the end of the frame, as in the engine.</summary>
		public static void Destroy(Object obj) {
			if (!IsNull(obj) && !Engine.destroyQueue.Contains(obj)) {
				Engine.destroyQueue.Add(obj);
			}
		}

		public static void DontDestroyOnLoad(Object obj) {
			GameObject go = obj as GameObject ?? (obj as Component).gameObject;
			go.keepOnLoad = true;
		}

		public static Object Instantiate(Object original, Vector3 position, Quaternion rotation) {
			Object copy = Instantiate(original);
			GameObject go = copy as GameObject ?? (copy as Component).gameObject;
			go.transform.position = position;
			go.transform.rotation = rotation;
			return copy;
		}

		/// <summary>
		/// Copies a GameObject hierarchy with its components; references inside the hierarchy
		/// (fields, arrays, lists, delegates) are pointed at the copies.
		/// </summary>
		public static Object Instantiate(Object original) {
			Component asComponent = original as Component;
			GameObject source = asComponent != null ? asComponent.gameObject : (GameObject)original;
			Dictionary<Object, Object> map = new Dictionary<Object, Object>();
			// Every copy here keeps its source's name, while Unity adds "(Clone)" to the name of
			// the root it instantiates.
			GameObject copy = CloneTree(source, null, map);
			foreach (Object made in map.Values) {
				if (made is Component) {
					RemapFields(made, map);
				}
			}
			Engine.Register(copy);
			Engine.AwakeTree(copy);
			return asComponent != null ? map[asComponent] : copy;
		}

		static GameObject CloneTree(GameObject source, Transform parent, Dictionary<Object, Object> map) {
			GameObject copy = new GameObject(source.name, true);
			copy.tag = source.tag;
			copy.layer = source.layer;
			copy.activeSelf = source.activeSelf;
			map[source] = copy;
			map[source.transform] = copy.transform;
			copy.transform.localPosition = source.transform.localPosition;
			copy.transform.rotation = source.transform.rotation;
			copy.transform.localScale = source.transform.localScale;
			if (parent != null) {
				copy.transform.SetParentLocal(parent);
			}
			foreach (Component c in source.components) {
				if (c is Transform) continue;
				Component cc = (Component)c.MemberwiseClone();
				cc.gameObject = copy;
				cc.OnCloned();
				copy.components.Add(cc);
				map[c] = cc;
			}
			foreach (Transform child in source.transform) {
				CloneTree(child.gameObject, copy.transform, map);
			}
			return copy;
		}

		static void RemapFields(object target, Dictionary<Object, Object> map) {
			for (Type t = target.GetType(); t != null && t != typeof(Object); t = t.BaseType) {
				foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)) {
					if (f.FieldType.IsValueType || f.FieldType == typeof(string)) continue;
					object v = f.GetValue(target);
					object r = Remap(v, map, true);
					if (!ReferenceEquals(v, r)) f.SetValue(target, r);
				}
			}
		}

		static object Remap(object v, Dictionary<Object, Object> map, bool deep) {
			if (v == null) return null;
			Object o = v as Object;
			if (!ReferenceEquals(o, null)) {
				Object r;
				return map.TryGetValue(o, out r) ? r : o;
			}
			Delegate d = v as Delegate;
			if (d != null) {
				Object owner = d.Target as Object;
				Object r;
				return (!ReferenceEquals(owner, null) && map.TryGetValue(owner, out r)) ? Delegate.CreateDelegate(d.GetType(), r, d.Method) : d;
			}
			Array arr = v as Array;
			if (arr != null) {
				Array copy = (Array)arr.Clone();
				for (int i = 0; i < copy.Length; i++) copy.SetValue(Remap(copy.GetValue(i), map, deep), i);
				return copy;
			}
			Type type = v.GetType();
			if (v is IList && type.IsGenericType) {
				IList copy = (IList)Activator.CreateInstance(type);
				foreach (object item in (IList)v) copy.Add(Remap(item, map, deep));
				return copy;
			}
			if (deep && type.IsClass && !(v is IEnumerable) && type.Namespace != "System" && !type.FullName.StartsWith("System.")) {
				// A plain data object held by a component (an NGUI EventDelegate, say) is copied too.
				object copy = typeof(object).GetMethod("MemberwiseClone", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(v, null);
				foreach (FieldInfo f in type.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic)) {
					if (!f.FieldType.IsValueType && f.FieldType != typeof(string)) f.SetValue(copy, Remap(f.GetValue(copy), map, false));
				}
				return copy;
			}
			return v;
		}
	}

	public sealed class GameObject : Object {
		internal readonly List<Component> components = new List<Component>();
		internal bool keepOnLoad;
		internal bool isAsset;
		public string tag = "Untagged";
		public int layer;
		public bool activeSelf { get; internal set; }
		public Transform transform { get; private set; }

		public GameObject() : this("New Game Object") { }
		public GameObject(string name) : this(name, false) {
			Engine.Register(this);
		}
		internal GameObject(string name, bool unregistered) {
			this.name = name;
			activeSelf = true;
			transform = new Transform();
			transform.gameObject = this;
			components.Add(transform);
		}

		public GameObject gameObject { get { return this; } }
		public bool activeInHierarchy {
			get { return activeSelf && (transform.parent == null || transform.parent.gameObject.activeInHierarchy); }
		}
		public Rigidbody rigidbody { get { return GetComponent<Rigidbody>(); } }

		/// <summary>
		/// Only Awake is run here. Unity also calls OnEnable or OnDisable when an object's active
		/// state changes, and this stub calls neither.
		/// </summary>
		public void SetActive(bool value) {
			activeSelf = value;
			if (value && activeInHierarchy) Engine.AwakeTree(this);
		}

		/// <summary>
		/// Unity logs an error when the tag is not defined, while this stub only compares the
		/// strings.
		/// </summary>
		public bool CompareTag(string t) { return tag == t; }

		public T AddComponent<T>() where T : Component, new() {
			T c = new T();
			c.gameObject = this;
			components.Add(c);
			MonoBehaviour mb = c as MonoBehaviour;
			if (mb != null && !isAsset) {
				Engine.behaviours.Add(mb);
				if (activeInHierarchy && !Engine.building) Engine.Awake(mb);
			}
			return c;
		}

		public T GetComponent<T>() where T : class {
			foreach (Component c in components) {
				if (!c.destroyed && c is T) return c as T;
			}
			return null;
		}

		public T[] GetComponents<T>() where T : class {
			List<T> found = new List<T>();
			foreach (Component c in components) {
				if (!c.destroyed && c is T) found.Add(c as T);
			}
			return found.ToArray();
		}

		public T[] GetComponentsInChildren<T>(bool includeInactive = false) where T : class {
			List<T> found = new List<T>();
			Collect(this, found, includeInactive);
			return found.ToArray();
		}

		static void Collect<T>(GameObject go, List<T> found, bool includeInactive) where T : class {
			if (!includeInactive && !go.activeInHierarchy) return;
			found.AddRange(go.GetComponents<T>());
			foreach (Transform child in go.transform) Collect(child.gameObject, found, includeInactive);
		}

		/// <summary>Calls the method of that name on every component that has one, as the engine does.</summary>
		public void SendMessage(string methodName, object value = null) {
			foreach (Component c in components.ToArray()) {
				// A component without the method is skipped silently. Unity by default logs an
				// error when no component receives the message.
				if (!c.destroyed) Engine.Call(c, methodName, value);
			}
		}

		/// <summary>
		/// Only exact names match here. Unity treats a name containing '/' as a path through the
		/// hierarchy.
		/// </summary>
		public static GameObject Find(string name) {
			foreach (GameObject go in Engine.objects) {
				if (go.name == name && go.activeInHierarchy) return go;
			}
			return null;
		}

		/// <summary>
		/// A tag that is not defined gives an empty array in this stub, while Unity throws.
		/// </summary>
		public static GameObject[] FindGameObjectsWithTag(string tag) {
			List<GameObject> found = new List<GameObject>();
			foreach (GameObject go in Engine.objects) {
				if (go.tag == tag && go.activeInHierarchy) found.Add(go);
			}
			return found.ToArray();
		}
	}

	public class Component : Object {
		public GameObject gameObject { get; internal set; }
		public Transform transform { get { return gameObject.transform; } }
		public override string name { get { return gameObject.name; } set { gameObject.name = value; } }
		public string tag { get { return gameObject.tag; } set { gameObject.tag = value; } }
		public bool CompareTag(string t) { return gameObject.CompareTag(t); }
		public Rigidbody rigidbody { get { return GetComponent<Rigidbody>(); } }
		public Renderer renderer { get { return GetComponent<Renderer>(); } }
		public Collider collider { get { return GetComponent<Collider>(); } }
		public Camera camera { get { return GetComponent<Camera>(); } }
		public T GetComponent<T>() where T : class { return gameObject.GetComponent<T>(); }
		public T[] GetComponents<T>() where T : class { return gameObject.GetComponents<T>(); }
		public T[] GetComponentsInChildren<T>(bool includeInactive = false) where T : class { return gameObject.GetComponentsInChildren<T>(includeInactive); }
		public void SendMessage(string methodName, object value = null) { gameObject.SendMessage(methodName, value); }
		internal virtual void OnCloned() { }
	}

	public class Behaviour : Component {
		/// <summary>
		/// This is a plain field, so changing it calls nothing. In Unity, setting enabled calls
		/// OnEnable or OnDisable.
		/// </summary>
		public bool enabled = true;
	}

	public class MonoBehaviour : Behaviour {
		internal bool awoken, started;

		internal override void OnCloned() { awoken = started = false; }

		public void InvokeRepeating(string methodName, float time, float repeatRate) {
			Engine.invokes.Add(new Engine.PendingInvoke { target = this, method = methodName, due = Time.time + time, rate = repeatRate });
		}

		public void CancelInvoke(string methodName) {
			Engine.invokes.RemoveAll(i => i.target == this && i.method == methodName);
		}
	}

	/// <summary>World position = parent's position + localPosition; rotation and scale are kept, not composed.</summary>
	public class Transform : Component, IEnumerable {
		readonly List<Transform> children = new List<Transform>();
		Transform parentTransform;
		public Vector3 localPosition;
		public Quaternion rotation = Quaternion.identity;
		public Vector3 localScale = Vector3.one;

		public Vector3 position {
			get { return parentTransform == null ? localPosition : parentTransform.position + localPosition; }
			set { localPosition = parentTransform == null ? value : value - parentTransform.position; }
		}

		/// <summary>Setting the parent keeps the world position, as in the engine.</summary>
		public Transform parent {
			get { return parentTransform; }
			set {
				Vector3 world = position;
				SetParentLocal(value);
				position = world;
			}
		}

		internal void SetParentLocal(Transform value) {
			if (parentTransform != null) parentTransform.children.Remove(this);
			parentTransform = value;
			if (value != null) value.children.Add(this);
		}

		public int childCount { get { return children.Count; } }
		public Transform GetChild(int index) { return children[index]; }

		/// <summary>
		/// Only direct children are matched by exact name. Unity follows a name containing '/' as a
		/// path.
		/// </summary>
		public Transform Find(string childName) {
			foreach (Transform child in children) {
				if (child.name == childName) return child;
			}
			return null;
		}

		public IEnumerator GetEnumerator() { return children.ToArray().GetEnumerator(); }
	}

	/// <summary>What the stand-in engine keeps of the scene; the host's frame loop runs over it.</summary>
	public static class Engine {
		public class PendingInvoke {
			public MonoBehaviour target;
			public string method;
			public float due, rate;
		}

		public static readonly List<GameObject> objects = new List<GameObject>();
		public static readonly List<MonoBehaviour> behaviours = new List<MonoBehaviour>();
		public static readonly List<PendingInvoke> invokes = new List<PendingInvoke>();
		public static readonly List<Object> destroyQueue = new List<Object>();
		/// <summary>While the host builds a scene, Awake waits until it is whole.</summary>
		public static bool building;
		/// <summary>While the host makes prefabs, new objects are assets: not in the scene.</summary>
		public static bool makingAssets;

		static readonly Dictionary<string, MethodInfo> methods = new Dictionary<string, MethodInfo>();

		internal static void Register(GameObject go) {
			if (makingAssets) {
				go.isAsset = true;
				return;
			}
			objects.Add(go);
			foreach (Component c in go.components) {
				if (c is MonoBehaviour) behaviours.Add((MonoBehaviour)c);
			}
			foreach (Transform child in go.transform) Register(child.gameObject);
		}

		public static void AwakeTree(GameObject go) {
			if (building || go.isAsset || !go.activeInHierarchy) return;
			foreach (Component c in go.components.ToArray()) {
				if (c is MonoBehaviour) Awake((MonoBehaviour)c);
			}
			foreach (Transform child in go.transform) AwakeTree(child.gameObject);
		}

		internal static void Awake(MonoBehaviour mb) {
			if (!mb.awoken && !mb.destroyed) {
				mb.awoken = true;
				Call(mb, "Awake");
			}
		}

		public static bool IsStarted(MonoBehaviour mb) { return mb.started; }

		public static void Start(MonoBehaviour mb) {
			mb.started = true;
			Call(mb, "Start");
		}

		/// <summary>Calls a message method by name, public or not, with no argument or one.</summary>
		public static bool Call(object target, string methodName, object value = null) {
			Type type = target.GetType();
			string key = type.FullName + "." + methodName;
			MethodInfo m;
			if (!methods.TryGetValue(key, out m)) {
				for (Type t = type; m == null && t != null; t = t.BaseType) {
					foreach (MethodInfo candidate in t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)) {
						if (candidate.Name == methodName && candidate.GetParameters().Length <= 1) { m = candidate; break; }
					}
				}
				methods[key] = m;
			}
			if (m == null) return false;
			ParameterInfo[] ps = m.GetParameters();
			if (ps.Length == 0) {
				m.Invoke(target, null);
			} else {
				object arg = value;
				if (arg == null && ps[0].HasDefaultValue) arg = ps[0].DefaultValue;
				else if (arg is string && ps[0].ParameterType != typeof(string)) arg = Convert.ChangeType(arg, ps[0].ParameterType, System.Globalization.CultureInfo.InvariantCulture);
				m.Invoke(target, new object[] { arg });
			}
			return true;
		}

		/// <summary>The end of the frame: what Destroy asked for goes.</summary>
		public static void FlushDestroyed() {
			while (destroyQueue.Count > 0) {
				Object obj = destroyQueue[0];
				destroyQueue.RemoveAt(0);
				GameObject go = obj as GameObject;
				if (go != null) {
					go.transform.SetParentLocal(null);
					Remove(go);
				} else if (!obj.destroyed) {
					Component c = (Component)obj;
					c.destroyed = true;
					c.gameObject.components.Remove(c);
					behaviours.Remove(c as MonoBehaviour);
					invokes.RemoveAll(i => i.target == c);
				}
			}
		}

		static void Remove(GameObject go) {
			go.destroyed = true;
			objects.Remove(go);
			foreach (Component c in go.components) {
				c.destroyed = true;
				MonoBehaviour mb = c as MonoBehaviour;
				if (mb != null) {
					behaviours.Remove(mb);
					invokes.RemoveAll(i => i.target == mb);
				}
			}
			foreach (Transform child in go.transform) Remove(child.gameObject);
		}

		/// <summary>A scene load: everything but what DontDestroyOnLoad kept (with its children) goes.</summary>
		public static void UnloadScene() {
			foreach (GameObject go in objects.ToArray()) {
				if (go.transform.parent == null && !go.keepOnLoad) Object.Destroy(go);
			}
			FlushDestroyed();
		}
	}
}
