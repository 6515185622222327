// Stands in for the Unity engine's player loop: frames, messages, coroutines, Invoke, scenes, prefabs and the scene placeholders.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Reflection;

namespace UnityEngine
{
	public static class Host
	{
		/// <summary>
		/// Run and Drag count frames of this fixed length, so Run(1f) steps 30 frames; on a device
		/// Unity's frame time varies from frame to frame.
		/// </summary>
		public const float FrameTime = 1f / 30f;

		// The player's tables: a scene name gives the objects it holds; a path pattern gives a prefab's components or an asset's type.
		public static Action<string> sceneBuilder;
		public static List<string> sceneNames = new List<string>();
		public static List<KeyValuePair<string, Type[]>> prefabs = new List<KeyValuePair<string, Type[]>>();
		public static List<KeyValuePair<string, Type>> assets = new List<KeyValuePair<string, Type>>();
		public static List<KeyValuePair<string, string[]>> prefabChildren = new List<KeyValuePair<string, string[]>>();
		// An array the code indexes: its elements by path in the scene ("" gives a blank child).
		public static Dictionary<string, string[]> arrays = new Dictionary<string, string[]>();

		// Settings (environment variables of the same names, else these defaults).
		public static string dataPath = Setting("GAME_DATA", Path.Combine(Directory.GetCurrentDirectory(), "data"));
		public static bool debugBuild = Setting("GAME_DEBUG_BUILD", "0") == "1";
		public static string resourcesPath = Setting("GAME_RESOURCES", FindResources());

		internal static List<Transform> roots = new List<Transform>();
		internal static bool building;
		static List<Component> live = new List<Component>();
		static List<Component> pendingAwake = new List<Component>();
		static HashSet<Component> awoken = new HashSet<Component>();
		static HashSet<Component> started = new HashSet<Component>();
		static HashSet<Component> enabledSent = new HashSet<Component>();
		static List<Routine> routines = new List<Routine>();
		static List<Invocation> invokes = new List<Invocation>();
		static List<KeyValuePair<Object, float>> destroyQueue = new List<KeyValuePair<Object, float>>();
		static Dictionary<string, Object> loaded = new Dictionary<string, Object>();
		static string pendingScene;
		// Screenshots asked for this frame: written when the frame ends, as Unity writes them.
		internal static List<string> captures = new List<string>();
		internal static HashSet<KeyCode> keys = new HashSet<KeyCode>();
		internal static HashSet<KeyCode> keysDown = new HashSet<KeyCode>();
		internal static HashSet<KeyCode> keysUp = new HashSet<KeyCode>();
		internal static int touches;
		internal static TouchPhase touchPhase;
		// Where the screen was last touched (pixels); the centre until the first touch.
		internal static Vector2 pointer = new Vector2(Screen.width / 2f, Screen.height / 2f);

		public static string Setting(string name, string fallback)
		{
			string v = Environment.GetEnvironmentVariable(name);
			return string.IsNullOrEmpty(v) ? fallback : v;
		}

		static string FindResources()
		{
			foreach (string start in new string[] { Directory.GetCurrentDirectory(), AppDomain.CurrentDomain.BaseDirectory }) {
				for (DirectoryInfo d = new DirectoryInfo(start); d != null; d = d.Parent)
					if (Directory.Exists(Path.Combine(d.FullName, "Resources")) && File.Exists(Path.Combine(d.FullName, "Game.csproj")))
						return Path.Combine(d.FullName, "Resources");
			}
			return Path.Combine(Directory.GetCurrentDirectory(), "Resources");
		}

		// ---- frames ----

		public static void Step()
		{
			// Step itself sends no FixedUpdate, which Unity calls on its own fixed timestep.
			Time.Advance();
			foreach (Component c in Snapshot()) {
				if (!Runs(c) || started.Contains(c)) continue;
				started.Add(c);
				Call(c, "Start", null);
			}
			foreach (Component c in Snapshot()) if (Runs(c)) Call(c, "Update", null);
			RunInvokes();
			RunRoutines();
			foreach (Component c in Snapshot()) if (Runs(c)) Call(c, "LateUpdate", null);
			// OnGUI gets one call a frame here, while Unity calls it several times a frame, once
			// for each GUI event.
			foreach (Component c in Snapshot()) if (Runs(c)) Call(c, "OnGUI", null);
			EndFrame();
		}

