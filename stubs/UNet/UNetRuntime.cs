// Stand-in driver for UNet in one process (not a Unity name): delivers queued messages, polls SyncVar hooks and LAN discovery each frame, keeps [ClientRpc] bodies to clients, and clears UNet state on EngineHost.Reset.
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.CompilerServices;
using HarmonyLib;
using UnityEngine.Networking.Match;
using UnityEngine.SceneManagement;

namespace UnityEngine.Networking {
	internal static class UNetRuntime {
		struct Pending {
			public NetworkConnection target;
			public short msgType;
			public byte[] data;
		}

		class HookedField {
			public FieldInfo field;
			public MethodInfo hook;
		}

		static readonly Queue<Pending> s_Queue = new Queue<Pending>();
		static readonly Dictionary<Type, HookedField[]> s_HooksByType = new Dictionary<Type, HookedField[]>();
		static readonly Dictionary<NetworkBehaviour, object[]> s_Seen = new Dictionary<NetworkBehaviour, object[]>(ReferenceEqualityComparer.Instance);

		[ModuleInitializer]
		internal static void Init() {
			EngineHost.PreUpdate += PreUpdate;
			EngineHost.ResetHooks += Reset;
			SceneManager.sceneLoaded += (scene, mode) => NetworkManager.OnSceneLoaded(scene.name);
		}

		static void PreUpdate() {
			Pump();
			PollSyncVarHooks();
			NetworkDiscovery.PollAll();
		}

		static void Reset() {
			s_Queue.Clear();
			s_Seen.Clear();
			NetworkServer.ResetStatics();
			NetworkClient.ResetStatics();
			ClientScene.ResetStatics();
			NetworkManager.ResetStatics();
			NetworkDiscovery.ResetStatics();
			NetworkMatch.ResetStatics();
		}

		static bool s_RpcsPatched;

		// As the weaver makes them, a [ClientRpc] body runs on clients: on a server with no local
		// client (a dedicated server) calling one runs nothing. Patched once, when a server starts;
		// with no network at all the body still runs as a plain call.
		internal static void KeepClientRpcsToClients() {
			if (s_RpcsPatched) {
				return;
			}
			s_RpcsPatched = true;
			Harmony harmony = new Harmony("UNet stand-in");
			HarmonyMethod prefix = new HarmonyMethod(typeof(UNetRuntime).GetMethod("RunsOnThisClient", BindingFlags.Static | BindingFlags.NonPublic));
			const BindingFlags all = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;
			foreach (Assembly assembly in AppDomain.CurrentDomain.GetAssemblies()) {
				if (Array.Find(assembly.GetReferencedAssemblies(), name => name.Name == "Stubs") == null) {
					continue;
				}
				foreach (Type type in assembly.GetTypes()) {
					if (!typeof(NetworkBehaviour).IsAssignableFrom(type) || type.ContainsGenericParameters) {
						continue;
					}
					foreach (MethodInfo method in type.GetMethods(all)) {
						if (Attribute.IsDefined(method, typeof(ClientRpcAttribute))) {
							harmony.Patch(method, prefix);
						}
					}
				}
			}
		}

		static bool RunsOnThisClient() {
			return NetworkClient.active || !NetworkServer.active;
		}

		internal static void Enqueue(NetworkConnection target, short msgType, byte[] data) {
			Pending pending = new Pending();
			pending.target = target;
			pending.msgType = msgType;
			pending.data = data;
			s_Queue.Enqueue(pending);
		}

		// Closes both ends of the link; the other end gets a Disconnect message.
		internal static void Disconnect(NetworkConnection conn) {
			if (!conn.connected) {
				return;
			}
			conn.connected = false;
			NetworkConnection peer = conn.peer;
			if (conn.isServerSide) {
				NetworkServer.RemoveConnection(conn);
			}
			if (peer != null && peer.connected) {
				peer.connected = false;
				if (peer.isServerSide) {
					NetworkServer.RemoveConnection(peer);
				}
				Enqueue(peer, MsgType.Disconnect, new byte[0]);
			}
		}

		// Delivers queued messages to their handlers, including those sent while delivering.
		internal static void Pump() {
			int budget = 100000;
			while (s_Queue.Count > 0 && budget-- > 0) {
				Pending pending = s_Queue.Dequeue();
				NetworkConnection target = pending.target;
				if (target.handlers == null || (!target.connected && pending.msgType != MsgType.Disconnect)) {
					continue;
				}
				NetworkMessageDelegate handler;
				if (!target.handlers.TryGetValue(pending.msgType, out handler)) {
					if (pending.msgType > MsgType.Highest) {
						Debug.LogError("Unknown message ID " + pending.msgType + " connId:" + target.connectionId);
					}
					continue;
				}
				NetworkMessage msg = new NetworkMessage();
				msg.conn = target;
				msg.reader = new NetworkReader(pending.data);
				try {
					handler(msg);
				} catch (Exception e) {
					Debug.LogError("Exception in message handler " + pending.msgType + ": " + e);
				}
			}
		}

