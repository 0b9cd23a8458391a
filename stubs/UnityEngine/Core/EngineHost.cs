// The stand-in's own driver (not a Unity name): advances frames and game time, runs the lifecycle, coroutines, end-of-frame destruction and scene loads.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using UnityEngine.Events;
using UnityEngine.SceneManagement;

namespace UnityEngine {
	public static class EngineHost {
		public static event Action ResetHooks;
		public static event Action PreUpdate;
		public static List<string> logs = new List<string>();
		public static string persistentDataPath = DefaultPersistentDataPath();
		public static RuntimePlatform platform = RuntimePlatform.WindowsPlayer;
		public static string[] commandLineArgs = Environment.GetCommandLineArgs();

		internal static readonly List<GameObject> gameObjects = new List<GameObject>();
		internal static readonly List<Component> components = new List<Component>();
		internal static readonly List<Coroutine> coroutines = new List<Coroutine>();
		static readonly List<KeyValuePair<Object, double>> s_DestroyQueue = new List<KeyValuePair<Object, double>>();
		internal static readonly Dictionary<string, Action> sceneBuilders = new Dictionary<string, Action>();
		internal static int deferLifecycle;

		internal enum Wait { Frame, Seconds, EndOfFrame, FixedUpdate, Coroutine, Custom, Async }

