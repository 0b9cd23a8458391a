// Stand-in for Unity's GameObject: a component list, active state, tag/layer, scene membership, Find and SendMessage by reflection.
using System;
using System.Collections.Generic;
using UnityEngine.SceneManagement;

namespace UnityEngine {
	public enum SendMessageOptions {
		RequireReceiver = 0,
		DontRequireReceiver = 1
	}

	public sealed class GameObject : Object {
		internal readonly List<Component> m_Components = new List<Component>();
		internal Transform m_Transform;
		internal bool m_ActiveSelf = true;
		internal int m_SceneHandle;
		internal bool m_IsAsset;
		string m_Tag = "Untagged";

		public GameObject() : this("New Game Object") { }

		public GameObject(string name) : this(name, false) { }

		internal GameObject(string name, bool rectTransform) {
			this.name = name;
			m_SceneHandle = SceneManager.HandleForNewObjects;
			EngineHost.gameObjects.Add(this);
			m_Transform = (Transform)EngineHost.CreateComponent(this, rectTransform ? typeof(RectTransform) : typeof(Transform));
		}

		public Transform transform { get { return m_Transform; } }
		public GameObject gameObject { get { return this; } }

		/// <summary>
		/// Any string is accepted as a tag here and null becomes Untagged; Unity throws a
		/// UnityException for a tag not defined in the Tag Manager.
		/// </summary>
		public string tag { get { return m_Tag; } set { m_Tag = value ?? "Untagged"; } }
		/// <summary>
		/// Any int is stored here; Unity rejects a layer outside 0 to 31 with a logged error.
		/// </summary>
		public int layer { get; set; }

		public bool activeSelf { get { return m_ActiveSelf; } }

		public bool activeInHierarchy {
			get {
				if (m_Destroyed) return false;
				for (Transform t = m_Transform; t != null; t = t.m_Parent) {
					if (!t.m_GameObject.m_ActiveSelf) return false;
				}
				return true;
			}
		}

		internal GameObject RootGameObject {
			get {
				Transform t = m_Transform;
				while (t.m_Parent != null) t = t.m_Parent;
				return t.m_GameObject;
			}
		}

		// Active in the hierarchy and part of a scene (not a prefab made with EngineHost.MakePrefab): receives lifecycle messages.
		internal bool IsLive { get { return activeInHierarchy && !RootGameObject.m_IsAsset; } }

		public void SetActive(bool value) {
			// A destroyed object ignores the call here; in Unity, calling SetActive on a destroyed
			// GameObject throws MissingReferenceException.
			if (m_Destroyed || m_ActiveSelf == value) return;
			List<KeyValuePair<GameObject, bool>> before = EngineHost.LiveStates(this);
			m_ActiveSelf = value;
			EngineHost.ApplyLiveChanges(before);
		}

		public T AddComponent<T>() where T : Component { return (T)AddComponent(typeof(T)); }

		public Component AddComponent(Type componentType) {
			if (m_Destroyed) {
				Debug.LogError("Cannot add component " + componentType.Name + " to a destroyed GameObject");
				return null;
			}
			if (componentType == null || !typeof(Component).IsAssignableFrom(componentType) || componentType.IsAbstract) {
				Debug.LogError("AddComponent asking for invalid type " + (componentType == null ? "null" : componentType.Name));
				return null;
			}
			if (typeof(Transform).IsAssignableFrom(componentType)) {
				if (componentType == typeof(RectTransform) && !(m_Transform is RectTransform)) {
					EngineHost.ReplaceWithRectTransform(this);
					return m_Transform;
				}
				return null;
			}
			foreach (RequireComponent require in componentType.GetCustomAttributes(typeof(RequireComponent), true)) {
				if (require.m_Type0 != null && GetComponent(require.m_Type0) == null) AddComponent(require.m_Type0);
			}
			Component component = EngineHost.CreateComponent(this, componentType);
			EngineHost.InitSerializedDefaults(component);
			if (EngineHost.deferLifecycle == 0 && IsLive) EngineHost.AwakeAndEnable(component);
			return component;
		}

		public T GetComponent<T>() {
			foreach (Component component in m_Components) {
				if (!component.m_Destroyed && component is T) return (T)(object)component;
			}
			return default(T);
		}

