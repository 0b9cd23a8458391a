// Stand-in for Unity's script messaging: finds methods by name (public or not, most-derived declaration first, cached per type) for lifecycle calls and SendMessage.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine {
	internal static class Messages {
		const BindingFlags Flags = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;
		static readonly Dictionary<KeyValuePair<Type, string>, MethodInfo[]> s_Cache = new Dictionary<KeyValuePair<Type, string>, MethodInfo[]>();

		// Methods with that name taking 0 or 1 parameters, most-derived class first.
		internal static MethodInfo[] Find(Type type, string name) {
			KeyValuePair<Type, string> key = new KeyValuePair<Type, string>(type, name);
			MethodInfo[] methods;
			lock (s_Cache) {
				if (s_Cache.TryGetValue(key, out methods)) return methods;
			}
			List<MethodInfo> found = new List<MethodInfo>();
			for (Type t = type; t != null && t != typeof(object); t = t.BaseType) {
				foreach (MethodInfo method in t.GetMethods(Flags)) {
					if (method.Name == name && !method.IsGenericMethodDefinition && method.GetParameters().Length <= 1) found.Add(method);
				}
			}
			methods = found.ToArray();
			lock (s_Cache) {
				s_Cache[key] = methods;
			}
			return methods;
		}

		internal static MethodInfo FindParameterless(Type type, string name) {
			foreach (MethodInfo method in Find(type, name)) {
				if (method.GetParameters().Length == 0) return method;
			}
			return null;
		}

		// The method SendMessage would call for this argument: one parameter accepting it, else none.
		internal static MethodInfo FindForCall(Type type, string name, object value, bool hasValue) {
			MethodInfo[] methods = Find(type, name);
			if (hasValue) {
				foreach (MethodInfo method in methods) {
					ParameterInfo[] parameters = method.GetParameters();
					if (parameters.Length != 1) continue;
					Type parameterType = parameters[0].ParameterType;
					if (value == null ? (!parameterType.IsValueType || Nullable.GetUnderlyingType(parameterType) != null) : parameterType.IsInstanceOfType(value)) return method;
				}
			}
			foreach (MethodInfo method in methods) {
				if (method.GetParameters().Length == 0) return method;
			}
			return null;
		}

		internal static object Invoke(object target, MethodInfo method, object[] args) {
			try {
				return method.Invoke(target, args);
			} catch (TargetInvocationException e) {
				Debug.LogException(e.InnerException ?? e);
			} catch (Exception e) {
				Debug.LogException(e);
			}
			return null;
		}

		// Lifecycle message with no parameters; an IEnumerator result is started as a coroutine (IEnumerator Start()).
		internal static void CallLifecycle(Component component, string name) {
			MethodInfo method = FindParameterless(component.GetType(), name);
			if (method == null) return;
			object result = Invoke(component, method, null);
			IEnumerator routine = result as IEnumerator;
			MonoBehaviour behaviour = component as MonoBehaviour;
			if (routine != null && behaviour != null && !behaviour.m_Destroyed) behaviour.StartCoroutine(routine);
		}

		internal static bool HasLifecycle(Type type, string name) { return FindParameterless(type, name) != null; }

		// direction 0: this object only; 1: this and its children (BroadcastMessage); -1: this and its parents (SendMessageUpwards).
		internal static void Send(GameObject go, string methodName, object value, bool hasValue, SendMessageOptions options, int direction) {
			List<GameObject> targets = new List<GameObject>();
			if (direction > 0) CollectTree(go.m_Transform, targets);
			else if (direction < 0) {
				for (Transform t = go.m_Transform; t != null; t = t.m_Parent) targets.Add(t.m_GameObject);
			} else targets.Add(go);

			bool received = false;
			foreach (GameObject target in targets) {
				if (!target.activeInHierarchy) continue;
				foreach (Component component in target.m_Components.ToArray()) {
					MonoBehaviour behaviour = component as MonoBehaviour;
					if (behaviour == null || behaviour.m_Destroyed) continue;
					MethodInfo method = FindForCall(behaviour.GetType(), methodName, value, hasValue);
					if (method == null) {
						if (Find(behaviour.GetType(), methodName).Length > 0) {
							received = true;
							Debug.LogError("Failed to call function " + methodName + " of class " + behaviour.GetType().Name + "\nCalling function " + methodName + " with no parameters but the function requires 1.");
						}
						continue;
					}
					received = true;
					object[] args = method.GetParameters().Length == 1 ? new object[] { value } : null;
					IEnumerator routine = Invoke(behaviour, method, args) as IEnumerator;
					if (routine != null && !behaviour.m_Destroyed && behaviour.m_GameObject.activeInHierarchy) behaviour.StartCoroutine(routine);
				}
			}
			if (!received && options == SendMessageOptions.RequireReceiver) {
				Debug.LogError("SendMessage " + methodName + " has no receiver!");
			}
		}

		static void CollectTree(Transform t, List<GameObject> result) {
			result.Add(t.m_GameObject);
			foreach (Transform child in t.m_Children.ToArray()) CollectTree(child, result);
		}
	}
}