		static string DefaultPersistentDataPath() {
			// Unity has no environment override for persistentDataPath, and on Windows players it
			// uses a folder under AppData LocalLow named for the company and product; here this
			// home-folder path is used whatever platform reports.
			string fromEnvironment = Environment.GetEnvironmentVariable("GAME_DATA_PATH");
			if (!string.IsNullOrEmpty(fromEnvironment)) return fromEnvironment;
			return Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.UserProfile), ".local", "share", "heli-game");
		}

		// Destroys every object (no messages), clears scenes, scene builders, time, logs, pending work and loaded resources; keeps the host settings
		// (persistentDataPath, platform, commandLineArgs) and event subscribers; then raises ResetHooks.
		public static void Reset() {
			foreach (GameObject go in gameObjects.ToArray()) {
				go.m_Destroyed = true;
				foreach (Component component in go.m_Components) component.m_Destroyed = true;
			}
			foreach (Component component in components) component.m_Destroyed = true;
			gameObjects.Clear();
			components.Clear();
			coroutines.Clear();
			s_DestroyQueue.Clear();
			deferLifecycle = 0;
			SceneManager.ResetScenes();
			sceneBuilders.Clear();
			Time.ResetTime();
			Resources.ClearCache();
			lock (logs) logs.Clear();
			if (ResetHooks != null) ResetHooks();
		}

		public static void RegisterScene(string name, Action build) {
			sceneBuilders[name] = build;
		}

		// Marks a GameObject tree as a prefab asset: it stays out of every scene, gets no lifecycle messages, is not found by Find/FindObjectsOfType,
		// survives scene loads, and Instantiate makes live copies of it. Children and components added to it later are part of the asset.
		public static GameObject MakePrefab(GameObject go) {
			List<KeyValuePair<GameObject, bool>> before = LiveStates(go);
			GameObject root = go.RootGameObject;
			root.m_IsAsset = true;
			root.m_SceneHandle = 0;
			ApplyLiveChanges(before);
			return go;
		}

		public static void Step(float dt = 1f / 60f) {
			Time.BeginFrame(dt);
			SceneManager.ProcessPendingLoads();
			RunStarts();
			RunFixedUpdates();
			if (PreUpdate != null) PreUpdate();
			CallOnBehaviours("Update");
			ResumeCoroutines();
			CallOnBehaviours("LateUpdate");
			ResumeWaiting(Wait.EndOfFrame);
			ProcessDestroyQueue();
			gameObjects.RemoveAll(go => go.m_Destroyed);
			components.RemoveAll(c => c.m_Destroyed);
			coroutines.RemoveAll(c => c.m_Done);
		}

		public static void RunFor(float seconds, float dt = 1f / 60f) {
			int steps = (int)Math.Ceiling(seconds / dt - 1e-4);
			for (int i = 0; i < steps; i++) Step(dt);
		}

		public static bool RunUntil(Func<bool> cond, float maxSeconds, float dt = 1f / 60f) {
			if (cond()) return true;
			int steps = (int)Math.Ceiling(maxSeconds / dt - 1e-4);
			for (int i = 0; i < steps; i++) {
				Step(dt);
				if (cond()) return true;
			}
			return false;
		}

		// ---- frame phases ----

		static void RunStarts() {
			for (int round = 0; round < 100; round++) {
				bool any = false;
				foreach (Component component in components.ToArray()) {
					Behaviour behaviour = component as Behaviour;
					if (behaviour == null || behaviour.m_Started || !behaviour.m_Awoken || behaviour.m_Destroyed || !behaviour.m_Enabled || !behaviour.m_GameObject.IsLive) continue;
					behaviour.m_Started = true;
					any = true;
					Messages.CallLifecycle(behaviour, "Start");
				}
				if (!any) return;
			}
		}

		static void RunFixedUpdates() {
			if (Time.fixedDeltaTime <= 0f) return;
			for (int i = 0; i < 10000 && Time.s_FixedTime <= Time.s_Time + 1e-6; i++) {
				Time.s_InFixedStep = true;
				try {
					CallOnBehaviours("FixedUpdate");
					ResumeWaiting(Wait.FixedUpdate);
				} finally {
					Time.s_InFixedStep = false;
				}
				Time.s_FixedTime += Time.fixedDeltaTime;
			}
		}

		static void CallOnBehaviours(string message) {
			foreach (Component component in components.ToArray()) {
				Behaviour behaviour = component as Behaviour;
				if (behaviour == null || !behaviour.m_Started || behaviour.m_Destroyed || !behaviour.m_Enabled || !behaviour.m_GameObject.IsLive) continue;
				if (!Messages.HasLifecycle(behaviour.GetType(), message)) continue;
				Messages.CallLifecycle(behaviour, message);
			}
		}

		// ---- lifecycle ----

		internal static Component CreateComponent(GameObject go, Type type) {
			GameObject previous = Component.s_ConstructingOwner;
			Component.s_ConstructingOwner = go;
			Component component;
			try {
				component = (Component)Activator.CreateInstance(type, true);
			} catch (TargetInvocationException e) {
				throw e.InnerException ?? e;
			} finally {
				Component.s_ConstructingOwner = previous;
			}
			component.m_GameObject = go;
			go.m_Components.Add(component);
			components.Add(component);
			return component;
		}

		internal static void AwakeAndEnable(Component component) {
			if (component.m_Destroyed) return;
			if (!component.m_Awoken) {
				component.m_Awoken = true;
				Messages.CallLifecycle(component, "Awake");
			}
			Behaviour behaviour = component as Behaviour;
			if (behaviour != null && behaviour.m_Enabled && !behaviour.m_EnableNotified && !behaviour.m_Destroyed && behaviour.m_GameObject.IsLive) {
				behaviour.m_EnableNotified = true;
				Messages.CallLifecycle(behaviour, "OnEnable");
			}
		}

		internal static void Disable(Component component) {
			if (!component.m_EnableNotified) return;
			component.m_EnableNotified = false;
			Messages.CallLifecycle(component, "OnDisable");
		}

		// Live state of every GameObject in a subtree, taken before a change of activity or parent.
		internal static List<KeyValuePair<GameObject, bool>> LiveStates(GameObject go) {
			List<KeyValuePair<GameObject, bool>> states = new List<KeyValuePair<GameObject, bool>>();
			CollectLiveStates(go.m_Transform, states);
			return states;
		}

		static void CollectLiveStates(Transform t, List<KeyValuePair<GameObject, bool>> states) {
			states.Add(new KeyValuePair<GameObject, bool>(t.m_GameObject, t.m_GameObject.IsLive));
			foreach (Transform child in t.m_Children) CollectLiveStates(child, states);
		}

		// Awake/OnEnable for objects that became live, OnDisable (and coroutines stopped) for those that stopped being live.
		internal static void ApplyLiveChanges(List<KeyValuePair<GameObject, bool>> before) {
			foreach (KeyValuePair<GameObject, bool> state in before) {
				GameObject go = state.Key;
				if (go.m_Destroyed) continue;
				bool now = go.IsLive;
				if (now == state.Value) continue;
				if (now) {
					if (deferLifecycle > 0) continue;
					foreach (Component component in go.m_Components.ToArray()) {
						if (go.IsLive) AwakeAndEnable(component);
					}
				} else {
					foreach (Component component in go.m_Components.ToArray()) Disable(component);
					StopCoroutinesOn(go);
				}
			}
		}

		static void StopCoroutinesOn(GameObject go) {
			foreach (Coroutine coroutine in coroutines) {
				if (coroutine.m_Owner.m_GameObject == go) coroutine.m_Done = true;
			}
		}

		// Awake/OnEnable, in creation order, for live components that were created while lifecycle messages were held back (scene building).
		internal static void RunDeferredLifecycle() {
			foreach (Component component in components.ToArray()) {
				if (component.m_Destroyed || component.m_GameObject == null || !component.m_GameObject.IsLive) continue;
				AwakeAndEnable(component);
			}
		}

		// Unity's serializer never leaves these null on a script: UnityEvents, arrays, lists, strings and [Serializable] classes get empty values.
		internal static void InitSerializedDefaults(Component component) {
			for (Type t = component.GetType(); t != null && !IsEngineBase(t); t = t.BaseType) {
				if (IsStandIn(t)) continue;
				foreach (FieldInfo field in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)) {
					if (!IsSerialized(field) || field.GetValue(component) != null) continue;
					object value = DefaultSerializedValue(field.FieldType, 0);
					if (value != null) field.SetValue(component, value);
				}
			}
		}

		static object DefaultSerializedValue(Type type, int depth) {
			if (type == typeof(string)) return "";
			if (type.IsArray) return type.GetArrayRank() == 1 ? Array.CreateInstance(type.GetElementType(), 0) : null;
			if (type.IsGenericType && type.GetGenericTypeDefinition() == typeof(List<>)) return Activator.CreateInstance(type);
			if (typeof(UnityEventBase).IsAssignableFrom(type)) return type.IsAbstract ? null : Activator.CreateInstance(type, true);
			if (depth < 3 && IsPlainSerializableClass(type) && type.GetConstructor(Type.EmptyTypes) != null) {
				object instance;
				try {
					instance = Activator.CreateInstance(type);
				} catch (Exception) {
					return null;
				}
				for (Type t = type; t != null && t != typeof(object); t = t.BaseType) {
					foreach (FieldInfo field in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)) {
						if (!IsSerialized(field) || field.GetValue(instance) != null) continue;
						object value = DefaultSerializedValue(field.FieldType, depth + 1);
						if (value != null) field.SetValue(instance, value);
					}
				}
				return instance;
			}
			return null;
		}

		static bool IsEngineBase(Type t) {
			return t == typeof(MonoBehaviour) || t == typeof(Behaviour) || t == typeof(Component) || t == typeof(Object) || t == typeof(object);
		}

		static bool IsStandIn(Type t) { return t.Assembly == typeof(Object).Assembly; }

		// Fields Unity would serialize on a game script: public or [SerializeField], not [NonSerialized], not readonly.
		static bool IsSerialized(FieldInfo field) {
			if (field.IsStatic || field.IsInitOnly || field.IsLiteral || field.IsNotSerialized) return false;
			if (typeof(Delegate).IsAssignableFrom(field.FieldType)) return false;
			return field.IsPublic || field.IsDefined(typeof(SerializeField), true);
		}

		static bool IsPlainSerializableClass(Type type) {
			return type.IsClass && !type.IsAbstract && type.IsSerializable && !typeof(Object).IsAssignableFrom(type)
				&& !typeof(Delegate).IsAssignableFrom(type) && !typeof(IEnumerable).IsAssignableFrom(type)
				&& type.Assembly != typeof(object).Assembly;
		}

		internal static void ReplaceWithRectTransform(GameObject go) {
			Transform old = go.m_Transform;
			GameObject previous = Component.s_ConstructingOwner;
			Component.s_ConstructingOwner = go;
			RectTransform rect;
			try {
				rect = (RectTransform)Activator.CreateInstance(typeof(RectTransform), true);
			} finally {
				Component.s_ConstructingOwner = previous;
			}
			rect.m_GameObject = go;
			rect.CopyLayoutFrom(old);
			rect.m_Parent = old.m_Parent;
			if (old.m_Parent != null) old.m_Parent.m_Children[old.m_Parent.m_Children.IndexOf(old)] = rect;
			foreach (Transform child in old.m_Children) {
				child.m_Parent = rect;
				rect.m_Children.Add(child);
			}
			old.m_Children.Clear();
			old.m_Destroyed = true;
			go.m_Components[go.m_Components.IndexOf(old)] = rect;
			int index = components.IndexOf(old);
			if (index >= 0) components[index] = rect;
			else components.Add(rect);
			go.m_Transform = rect;
		}

		// ---- destruction ----

		internal static void QueueDestroy(Object obj, float delay) {
			s_DestroyQueue.Add(new KeyValuePair<Object, double>(obj, Time.s_Time + Math.Max(0f, delay)));
		}

		static void ProcessDestroyQueue() {
			for (int round = 0; round < 100; round++) {
				List<Object> ready = new List<Object>();
				for (int i = 0; i < s_DestroyQueue.Count; i++) {
					if (s_DestroyQueue[i].Value <= Time.s_Time + 1e-6) {
						ready.Add(s_DestroyQueue[i].Key);
						s_DestroyQueue.RemoveAt(i);
						i--;
					}
				}
				if (ready.Count == 0) return;
				foreach (Object obj in ready) DestroyNow(obj);
			}
		}

		internal static void DestroyNow(Object obj) {
			if ((object)obj == null || obj.m_Destroyed) return;
			GameObject go = obj as GameObject;
			if (go != null) {
				DestroyGameObject(go);
				return;
			}
			if (obj is Transform) {
				Debug.LogError("Can't destroy Transform component of '" + obj.name + "'. If you want to destroy the game object, please call 'Destroy' on the game object instead. Destroying the transform component is not allowed.");
				return;
			}
			Component component = obj as Component;
			if (component != null) {
				Disable(component);
				if (component.m_Awoken) Messages.CallLifecycle(component, "OnDestroy");
				MarkDestroyed(component);
				if (component.m_GameObject != null) component.m_GameObject.m_Components.Remove(component);
				return;
			}
			obj.m_Destroyed = true;
		}

		static void DestroyGameObject(GameObject go) {
			List<GameObject> tree = new List<GameObject>();
			CollectTree(go.m_Transform, tree);
			foreach (GameObject g in tree) {
				foreach (Component component in g.m_Components.ToArray()) Disable(component);
			}
			foreach (GameObject g in tree) {
				foreach (Component component in g.m_Components.ToArray()) {
					if (component.m_Awoken && !component.m_Destroyed) Messages.CallLifecycle(component, "OnDestroy");
				}
			}
			foreach (GameObject g in tree) {
				g.m_Destroyed = true;
				foreach (Component component in g.m_Components) MarkDestroyed(component);
			}
			Transform parent = go.m_Transform.m_Parent;
			if (parent != null) parent.m_Children.Remove(go.m_Transform);
		}

		static void CollectTree(Transform t, List<GameObject> result) {
			result.Add(t.m_GameObject);
			foreach (Transform child in t.m_Children.ToArray()) CollectTree(child, result);
		}

		static void MarkDestroyed(Component component) {
			component.m_Destroyed = true;
			foreach (Coroutine coroutine in coroutines) {
				if (coroutine.m_Owner == component) coroutine.m_Done = true;
			}
		}

		// ---- coroutines ----

		// Runs a coroutine until its next yield and records what it waits for.
		internal static void Advance(Coroutine c) {
			for (int guard = 0; guard < 100000; guard++) {
				if (c.m_Done) return;
				if (c.m_Stack.Count == 0) {
					c.m_Done = true;
					return;
				}
				IEnumerator top = c.m_Stack.Peek();
				bool moved;
				try {
					moved = top.MoveNext();
				} catch (Exception e) {
					Debug.LogException(e);
					c.m_Done = true;
					return;
				}
				if (c.m_Done) return;
				if (!moved) {
					c.m_Stack.Pop();
					continue;
				}
				object current = top.Current;
				c.m_WaitFrame = Time.frameCount;
				c.m_WaitObject = current;
				if (current == null) {
					c.m_Wait = Wait.Frame;
				} else if (current is WaitForSeconds) {
					c.m_Wait = Wait.Seconds;
					c.m_WaitUntil = Time.s_Time + ((WaitForSeconds)current).m_Seconds;
				} else if (current is WaitForEndOfFrame) {
					c.m_Wait = Wait.EndOfFrame;
				} else if (current is WaitForFixedUpdate) {
					c.m_Wait = Wait.FixedUpdate;
				} else if (current is Coroutine) {
					if (((Coroutine)current).m_Done) continue;
					c.m_Wait = Wait.Coroutine;
				} else if (current is CustomYieldInstruction) {
					if (!((CustomYieldInstruction)current).keepWaiting) continue;
					c.m_Wait = Wait.Custom;
				} else if (current is AsyncOperation) {
					c.m_Wait = Wait.Async;
				} else if (current is IEnumerator) {
					c.m_Stack.Push((IEnumerator)current);
					continue;
				} else {
					c.m_Wait = Wait.Frame;
				}
				return;
			}
		}

		static void ResumeCoroutines() {
			foreach (Coroutine c in coroutines.ToArray()) {
				if (c.m_Done) continue;
				if (c.m_Owner.m_Destroyed || !c.m_Owner.m_GameObject.activeInHierarchy) {
					c.m_Done = true;
					continue;
				}
				bool ready = false;
				bool laterFrame = Time.frameCount > c.m_WaitFrame;
				try {
					switch (c.m_Wait) {
						case Wait.Frame: ready = laterFrame; break;
						case Wait.Seconds: ready = laterFrame && Time.s_Time >= c.m_WaitUntil - 1e-6; break;
						case Wait.Coroutine: ready = ((Coroutine)c.m_WaitObject).m_Done; break;
						case Wait.Custom: ready = laterFrame && !((CustomYieldInstruction)c.m_WaitObject).keepWaiting; break;
						case Wait.Async: ready = ((AsyncOperation)c.m_WaitObject).isDone; break;
					}
				} catch (Exception e) {
					Debug.LogException(e);
					c.m_Done = true;
					continue;
				}
				if (ready) Advance(c);
			}
		}

		static void ResumeWaiting(Wait kind) {
			foreach (Coroutine c in coroutines.ToArray()) {
				if (c.m_Done || c.m_Wait != kind) continue;
				if (c.m_Owner.m_Destroyed || !c.m_Owner.m_GameObject.activeInHierarchy) {
					c.m_Done = true;
					continue;
				}
				Advance(c);
			}
		}

		// ---- Instantiate ----

		internal static Object Clone(Object original, Transform parent, bool worldPositionStays, bool setPose, Vector3 position, Quaternion rotation) {
			if (original == null) throw new ArgumentException("The Object you want to instantiate is null.");
			GameObject sourceRoot = original as GameObject;
			if (sourceRoot == null && original is Component) sourceRoot = ((Component)original).m_GameObject;
			if (sourceRoot == null) {
				Object copy = original.MemberwiseCloneWithNewId();
				copy.name = original.name + "(Clone)";
				return copy;
			}

			Dictionary<Object, Object> map = new Dictionary<Object, Object>(ReferenceEqualityComparer.Instance);
			List<KeyValuePair<Component, Component>> pairs = new List<KeyValuePair<Component, Component>>();
			GameObject cloneRoot;
			deferLifecycle++;
			try {
				cloneRoot = CloneTree(sourceRoot, null, map, pairs);
				foreach (KeyValuePair<Component, Component> pair in pairs) CopyComponent(pair.Key, pair.Value, map);
				cloneRoot.name = sourceRoot.name + "(Clone)";
				Transform t = cloneRoot.m_Transform;
				if (setPose) {
					if (parent != null) t.SetParent(parent, false);
					t.position = position;
					t.rotation = rotation;
				} else if (parent != null && !worldPositionStays) {
					t.SetParent(parent, false);
				} else {
					t.position = sourceRoot.m_Transform.position;
					t.rotation = sourceRoot.m_Transform.rotation;
					if (parent != null) t.SetParent(parent, true);
				}
			} finally {
				deferLifecycle--;
			}
			if (deferLifecycle == 0) {
				List<GameObject> tree = new List<GameObject>();
				CollectTree(cloneRoot.m_Transform, tree);
				foreach (GameObject go in tree) {
					foreach (Component component in go.m_Components.ToArray()) {
						if (go.IsLive) AwakeAndEnable(component);
					}
				}
			}
			return original is Component ? map[original] : cloneRoot;
		}

		static GameObject CloneTree(GameObject source, Transform parent, Dictionary<Object, Object> map, List<KeyValuePair<Component, Component>> pairs) {
			GameObject clone = new GameObject(source.name, source.m_Transform is RectTransform);
			clone.m_ActiveSelf = source.m_ActiveSelf;
			clone.tag = source.tag;
			clone.layer = source.layer;
			map[source] = clone;
			Transform t = clone.m_Transform;
			t.CopyLayoutFrom(source.m_Transform);
			map[source.m_Transform] = t;
			if (parent != null) {
				t.m_Parent = parent;
				parent.m_Children.Add(t);
			}
			foreach (Component component in source.m_Components) {
				if (component is Transform || component.m_Destroyed) continue;
				Component copy = CreateComponent(clone, component.GetType());
				map[component] = copy;
				pairs.Add(new KeyValuePair<Component, Component>(component, copy));
			}
			foreach (Transform child in source.m_Transform.m_Children) {
				if (!child.m_Destroyed) CloneTree(child.m_GameObject, t, map, pairs);
			}
			return clone;
		}

		// Stand-in components copy every field; game scripts copy the fields Unity serializes. References into the cloned tree are remapped.
		static void CopyComponent(Component source, Component target, Dictionary<Object, Object> map) {
			Behaviour sourceBehaviour = source as Behaviour;
			if (sourceBehaviour != null) ((Behaviour)target).m_Enabled = sourceBehaviour.m_Enabled;
			for (Type t = source.GetType(); t != null && !IsEngineBase(t); t = t.BaseType) {
				bool standIn = IsStandIn(t);
				foreach (FieldInfo field in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)) {
					if (field.IsLiteral || (!standIn && !IsSerialized(field))) continue;
					field.SetValue(target, CloneValue(field.GetValue(source), map, 0));
				}
			}
		}

		static object CloneValue(object value, Dictionary<Object, Object> map, int depth) {
			if (value == null) return null;
			Object unityObject = value as Object;
			if (unityObject != null) {
				Object mapped;
				return map.TryGetValue(unityObject, out mapped) ? mapped : value;
			}
			Type type = value.GetType();
			// Structs are returned as they are, so object references inside a serializable struct
			// keep pointing into the source tree; Unity's Instantiate remaps those references as
			// well.
			if (type.IsPrimitive || type.IsEnum || value is string || type.IsValueType) return value;
			UnityEventBase unityEvent = value as UnityEventBase;
			if (unityEvent != null) return unityEvent.CloneForInstantiate();
			if (depth > 7) return value;
			Array array = value as Array;
			if (array != null) {
				if (array.Rank != 1) return value;
				Array copy = Array.CreateInstance(type.GetElementType(), array.Length);
				for (int i = 0; i < array.Length; i++) copy.SetValue(CloneValue(array.GetValue(i), map, depth + 1), i);
				return copy;
			}
			if (type.IsGenericType && type.GetGenericTypeDefinition() == typeof(List<>)) {
				IList list = (IList)Activator.CreateInstance(type);
				foreach (object item in (IList)value) list.Add(CloneValue(item, map, depth + 1));
				return list;
			}
			if (IsPlainSerializableClass(type)) {
				object copy = System.Runtime.CompilerServices.RuntimeHelpers.GetUninitializedObject(type);
				for (Type t = type; t != null && t != typeof(object); t = t.BaseType) {
					foreach (FieldInfo field in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)) {
						field.SetValue(copy, CloneValue(field.GetValue(value), map, depth + 1));
					}
				}
				return copy;
			}
			// Values of types Unity does not serialize, such as a Dictionary in a public field,
			// are shared with the source here; in Unity the clone keeps what its own field
			// initializer gave.
			return value;
		}
	}
}