		public static void Run(float seconds)
		{
			int frames = (int)Math.Round(seconds / FrameTime);
			for (int i = 0; i < frames; i++) Step();
		}

		static void EndFrame()
		{
			keysDown.Clear();
			keysUp.Clear();
			// A key counts as held only in the frame it was pressed and is reported released in
			// the next, while on a device a key stays held until it is let go.
			foreach (KeyCode k in keys) keysUp.Add(k);
			keys.Clear();
			touches = 0;
			foreach (string path in captures) {
				// Writes an empty file in place of the image, unlike Unity's CaptureScreenshot,
				// which saves a PNG of the screen.
				File.WriteAllBytes(path, new byte[0]);
				Console.WriteLine("[device] CaptureScreenshot " + path);
			}
			captures.Clear();
			foreach (KeyValuePair<Object, float> d in destroyQueue.ToArray()) {
				if (d.Value > Time.time) continue;
				destroyQueue.Remove(d);
				DestroyNow(d.Key);
			}
			if (pendingScene != null) {
				string name = pendingScene;
				pendingScene = null;
				LoadScene(name);
			}
		}

		public static void PressKey(KeyCode key)
		{
			keys.Add(key);
			keysDown.Add(key);
		}

		public static void Touch()
		{
			Touch(new Vector2(Screen.width / 2f, Screen.height / 2f));
		}

		public static void Touch(Vector2 position)
		{
			pointer = position;
			touches = 1;
			touchPhase = TouchPhase.Began;
			PressKey(KeyCode.Mouse0);
		}

		// A touch that begins at one point and is held while it moves to the other over the seconds given, then lifted.
		public static void Drag(Vector2 from, Vector2 to, float seconds)
		{
			// The touch is lifted at the end of the last frame without any frame in the Ended
			// phase, unlike a Unity touch, which reports Ended on the frame it lifts.
			int frames = Math.Max(1, (int)Math.Round(seconds / FrameTime));
			Touch(from);
			Step();
			for (int i = 1; i <= frames; i++) {
				pointer = new Vector2(from.x + (to.x - from.x) * i / frames, from.y + (to.y - from.y) * i / frames);
				keys.Add(KeyCode.Mouse0);
				keysUp.Remove(KeyCode.Mouse0);
				touches = 1;
				touchPhase = TouchPhase.Moved;
				Step();
			}
		}

		// The device's messages (pause, focus, quit) go to every object.
		public static void SendToAll(string method, object value)
		{
			foreach (Component c in Snapshot()) if (c is MonoBehaviour && c.gameObject.activeInHierarchy) Call(c, method, value);
		}

		public static void Quit()
		{
			SendToAll("OnApplicationQuit", null);
			PlayerPrefs.Save();
		}

		static bool Runs(Component c)
		{
			Behaviour b = c as Behaviour;
			return b != null && !c.destroyed && b.isEnabled && c.gameObject.activeInHierarchy && awoken.Contains(c);
		}

		internal static List<Component> Snapshot() { return new List<Component>(live); }

		internal static IEnumerable<Component> LiveComponents()
		{
			foreach (Component c in live.ToArray()) if (!c.destroyed) yield return c;
		}

		internal static IEnumerable<Transform> AllTransforms()
		{
			List<Transform> all = new List<Transform>();
			foreach (Transform r in roots) AddTree(r, all);
			return all;
		}

		static void AddTree(Transform t, List<Transform> all)
		{
			if (t.gameObject.destroyed) return;
			all.Add(t);
			foreach (Transform c in t.children) AddTree(c, all);
		}

		// ---- messages ----

		static Dictionary<string, MethodInfo> methods = new Dictionary<string, MethodInfo>();

