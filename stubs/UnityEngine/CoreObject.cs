// Stands in for Unity's object model: Object, GameObject, Component, Behaviour, MonoBehaviour, Transform.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
	public class Object
	{
		static int nextId = 1;
		internal int id = nextId++;
		internal bool destroyed;
		string objectName = "";

		public virtual string name {
			get { return objectName; }
			set { objectName = value; }
		}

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

		public override bool Equals(object o) { return o is Object ? this == (Object)o : (o == null && destroyed); }

		public override int GetHashCode() { return id; }

		public static Object Instantiate(Object original)
		{
			return Host.Clone(original, null, null);
		}

		public static Object Instantiate(Object original, Vector3 position, Quaternion rotation)
		{
			return Host.Clone(original, position, rotation);
		}

		public static void Destroy(Object obj) { Destroy(obj, 0f); }

		public static void Destroy(Object obj, float t)
		{
			if (!IsNull(obj)) Host.QueueDestroy(obj, t);
		}

		public static void DestroyImmediate(Object obj)
		{
			if (!IsNull(obj)) Host.DestroyNow(obj);
		}

		public static void DontDestroyOnLoad(Object obj)
		{
			GameObject go = obj as GameObject;
			if (go == null && obj is Component) go = ((Component)obj).gameObject;
			if (go != null) go.transform.root.gameObject.keepOnLoad = true;
		}

		public static Object FindObjectOfType(Type type)
		{
			foreach (Component c in Host.LiveComponents())
				if (type.IsInstanceOfType(c) && c.gameObject.activeInHierarchy) return c;
			return null;
		}

		public static T FindObjectOfType<T>() where T : Object { return (T)FindObjectOfType(typeof(T)); }

	}

	public class GameObject : Object
	{
		internal List<Component> components = new List<Component>();
		internal bool selfActive = true;
		internal bool keepOnLoad;
		internal bool isPrefab;
		public string tag = "Untagged";
		public int layer;
		public Transform transform;

		public GameObject() : this("New Game Object", false) { }

		public GameObject(string name) : this(name, false) { }

		public GameObject(string name, params Type[] types) : this(name, false)
		{
			foreach (Type t in types) AddComponent(t);
		}

		internal GameObject(string name, bool prefab)
		{
			this.name = name;
			isPrefab = prefab;
			transform = new Transform();
			transform.gameObject = this;
			components.Add(transform);
			if (!prefab) Host.roots.Add(transform);
		}

		public GameObject gameObject { get { return this; } }

		public Renderer renderer { get { return GetComponent<Renderer>(); } }

		public Collider collider { get { return GetComponent<Collider>(); } }

		public Rigidbody rigidbody { get { return GetComponent<Rigidbody>(); } }

		public ParticleSystem particleSystem { get { return GetComponent<ParticleSystem>(); } }

		public bool activeSelf { get { return selfActive; } }

		public bool activeInHierarchy {
			get {
				if (destroyed || !selfActive) return false;
				Transform p = transform.parent;
				return p == null ? !isPrefab : p.gameObject.activeInHierarchy;
			}
		}

		public void SetActive(bool value)
		{
			if (selfActive == value) return;
			bool before = activeInHierarchy;
			selfActive = value;
			Host.ActivityChanged(this, before);
		}

		public T AddComponent<T>() where T : Component { return (T)AddComponent(typeof(T)); }

		public Component AddComponent(Type type)
		{
			foreach (object a in type.GetCustomAttributes(typeof(RequireComponent), true)) {
				RequireComponent r = (RequireComponent)a;
				foreach (Type need in new Type[] { r.m_Type0, r.m_Type1, r.m_Type2 })
					if (need != null && GetComponent(need) == null) AddComponent(need);
			}
			Component c = (Component)Activator.CreateInstance(type);
			c.gameObject = this;
			components.Add(c);
			Host.Register(c);
			return c;
		}

		internal Component Find(Type type)
		{
			foreach (Component c in components)
				if (!c.destroyed && type.IsInstanceOfType(c)) return c;
			return null;
		}

		public T GetComponent<T>() where T : Component { return (T)GetComponent(typeof(T)); }

		public Component GetComponent(Type type)
		{
			Component c = Find(type);
			// Unity's GetComponent returns null for a missing component, but here a missing
			// component whose type the host treats as a placeholder type is added on the spot and
			// returned.
			if (c == null && !destroyed && Host.IsPlaceholderType(type)) c = AddComponent(type);
			return c;
		}

		public T[] GetComponents<T>() where T : Component
		{
			List<T> list = new List<T>();
			foreach (Component c in components) if (!c.destroyed && c is T) list.Add((T)c);
			return list.ToArray();
		}

		public T GetComponentInChildren<T>() where T : Component
		{
			T[] all = GetComponentsInChildren<T>(false);
			return all.Length > 0 ? all[0] : null;
		}

		public T[] GetComponentsInChildren<T>() where T : Component { return GetComponentsInChildren<T>(false); }

		public T[] GetComponentsInChildren<T>(bool includeInactive) where T : Component
		{
			List<T> list = new List<T>();
			Collect(transform, includeInactive, list);
			return list.ToArray();
		}

		static void Collect<T>(Transform t, bool includeInactive, List<T> list) where T : Component
		{
			if (!includeInactive && !t.gameObject.activeInHierarchy) return;
			foreach (Component c in t.gameObject.components) if (!c.destroyed && c is T) list.Add((T)c);
			foreach (Transform child in t.children.ToArray()) Collect(child, includeInactive, list);
		}

		public T GetComponentInParent<T>() where T : Component
		{
			for (Transform t = transform; t != null; t = t.parent) {
				Component c = t.gameObject.Find(typeof(T));
				if (c != null) return (T)c;
			}
			return null;
		}

		public void SendMessage(string methodName) { SendMessage(methodName, null, SendMessageOptions.RequireReceiver); }

		public void SendMessage(string methodName, object value) { SendMessage(methodName, value, SendMessageOptions.RequireReceiver); }

		public void SendMessage(string methodName, SendMessageOptions options) { SendMessage(methodName, null, options); }

		public void SendMessage(string methodName, object value, SendMessageOptions options)
		{
			if (!Host.Deliver(this, methodName, value) && options == SendMessageOptions.RequireReceiver)
				Debug.LogError("SendMessage " + methodName + " has no receiver!");
		}

		public static GameObject Find(string name)
		{
			if (name.StartsWith("/")) name = name.Substring(1);
			if (name.IndexOf('/') < 0) {
				GameObject inactive = null;
				foreach (Transform t in Host.AllTransforms()) {
					if (t.gameObject.name != name) continue;
					if (t.gameObject.activeInHierarchy) return t.gameObject;
					if (inactive == null) inactive = t.gameObject;
				}
				// Unity's GameObject.Find returns only active objects, and null when none matches.
				// Here an inactive match is used when no active one exists, and a miss creates a
				// placeholder object with that name.
				return inactive != null ? inactive : Host.Placeholder(null, name);
			}
			string first = name.Substring(0, name.IndexOf('/'));
			string rest = name.Substring(name.IndexOf('/') + 1);
			foreach (Transform root in Host.roots.ToArray())
				if (root.gameObject.name == first && !root.gameObject.destroyed) return root.Find(rest).gameObject;
			// A missing root or missing path step in the slash form also gives placeholder objects
			// here, where Unity would return null.
			return Host.Placeholder(null, first).transform.Find(rest).gameObject;
		}

		/// <summary>
		/// Unity returns null when no active object has the tag. This stub falls back to the first
		/// inactive match, then to a new placeholder object carrying the tag.
		/// </summary>
		public static GameObject FindWithTag(string tag)
		{
			GameObject inactive = null;
			foreach (Transform t in Host.AllTransforms()) {
				if (t.gameObject.tag != tag) continue;
				if (t.gameObject.activeInHierarchy) return t.gameObject;
				if (inactive == null) inactive = t.gameObject;
			}
			if (inactive != null) return inactive;
			GameObject go = Host.Placeholder(null, tag);
			go.tag = tag;
			return go;
		}

	}


	public class Component : Object
	{
		internal GameObject owner;

		public GameObject gameObject {
			get { return owner; }
			internal set { owner = value; }
		}

		public Transform transform { get { return owner.transform; } }

		public override string name {
			get { return owner == null ? base.name : owner.name; }
			set { if (owner == null) base.name = value; else owner.name = value; }
		}

		public string tag {
			get { return owner.tag; }
			set { owner.tag = value; }
		}


		public Renderer renderer { get { return owner.GetComponent<Renderer>(); } }

		public Collider collider { get { return owner.GetComponent<Collider>(); } }

		public Rigidbody rigidbody { get { return owner.GetComponent<Rigidbody>(); } }

		public ParticleSystem particleSystem { get { return owner.GetComponent<ParticleSystem>(); } }

		public T GetComponent<T>() where T : Component { return owner.GetComponent<T>(); }

		public Component GetComponent(Type type) { return owner.GetComponent(type); }

		public T[] GetComponents<T>() where T : Component { return owner.GetComponents<T>(); }

		public T GetComponentInChildren<T>() where T : Component { return owner.GetComponentInChildren<T>(); }

		public T[] GetComponentsInChildren<T>() where T : Component { return owner.GetComponentsInChildren<T>(false); }

		public T[] GetComponentsInChildren<T>(bool includeInactive) where T : Component { return owner.GetComponentsInChildren<T>(includeInactive); }

		public T GetComponentInParent<T>() where T : Component { return owner.GetComponentInParent<T>(); }

		public void SendMessage(string methodName) { owner.SendMessage(methodName); }

		public void SendMessage(string methodName, object value) { owner.SendMessage(methodName, value); }

		public void SendMessage(string methodName, object value, SendMessageOptions options) { owner.SendMessage(methodName, value, options); }

	}

	public class Behaviour : Component
	{
		internal bool isEnabled = true;

		public bool enabled {
			get { return isEnabled; }
			set {
				if (isEnabled == value) return;
				isEnabled = value;
				Host.EnabledChanged(this);
			}
		}

	}

	public class Coroutine : YieldInstruction
	{
		internal Host.Routine routine;
	}

	public class YieldInstruction { }

	public sealed class WaitForSeconds : YieldInstruction
	{
		internal float seconds;
		public WaitForSeconds(float seconds) { this.seconds = seconds; }
	}

	public class MonoBehaviour : Behaviour
	{
		public Coroutine StartCoroutine(IEnumerator routine) { return Host.StartRoutine(this, routine, null); }

		public Coroutine StartCoroutine(string methodName) { return StartCoroutine(methodName, null); }

		public Coroutine StartCoroutine(string methodName, object value)
		{
			MethodInfo m = Host.FindMethod(GetType(), methodName);
			object[] args = m.GetParameters().Length == 0 ? new object[0] : new object[] { value };
			return Host.StartRoutine(this, (IEnumerator)m.Invoke(this, args), methodName);
		}

		public void StopCoroutine(string methodName) { Host.StopRoutines(this, methodName, null); }

		public void StopCoroutine(IEnumerator routine) { Host.StopRoutines(this, null, routine); }

		public void StopCoroutine(Coroutine routine) { if (routine != null && routine.routine != null) routine.routine.done = true; }

		public void StopAllCoroutines() { Host.StopRoutines(this, null, null); }

		public void Invoke(string methodName, float time) { Host.AddInvoke(this, methodName, time); }

	}

	public class Transform : Component, IEnumerable
	{
		internal Transform parentTransform;
		internal List<Transform> children = new List<Transform>();
		public Vector3 localPosition = new Vector3(0f, 0f, 0f);
		public Vector3 localScale = new Vector3(1f, 1f, 1f);
		public Vector3 localEulerAngles = new Vector3(0f, 0f, 0f);

		public Transform parent {
			get { return parentTransform; }
			set { SetParent(value, true); }
		}

		public void SetParent(Transform p) { SetParent(p, true); }

		public void SetParent(Transform p, bool worldPositionStays)
		{
			Vector3 world = position;
			bool before = gameObject.activeInHierarchy;
			if (parentTransform != null) parentTransform.children.Remove(this);
			else Host.roots.Remove(this);
			parentTransform = p;
			if (p != null) {
				p.children.Add(this);
				gameObject.isPrefab = p.gameObject.isPrefab;
			} else if (!gameObject.isPrefab) Host.roots.Add(this);
			if (worldPositionStays) position = world;
			if (!gameObject.isPrefab) Host.ActivityChanged(gameObject, before);
		}

		public Transform root {
			get {
				Transform t = this;
				while (t.parentTransform != null) t = t.parentTransform;
				return t;
			}
		}

		public int childCount { get { return children.Count; } }

		public Transform GetChild(int index) { return children[index]; }

		public IEnumerator GetEnumerator() { return children.ToArray().GetEnumerator(); }

		// A path that finds nothing gives a new, empty object at that place (the scene's layout as a placeholder).
		public Transform Find(string path)
		{
			Transform t = this;
			foreach (string part in path.Split('/')) {
				Transform next = null;
				foreach (Transform c in t.children)
					if (c.gameObject.name == part && !c.gameObject.destroyed) { next = c; break; }
				t = next != null ? next : Host.Placeholder(t, part).transform;
			}
			return t;
		}

		public Transform FindChild(string path) { return Find(path); }

		internal Vector3 lossyScale {
			get {
				if (parentTransform == null) return localScale;
				Vector3 p = parentTransform.lossyScale;
				return new Vector3(p.x * localScale.x, p.y * localScale.y, p.z * localScale.z);
			}
		}

		/// <summary>
		/// World position here only offsets and scales each axis through the parents and ignores
		/// their rotation, whereas Unity also rotates the local position by the parent's rotation.
		/// For example, a parent at (10,0,0) with scale 2 and a local position of (1,0,0) gives
		/// (12,0,0) however the parent is turned.
		/// </summary>
		public Vector3 position {
			get {
				if (parentTransform == null) return localPosition;
				Vector3 s = parentTransform.lossyScale;
				Vector3 p = parentTransform.position;
				return new Vector3(p.x + s.x * localPosition.x, p.y + s.y * localPosition.y, p.z + s.z * localPosition.z);
			}
			set {
				if (parentTransform == null) { localPosition = value; return; }
				Vector3 s = parentTransform.lossyScale;
				Vector3 p = parentTransform.position;
				localPosition = new Vector3(Div(value.x - p.x, s.x), Div(value.y - p.y, s.y), Div(value.z - p.z, s.z));
			}
		}

		static float Div(float a, float b) { return b == 0f ? 0f : a / b; }

		/// <summary>
		/// Euler angles are added axis by axis down the parent chain, whereas Unity composes the
		/// rotations as quaternions, so the results differ once more than one axis is turned.
		/// </summary>
		public Vector3 eulerAngles {
			get {
				if (parentTransform == null) return localEulerAngles;
				Vector3 p = parentTransform.eulerAngles;
				return new Vector3(p.x + localEulerAngles.x, p.y + localEulerAngles.y, p.z + localEulerAngles.z);
			}
			set {
				Vector3 p = parentTransform == null ? new Vector3(0f, 0f, 0f) : parentTransform.eulerAngles;
				localEulerAngles = new Vector3(value.x - p.x, value.y - p.y, value.z - p.z);
			}
		}

		public Quaternion rotation {
			get { return Quaternion.Euler(eulerAngles); }
			set { eulerAngles = value.eulerAngles; }
		}

		public Quaternion localRotation {
			get { return Quaternion.Euler(localEulerAngles); }
			set { localEulerAngles = value.eulerAngles; }
		}

		/// <summary>
		/// forward here uses only the world y angle, so pitch and roll are ignored and its y
		/// component is always 0, unlike Unity's forward, which follows the full rotation.
		/// </summary>
		public Vector3 forward {
			get {
				float y = eulerAngles.y * (float)Math.PI / 180f;
				return new Vector3((float)Math.Sin(y), 0f, (float)Math.Cos(y));
			}
		}
	}
}