		// Scene objects (active or not, prefabs excluded) that have a NetworkIdentity or a NetworkBehaviour.
		internal static List<GameObject> SceneNetworkObjects() {
			List<GameObject> found = new List<GameObject>();
			foreach (Component component in EngineHost.components.ToArray()) {
				if (!(component is NetworkIdentity) && !(component is NetworkBehaviour)) {
					continue;
				}
				GameObject go = component.m_GameObject;
				if (component.m_Destroyed || go == null || go.RootGameObject.m_IsAsset || found.Contains(go)) {
					continue;
				}
				found.Add(go);
			}
			return found;
		}

		// A client receiving a SyncVar update calls its hook: for each live NetworkBehaviour, a changed
		// hooked field calls the hook with the new value; the first value seen is only recorded.
		internal static void PollSyncVarHooks() {
			List<NetworkBehaviour> gone = null;
			foreach (KeyValuePair<NetworkBehaviour, object[]> entry in s_Seen) {
				if (entry.Key.m_Destroyed) {
					(gone = gone ?? new List<NetworkBehaviour>()).Add(entry.Key);
				}
			}
			if (gone != null) {
				foreach (NetworkBehaviour behaviour in gone) {
					s_Seen.Remove(behaviour);
				}
			}
			foreach (Component component in EngineHost.components.ToArray()) {
				NetworkBehaviour behaviour = component as NetworkBehaviour;
				if (behaviour == null || behaviour.m_Destroyed || behaviour.m_GameObject == null || behaviour.m_GameObject.RootGameObject.m_IsAsset) {
					continue;
				}
				HookedField[] hooked = HooksOf(behaviour.GetType());
				if (hooked.Length == 0) {
					continue;
				}
				object[] seen;
				if (!s_Seen.TryGetValue(behaviour, out seen)) {
					seen = new object[hooked.Length];
					for (int i = 0; i < hooked.Length; i++) {
						seen[i] = hooked[i].field.GetValue(behaviour);
					}
					s_Seen[behaviour] = seen;
					continue;
				}
				for (int i = 0; i < hooked.Length; i++) {
					object value = hooked[i].field.GetValue(behaviour);
					if (Equals(value, seen[i])) {
						continue;
					}
					seen[i] = value;
					try {
						hooked[i].hook.Invoke(behaviour, new object[] { value });
					} catch (TargetInvocationException e) {
						Debug.LogError("Exception in SyncVar hook " + hooked[i].hook.Name + ": " + e.InnerException);
					}
					// The hook may itself set the field (as UNet hooks do); that is not a new change.
					seen[i] = hooked[i].field.GetValue(behaviour);
				}
			}
		}

		static HookedField[] HooksOf(Type type) {
			HookedField[] hooked;
			if (s_HooksByType.TryGetValue(type, out hooked)) {
				return hooked;
			}
			List<HookedField> found = new List<HookedField>();
			const BindingFlags all = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;
			for (Type t = type; t != null && t != typeof(NetworkBehaviour); t = t.BaseType) {
				foreach (FieldInfo field in t.GetFields(all)) {
					SyncVarAttribute attribute = (SyncVarAttribute)Attribute.GetCustomAttribute(field, typeof(SyncVarAttribute));
					if (attribute == null || string.IsNullOrEmpty(attribute.hook)) {
						continue;
					}
					MethodInfo hook = FindHook(type, attribute.hook, field.FieldType);
					if (hook == null) {
						Debug.LogError("SyncVar hook " + attribute.hook + "(" + field.FieldType.Name + ") not found on " + type.Name);
						continue;
					}
					HookedField entry = new HookedField();
					entry.field = field;
					entry.hook = hook;
					found.Add(entry);
				}
			}
			hooked = found.ToArray();
			s_HooksByType[type] = hooked;
			return hooked;
		}

		static MethodInfo FindHook(Type type, string name, Type valueType) {
			const BindingFlags all = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;
			for (Type t = type; t != null; t = t.BaseType) {
				foreach (MethodInfo method in t.GetMethods(all)) {
					if (method.Name != name) {
						continue;
					}
					ParameterInfo[] parameters = method.GetParameters();
					if (parameters.Length == 1 && parameters[0].ParameterType.IsAssignableFrom(valueType)) {
						return method;
					}
				}
			}
			return null;
		}
	}
}