		internal static MethodInfo FindMethod(Type type, string name)
		{
			string key = type.FullName + "." + name;
			MethodInfo m;
			if (methods.TryGetValue(key, out m)) return m;
			for (Type t = type; t != null && m == null; t = t.BaseType)
				foreach (MethodInfo mi in t.GetMethods(BindingFlags.Instance | BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
					if (mi.Name == name && mi.GetParameters().Length <= 1 && !mi.IsGenericMethod) { m = mi; break; }
			methods[key] = m;
			return m;
		}

		internal static Type FindType(string name)
		{
			foreach (Assembly a in AppDomain.CurrentDomain.GetAssemblies()) {
				Type t = a.GetType(name);
				if (t != null) return t;
			}
			return null;
		}

		// Calls a message on one component; an exception is logged with its stack and the frame goes on.
		static bool Call(Component c, string name, object value)
		{
			MethodInfo m = FindMethod(c.GetType(), name);
			if (m == null) return false;
			ParameterInfo[] ps = m.GetParameters();
			object[] args = new object[ps.Length];
			if (ps.Length == 1) args[0] = Convert(value, ps[0].ParameterType);
			try {
				object result = m.Invoke(c, args);
				if (result is IEnumerator && c is MonoBehaviour) StartRoutine((MonoBehaviour)c, (IEnumerator)result, name);
			} catch (TargetInvocationException e) {
				Debug.LogException(e.InnerException);
			} catch (ArgumentException e) {
				Debug.LogException(e);
			}
			return true;
		}

		public static object Convert(object value, Type type)
		{
			if (value == null) return type.IsValueType ? Activator.CreateInstance(type) : null;
			if (type.IsInstanceOfType(value)) return value;
			if (value is string) {
				string s = (string)value;
				if (type == typeof(int)) return int.Parse(s);
				if (type == typeof(float)) return float.Parse(s, System.Globalization.CultureInfo.InvariantCulture);
				if (type == typeof(bool)) return s == "true" || s == "1";
				if (type.IsEnum) return Enum.Parse(type, s);
				// An object or a trigger's other collider is given by its object's path.
				if (type == typeof(GameObject)) return GameObject.Find(s);
				if (typeof(Component).IsAssignableFrom(type)) return GameObject.Find(s).GetComponent(type);
			}
			return System.Convert.ChangeType(value, type, System.Globalization.CultureInfo.InvariantCulture);
		}

		internal static bool Deliver(GameObject go, string name, object value)
		{
			bool any = false;
			foreach (Component c in go.components.ToArray())
				if (c is MonoBehaviour && !c.destroyed) any |= Call(c, name, value);
			return any;
		}

		// ---- life cycle ----

		internal static void Register(Component c)
		{
			live.Add(c);
			InitSerialized(c);
			if (c.gameObject.isPrefab) return;
			if (building) { pendingAwake.Add(c); return; }
			if (c.gameObject.activeInHierarchy) Wake(c);
		}

		static void Wake(Component c)
		{
			if (c.destroyed || !(c is Behaviour)) return;
			if (!awoken.Contains(c)) {
				awoken.Add(c);
				Call(c, "Awake", null);
			}
			Behaviour b = (Behaviour)c;
			if (!c.destroyed && b.isEnabled && c.gameObject.activeInHierarchy && !enabledSent.Contains(c)) {
				enabledSent.Add(c);
				Call(c, "OnEnable", null);
			}
		}

		static void Sleep(Component c)
		{
			if (!enabledSent.Contains(c)) return;
			enabledSent.Remove(c);
			Call(c, "OnDisable", null);
		}

		internal static void EnabledChanged(Behaviour b)
		{
			if (b.gameObject.isPrefab || building || b.destroyed) return;
			if (b.isEnabled) { if (b.gameObject.activeInHierarchy) Wake(b); } else Sleep(b);
		}

		internal static void ActivityChanged(GameObject go, bool before)
		{
			if (go.isPrefab || building) return;
			bool after = go.activeInHierarchy;
			if (before == after) return;
			List<Component> tree = new List<Component>();
			Subtree(go.transform, tree);
			foreach (Component c in tree) {
				if (c.gameObject.activeInHierarchy != after) continue;
				if (after) Wake(c);
				else {
					Sleep(c);
					StopOwned(c);
				}
			}
		}

		static void Subtree(Transform t, List<Component> into)
		{
			into.AddRange(t.gameObject.components);
			foreach (Transform c in t.children.ToArray()) Subtree(c, into);
		}

		internal static void QueueDestroy(Object obj, float t)
		{
			destroyQueue.Add(new KeyValuePair<Object, float>(obj, Time.time + t));
		}

		internal static void DestroyNow(Object obj)
		{
			if (obj.destroyed) return;
			GameObject go = obj as GameObject;
			if (go == null) {
				Component c = obj as Component;
				if (c == null) { obj.destroyed = true; return; }
				// A Transform takes its whole object with it here, while Unity refuses to destroy
				// a Transform and logs an error.
				if (c is Transform) { DestroyNow(c.gameObject); return; }
				Kill(c);
				c.gameObject.components.Remove(c);
				return;
			}
			List<Component> tree = new List<Component>();
			Subtree(go.transform, tree);
			foreach (Component c in tree) Sleep(c);
			foreach (Component c in tree) Kill(c);
			if (go.transform.parentTransform != null) go.transform.parentTransform.children.Remove(go.transform);
			else roots.Remove(go.transform);
			foreach (Component c in tree) c.gameObject.destroyed = true;
		}

		static void Kill(Component c)
		{
			Sleep(c);
			StopOwned(c);
			if (awoken.Contains(c)) Call(c, "OnDestroy", null);
			c.destroyed = true;
			live.Remove(c);
			awoken.Remove(c);
			started.Remove(c);
		}

		// ---- scenes ----

		public static void LoadLevel(string name) { pendingScene = name; }

		public static void LoadScene(string name)
		{
			foreach (Transform r in roots.ToArray())
				if (!r.gameObject.keepOnLoad) DestroyNow(r.gameObject);
			Application.loadedLevelName = name;
			Application.loadedLevel = sceneNames.IndexOf(name);
			Console.WriteLine("[scene] " + name);
			building = true;
			pendingAwake.Clear();
			arrays.Clear();
			try {
				if (sceneBuilder != null) sceneBuilder(name);
				foreach (Component c in pendingAwake.ToArray()) FillReferences(c);
			} finally {
				building = false;
			}
			foreach (Component c in pendingAwake.ToArray()) if (c.gameObject.activeInHierarchy) Wake(c);
			pendingAwake.Clear();
			SendToAll("OnLevelWasLoaded", Application.loadedLevel);
		}

		// A lookup that finds nothing gives a new, empty, active object at that place.
		internal static GameObject Placeholder(Transform parent, string name)
		{
			GameObject go = new GameObject(name, parent != null && parent.gameObject.isPrefab);
			if (parent != null) go.transform.SetParent(parent, false);
			return go;
		}

		// An engine or NGUI type is added blank where it is asked for.
		internal static bool IsPlaceholderType(Type t)
		{
			return t.Assembly == typeof(Host).Assembly && !t.IsAbstract && t != typeof(Component) && t != typeof(Behaviour) && t != typeof(MonoBehaviour) && typeof(Component).IsAssignableFrom(t);
		}

		static bool Serialized(FieldInfo f)
		{
			if (f.IsStatic || f.IsInitOnly || f.IsDefined(typeof(NonSerializedAttribute), false) || f.IsDefined(typeof(HideInInspector), false)) return false;
			return f.IsPublic || f.IsDefined(typeof(SerializeField), false);
		}

		static IEnumerable<FieldInfo> Fields(Type type)
		{
			for (Type t = type; t != null && t != typeof(MonoBehaviour) && t != typeof(Component); t = t.BaseType)
				foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
					yield return f;
		}

		// Unity's serializer gives a project component empty strings, lists, arrays and serializable objects, never null.
		static void InitSerialized(Component c)
		{
			if (c.GetType().Assembly == typeof(Host).Assembly) return;
			foreach (FieldInfo f in Fields(c.GetType())) {
				if (!Serialized(f)) continue;
				Type t = f.FieldType;
				Array items = f.GetValue(c) as Array;
				if (items != null && items.Rank == 1 && IsSerializable(t.GetElementType()))
					for (int i = 0; i < items.Length; i++)
						if (items.GetValue(i) == null) items.SetValue(Activator.CreateInstance(t.GetElementType()), i);
				if (f.GetValue(c) != null) continue;
				if (t == typeof(string)) f.SetValue(c, "");
				else if (t.IsArray) f.SetValue(c, Array.CreateInstance(t.GetElementType(), 0));
				else if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>)) f.SetValue(c, Activator.CreateInstance(t));
				else if (IsSerializable(t)) f.SetValue(c, Activator.CreateInstance(t));
			}
		}

