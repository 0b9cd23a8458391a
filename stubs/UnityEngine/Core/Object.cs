// Stand-in for UnityEngine.Object: instance ids, names, "destroyed equals null", Destroy, Instantiate (clones a tree, remapping inner references) and FindObjectsOfType.
using System;
using System.Collections.Generic;

namespace UnityEngine {
	public class Object {
		static int s_NextInstanceID;

		int m_InstanceID = --s_NextInstanceID;
		string m_Name = "";
		internal bool m_Destroyed;

		public string name {
			get {
				Component component = this as Component;
				if ((object)component != null && (object)component.m_GameObject != null) return component.m_GameObject.name;
				return m_Name;
			}
			set {
				Component component = this as Component;
				if ((object)component != null && (object)component.m_GameObject != null) component.m_GameObject.name = value;
				else m_Name = value;
			}
		}

		public override int GetHashCode() { return m_InstanceID; }

		public override bool Equals(object other) {
			Object otherObject = other as Object;
			if ((object)otherObject == null && other != null) return false;
			return CompareBaseObjects(this, otherObject);
		}

		public override string ToString() {
			if (m_Destroyed) return "null";
			return name + " (" + GetType().FullName + ")";
		}

		static bool CompareBaseObjects(Object lhs, Object rhs) {
			bool lhsNull = (object)lhs == null;
			bool rhsNull = (object)rhs == null;
			if (lhsNull && rhsNull) return true;
			if (rhsNull) return lhs.m_Destroyed;
			if (lhsNull) return rhs.m_Destroyed;
			return ReferenceEquals(lhs, rhs);
		}

		public static implicit operator bool(Object exists) { return !CompareBaseObjects(exists, null); }
		public static bool operator ==(Object x, Object y) { return CompareBaseObjects(x, y); }
		public static bool operator !=(Object x, Object y) { return !CompareBaseObjects(x, y); }

		// Destroyed at the end of the current (or next) EngineHost.Step, after t seconds of game time.
		public static void Destroy(Object obj, float t = 0f) {
			if (obj == null) return;
			EngineHost.QueueDestroy(obj, t);
		}

		/// <summary>
		/// allowDestroyingAssets is ignored here, so assets are destroyed like any other object;
		/// Unity refuses to destroy an asset unless it is true and logs an error instead.
		/// </summary>
		public static void DestroyImmediate(Object obj, bool allowDestroyingAssets = false) {
			if (obj == null) return;
			EngineHost.DestroyNow(obj);
		}

		public static void DontDestroyOnLoad(Object target) {
			if (target == null) return;
			GameObject go = target as GameObject;
			if (go == null && target is Component) go = ((Component)target).gameObject;
			if (go == null) return;
			// This stub moves the whole root of a child object, or of a component's object, to
			// DontDestroyOnLoad; Unity honours this only for root GameObjects or components on
			// them, and otherwise logs a message and leaves the object in its scene.
			go.RootGameObject.m_SceneHandle = SceneManagement.SceneManager.DontDestroyOnLoadHandle;
		}

		public static Object Instantiate(Object original) {
			return EngineHost.Clone(original, null, false, false, Vector3.zero, Quaternion.identity);
		}

		public static Object Instantiate(Object original, Transform parent) {
			return EngineHost.Clone(original, parent, false, false, Vector3.zero, Quaternion.identity);
		}

		public static Object Instantiate(Object original, Vector3 position, Quaternion rotation) {
			return EngineHost.Clone(original, null, false, true, position, rotation);
		}

		public static Object Instantiate(Object original, Vector3 position, Quaternion rotation, Transform parent) {
			return EngineHost.Clone(original, parent, false, true, position, rotation);
		}

		public static T Instantiate<T>(T original) where T : Object {
			return (T)Instantiate((Object)original);
		}

		public static T Instantiate<T>(T original, Transform parent) where T : Object {
			return (T)Instantiate((Object)original, parent);
		}

		public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation) where T : Object {
			return (T)Instantiate((Object)original, position, rotation);
		}

		public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation, Transform parent) where T : Object {
			return (T)Instantiate((Object)original, position, rotation, parent);
		}

		internal Object MemberwiseCloneWithNewId() {
			Object copy = (Object)MemberwiseClone();
			copy.m_InstanceID = --s_NextInstanceID;
			copy.m_Destroyed = false;
			return copy;
		}

		// Active objects only: components on GameObjects active in the hierarchy (disabled components included), or active GameObjects.
		public static Object[] FindObjectsOfType(Type type) {
			List<Object> found = new List<Object>();
			if (typeof(GameObject).IsAssignableFrom(type)) {
				foreach (GameObject go in EngineHost.gameObjects.ToArray()) {
					if (go.IsLive) found.Add(go);
				}
			} else {
				foreach (Component component in EngineHost.components.ToArray()) {
					if (!component.m_Destroyed && type.IsInstanceOfType(component) && component.m_GameObject != null && component.m_GameObject.IsLive) found.Add(component);
				}
			}
			Type elementType = typeof(Object).IsAssignableFrom(type) ? type : typeof(Object);
			Object[] result = (Object[])Array.CreateInstance(elementType, found.Count);
			for (int i = 0; i < found.Count; i++) result[i] = found[i];
			return result;
		}

		public static Object FindObjectOfType(Type type) {
			Object[] found = FindObjectsOfType(type);
			return found.Length > 0 ? found[0] : null;
		}

		public static T[] FindObjectsOfType<T>() where T : Object {
			Object[] found = FindObjectsOfType(typeof(T));
			T[] result = new T[found.Length];
			for (int i = 0; i < found.Length; i++) result[i] = (T)found[i];
			return result;
		}

		public static T FindObjectOfType<T>() where T : Object {
			return (T)FindObjectOfType(typeof(T));
		}
	}
}