		public Component GetComponent(Type type) {
			foreach (Component component in m_Components) {
				if (!component.m_Destroyed && type.IsInstanceOfType(component)) return component;
			}
			return null;
		}

		public Component GetComponent(string type) {
			foreach (Component component in m_Components) {
				if (component.m_Destroyed) continue;
				for (Type t = component.GetType(); t != null && t != typeof(Object); t = t.BaseType) {
					if (t.Name == type || t.FullName == type) return component;
				}
			}
			return null;
		}

		public T[] GetComponents<T>() {
			List<T> result = new List<T>();
			GetComponents(result);
			return result.ToArray();
		}

		public void GetComponents<T>(List<T> results) {
			results.Clear();
			foreach (Component component in m_Components) {
				if (!component.m_Destroyed && component is T) results.Add((T)(object)component);
			}
		}

		public T GetComponentInChildren<T>(bool includeInactive = false) {
			Component found = GetComponentInChildren(typeof(T), includeInactive);
			return found == null ? default(T) : (T)(object)found;
		}

		public Component GetComponentInChildren(Type type, bool includeInactive = false) {
			List<Component> found = new List<Component>();
			CollectInChildren(m_Transform, type, includeInactive, found, true);
			return found.Count > 0 ? found[0] : null;
		}

		public T[] GetComponentsInChildren<T>(bool includeInactive = false) {
			List<Component> found = new List<Component>();
			CollectInChildren(m_Transform, typeof(T), includeInactive, found, false);
			T[] result = new T[found.Count];
			for (int i = 0; i < found.Count; i++) result[i] = (T)(object)found[i];
			return result;
		}

		static bool CollectInChildren(Transform t, Type type, bool includeInactive, List<Component> found, bool firstOnly) {
			GameObject go = t.m_GameObject;
			if (!includeInactive && !go.activeInHierarchy) return false;
			foreach (Component component in go.m_Components) {
				if (!component.m_Destroyed && type.IsInstanceOfType(component)) {
					found.Add(component);
					if (firstOnly) return true;
				}
			}
			foreach (Transform child in t.m_Children.ToArray()) {
				if (CollectInChildren(child, type, includeInactive, found, firstOnly)) return true;
			}
			return false;
		}

		public T GetComponentInParent<T>(bool includeInactive = false) {
			Component found = GetComponentInParent(typeof(T), includeInactive);
			return found == null ? default(T) : (T)(object)found;
		}

		public Component GetComponentInParent(Type type, bool includeInactive = false) {
			for (Transform t = m_Transform; t != null; t = t.m_Parent) {
				if (!includeInactive && !t.m_GameObject.activeInHierarchy) continue;
				Component found = t.m_GameObject.GetComponent(type);
				if (found != null) return found;
			}
			return null;
		}

		public void SendMessage(string methodName) { Messages.Send(this, methodName, null, false, SendMessageOptions.RequireReceiver, 0); }
		public void SendMessage(string methodName, object value) { Messages.Send(this, methodName, value, true, SendMessageOptions.RequireReceiver, 0); }
		public void SendMessage(string methodName, SendMessageOptions options) { Messages.Send(this, methodName, null, false, options, 0); }
		public void SendMessage(string methodName, object value, SendMessageOptions options) { Messages.Send(this, methodName, value, true, options, 0); }

		// Active objects only; "a/b" walks a path from an object named "a" ("/a/b" from a root).
		public static GameObject Find(string name) {
			if (name == null) return null;
			if (name.IndexOf('/') < 0) {
				foreach (GameObject go in EngineHost.gameObjects.ToArray()) {
					if (go.name == name && go.IsLive) return go;
				}
				return null;
			}
			bool rootOnly = name.StartsWith("/");
			string[] parts = name.Split(new char[] { '/' }, StringSplitOptions.RemoveEmptyEntries);
			if (parts.Length == 0) return null;
			string rest = string.Join("/", parts, 1, parts.Length - 1);
			foreach (GameObject go in EngineHost.gameObjects.ToArray()) {
				if (go.name != parts[0] || !go.IsLive || (rootOnly && go.m_Transform.m_Parent != null)) continue;
				Transform found = rest.Length == 0 ? go.m_Transform : go.m_Transform.Find(rest);
				if (found != null && found.m_GameObject.IsLive) return found.m_GameObject;
			}
			return null;
		}
	}
}