		static bool IsSerializable(Type t)
		{
			return !typeof(Object).IsAssignableFrom(t) && t.IsClass && t.IsSerializable && t != typeof(string) && t.GetConstructor(Type.EmptyTypes) != null;
		}

		// A scene's (or prefab's) component gets its null references as the scene would have set them.
		internal static void FillReferences(Component c)
		{
			foreach (FieldInfo f in Fields(c.GetType())) {
				if (!Serialized(f)) continue;
				Type t = f.FieldType;
				string[] items;
				if (t.IsArray && arrays.TryGetValue(c.GetType().Name + "." + f.Name, out items)) {
					Array a = Array.CreateInstance(t.GetElementType(), items.Length);
					for (int i = 0; i < items.Length; i++)
						a.SetValue(items[i] == "" ? Reference(c, t.GetElementType(), f.Name + i) : Element(t.GetElementType(), items[i]), i);
					f.SetValue(c, a);
					continue;
				}
				if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>) && arrays.TryGetValue(c.GetType().Name + "." + f.Name, out items)) {
					IList list = (IList)Activator.CreateInstance(t);
					foreach (string item in items) list.Add(Element(t.GetGenericArguments()[0], item));
					f.SetValue(c, list);
					continue;
				}
				if (f.GetValue(c) != null && !(f.GetValue(c) is Object && !(Object)f.GetValue(c))) continue;
				object r = Reference(c, t, f.Name);
				if (r != null) f.SetValue(c, r);
			}
		}

		static object Element(Type t, string path)
		{
			GameObject go = GameObject.Find(path);
			return t == typeof(GameObject) ? (object)go : go.GetComponent(t);
		}

		static object Reference(Component c, Type t, string name)
		{
			// A prefab's component only gets the children that the prefab table names; its other references stay empty.
			if (c.gameObject.isPrefab) {
				Transform child = null;
				foreach (Transform ch in c.transform.children) if (ch.gameObject.name == name) child = ch;
				if (child == null || !(t == typeof(GameObject) || t == typeof(Transform) || IsPlaceholderType(t))) return null;
			}
			if (t == typeof(GameObject)) return c.transform.Find(name).gameObject;
			if (t == typeof(Transform)) return c.transform.Find(name);
			if (IsPlaceholderType(t)) return c.transform.Find(name).gameObject.GetComponent(t);
			if (typeof(Component).IsAssignableFrom(t) && !c.gameObject.isPrefab) {
				Component only = null;
				int count = 0;
				// Unity takes such a reference from the scene file; here a field of another
				// component type gets the one live, non-prefab instance of its type, and stays
				// null when there are none or several.
				foreach (Component o in live) if (t.IsInstanceOfType(o) && !o.destroyed && !o.gameObject.isPrefab) { only = o; count++; }
				if (count == 1) return only;
			}
			return null;
		}

		// ---- prefabs, assets, instantiation ----

		public static bool Matches(string pattern, string path)
		{
			if (pattern.EndsWith("*")) return path.StartsWith(pattern.Substring(0, pattern.Length - 1));
			return pattern == path;
		}

		internal static Object Load(string path)
		{
			Object o;
			if (loaded.TryGetValue(path, out o)) return o;
			foreach (string ext in new string[] { ".json", ".txt", ".bytes", "" }) {
				string file = Path.Combine(resourcesPath, path + ext);
				if (File.Exists(file)) {
					TextAsset text = new TextAsset(File.ReadAllText(file));
					text.name = Path.GetFileName(path);
					return text;
				}
			}
			foreach (KeyValuePair<string, Type> a in assets)
				if (Matches(a.Key, path)) {
					if (a.Value == typeof(TextAsset)) return null;
					o = (Object)Activator.CreateInstance(a.Value);
					o.name = Path.GetFileName(path);
					loaded[path] = o;
					return o;
				}
			// A path that names no file and no listed asset type still gives a new, empty prefab,
			// where Unity's Resources.Load gives null.
			GameObject prefab = new GameObject(Path.GetFileName(path), true);
			foreach (KeyValuePair<string, Type[]> p in prefabs)
				if (Matches(p.Key, path)) foreach (Type t in p.Value) prefab.AddComponent(t);
			foreach (KeyValuePair<string, string[]> p in prefabChildren)
				if (Matches(p.Key, path)) foreach (string child in p.Value) prefab.transform.Find(child);
			foreach (Component c in prefab.components.ToArray()) FillReferences(c);
			loaded[path] = prefab;
			return prefab;
		}

		internal static Object Clone(Object original, Vector3? position, Quaternion? rotation)
		{
			GameObject source = original as GameObject;
			if (source == null && original is Component) source = ((Component)original).gameObject;
			if (source == null) {
				// Unity's Instantiate copies an asset's values; this copy is a new blank object of
				// the same type that keeps only the name.
				Object copy = (Object)Activator.CreateInstance(original.GetType());
				copy.name = original.name + "(Clone)";
				return copy;
			}
			Dictionary<Object, Object> map = new Dictionary<Object, Object>();
			List<KeyValuePair<Component, Component>> pairs = new List<KeyValuePair<Component, Component>>();
			bool wasBuilding = building;
			building = true;
			GameObject clone;
			try {
				clone = CopyTree(source, null, map, pairs);
				clone.name = source.name + "(Clone)";
				foreach (KeyValuePair<Component, Component> p in pairs) CopyFields(p.Key, p.Value, map);
				if (position.HasValue) clone.transform.position = position.Value;
				if (rotation.HasValue) clone.transform.rotation = rotation.Value;
			} finally {
				building = wasBuilding;
			}
			if (!building) {
				foreach (KeyValuePair<Component, Component> p in pairs) {
					pendingAwake.Remove(p.Value);
					if (p.Value.gameObject.activeInHierarchy) Wake(p.Value);
				}
			}
			if (original is Component) return map[original];
			return clone;
		}

		static GameObject CopyTree(GameObject src, Transform parent, Dictionary<Object, Object> map, List<KeyValuePair<Component, Component>> pairs)
		{
			GameObject go = new GameObject(src.name, false);
			if (parent != null) go.transform.SetParent(parent, false);
			go.tag = src.tag;
			go.layer = src.layer;
			go.selfActive = src.selfActive;
			map[src] = go;
			map[src.transform] = go.transform;
			go.transform.localPosition = src.transform.localPosition;
			go.transform.localScale = src.transform.localScale;
			go.transform.localEulerAngles = src.transform.localEulerAngles;
			foreach (Component c in src.components) {
				if (c is Transform || c.destroyed) continue;
				Component copy = (Component)Activator.CreateInstance(c.GetType());
				copy.gameObject = go;
				go.components.Add(copy);
				map[c] = copy;
				pairs.Add(new KeyValuePair<Component, Component>(c, copy));
			}
			foreach (Transform child in src.transform.children.ToArray()) CopyTree(child.gameObject, go.transform, map, pairs);
			return go;
		}

		static void CopyFields(Component from, Component to, Dictionary<Object, Object> map)
		{
			for (Type t = from.GetType(); t != null && t != typeof(Object); t = t.BaseType)
				foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)) {
					// Copies every instance field, private and unserialized ones included, unlike
					// Unity's Instantiate, which copies only serialized fields and leaves the rest
					// at their initial values.
					if (f.Name == "owner" || f.Name == "id" || f.Name == "destroyed") continue;
					f.SetValue(to, Remap(f.GetValue(from), map));
				}
			live.Add(to);
			if (building) pendingAwake.Add(to);
		}

		static object Remap(object value, Dictionary<Object, Object> map)
		{
			Object o = value as Object;
			if (!ReferenceEquals(o, null)) { Object m; return map.TryGetValue(o, out m) ? m : o; }
			Array a = value as Array;
			if (a != null) {
				Array copy = (Array)a.Clone();
				if (a.Rank > 1) return copy;
				for (int i = 0; i < copy.Length; i++) copy.SetValue(Remap(copy.GetValue(i), map), i);
				return copy;
			}
			IList list = value as IList;
			if (list != null && value.GetType().IsGenericType) {
				IList copy = (IList)Activator.CreateInstance(value.GetType());
				foreach (object item in list) copy.Add(Remap(item, map));
				return copy;
			}
			return value;
		}

		// ---- coroutines ----

		public class Routine
		{
			public MonoBehaviour owner;
			public string name;
			public IEnumerator root;
			public Stack<IEnumerator> stack = new Stack<IEnumerator>();
			public bool done;
			public float waitUntil = -1f;
			public Routine waitFor;
			public object waitObject;
			public int lastFrame = -1;
		}

		internal static Coroutine StartRoutine(MonoBehaviour owner, IEnumerator e, string name)
		{
			Routine r = new Routine();
			r.owner = owner;
			r.name = name;
			r.root = e;
			r.stack.Push(e);
			routines.Add(r);
			Advance(r);
			Coroutine co = new Coroutine();
			co.routine = r;
			return co;
		}

		internal static void StopRoutines(MonoBehaviour owner, string name, IEnumerator e)
		{
			foreach (Routine r in routines.ToArray())
				if (r.owner == owner && (name == null || r.name == name) && (e == null || r.root == e)) r.done = true;
		}

		static void StopOwned(Component c)
		{
			foreach (Routine r in routines.ToArray()) if (ReferenceEquals(r.owner, c)) r.done = true;
			foreach (Invocation i in invokes.ToArray()) if (ReferenceEquals(i.owner, c)) invokes.Remove(i);
		}

		static void RunRoutines()
		{
			foreach (Routine r in routines.ToArray()) {
				if (r.done || r.lastFrame == Time.frameCount) continue;
				if (r.owner.destroyed || !r.owner.gameObject.activeInHierarchy) { r.done = true; continue; }
				if (r.waitFor != null && !r.waitFor.done) continue;
				if (r.waitUntil >= 0f && Time.time < r.waitUntil) continue;
				if (r.waitObject != null && !IsDone(r.waitObject)) continue;
				Advance(r);
			}
			routines.RemoveAll(delegate(Routine r) { return r.done; });
		}

		static bool IsDone(object o)
		{
			PropertyInfo p = o.GetType().GetProperty("isDone");
			if (p != null) return (bool)p.GetValue(o, null);
			FieldInfo f = o.GetType().GetField("isDone");
			return f == null || (bool)f.GetValue(o);
		}

		static void Advance(Routine r)
		{
			r.lastFrame = Time.frameCount;
			r.waitFor = null;
			r.waitUntil = -1f;
			r.waitObject = null;
			while (!r.done) {
				IEnumerator top = r.stack.Peek();
				bool moved;
				try {
					moved = top.MoveNext();
				} catch (Exception e) {
					Debug.LogException(e);
					r.done = true;
					return;
				}
				if (r.done) return;
				if (!moved) {
					r.stack.Pop();
					if (r.stack.Count == 0) { r.done = true; return; }
					continue;
				}
				object current = top.Current;
				if (current is IEnumerator) { r.stack.Push((IEnumerator)current); continue; }
				if (current is Coroutine) {
					Routine other = ((Coroutine)current).routine;
					if (other == null || other.done) continue;
					r.waitFor = other;
					return;
				}
				if (current is WaitForSeconds) { r.waitUntil = Time.time + ((WaitForSeconds)current).seconds; return; }
				// Any other YieldInstruction waits only for the next frame, so one that Unity
				// resumes later in the same frame, such as WaitForEndOfFrame, comes back a frame
				// late here.
				if (current != null && !(current is YieldInstruction) && !current.GetType().IsPrimitive) r.waitObject = current;
				return;
			}
		}

		// ---- Invoke ----

		class Invocation
		{
			public MonoBehaviour owner;
			public string name;
			public float at;
		}

		internal static void AddInvoke(MonoBehaviour owner, string name, float time)
		{
			Invocation i = new Invocation();
			i.owner = owner;
			i.name = name;
			i.at = Time.time + time;
			invokes.Add(i);
		}

		static void RunInvokes()
		{
			foreach (Invocation i in invokes.ToArray()) {
				if (i.at > Time.time || !invokes.Contains(i)) continue;
				if (i.owner.destroyed) { invokes.Remove(i); continue; }
				invokes.Remove(i);
				if (i.owner.isEnabled && i.owner.gameObject.activeInHierarchy) Call(i.owner, i.name, null);
			}
		}

		// Clears every object, routine and table: a test's fresh engine.
		public static void Reset()
		{
			foreach (Transform r in roots.ToArray()) DestroyNow(r.gameObject);
			roots.Clear();
			live.Clear();
			pendingAwake.Clear();
			awoken.Clear();
			started.Clear();
			enabledSent.Clear();
			routines.Clear();
			invokes.Clear();
			destroyQueue.Clear();
			captures.Clear();
			loaded.Clear();
			pendingScene = null;
			Time.timeScale = 1f;
		}
	}
}
