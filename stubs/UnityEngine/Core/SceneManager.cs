// Stand-in for UnityEngine.SceneManagement: scenes are built by the builders registered with EngineHost.RegisterScene.
using System;
using System.Collections.Generic;
using UnityEngine.Events;

namespace UnityEngine.SceneManagement {
	public enum LoadSceneMode {
		/// <summary>
		/// Only Single is defined; Unity also has Additive, which this stub cannot load.
		/// </summary>
		Single = 0
	}

	public struct Scene {
		readonly int m_Handle;

		internal Scene(int handle) { m_Handle = handle; }

		internal SceneManager.SceneData Data {
			get {
				SceneManager.SceneData data;
				return SceneManager.s_Scenes.TryGetValue(m_Handle, out data) ? data : null;
			}
		}

		public string name { get { return Data != null ? Data.name : null; } }

		public GameObject[] GetRootGameObjects() {
			List<GameObject> roots = new List<GameObject>();
			foreach (GameObject go in EngineHost.gameObjects) {
				if (!go.m_Destroyed && go.m_Transform.m_Parent == null && !go.m_IsAsset && go.m_SceneHandle == m_Handle) roots.Add(go);
			}
			return roots.ToArray();
		}

		public static bool operator ==(Scene lhs, Scene rhs) { return lhs.m_Handle == rhs.m_Handle; }
		public static bool operator !=(Scene lhs, Scene rhs) { return lhs.m_Handle != rhs.m_Handle; }
		public override bool Equals(object other) { return other is Scene && ((Scene)other).m_Handle == m_Handle; }
		public override int GetHashCode() { return m_Handle; }
	}

	public class SceneManager {
		internal sealed class SceneData {
			public int handle;
			public string name;
			public bool loaded;
		}

		internal const int DontDestroyOnLoadHandle = -1;
		internal static readonly Dictionary<int, SceneData> s_Scenes = new Dictionary<int, SceneData>();
		static readonly List<KeyValuePair<string, LoadSceneMode>> s_Pending = new List<KeyValuePair<string, LoadSceneMode>>();
		static int s_NextHandle;
		static int s_ActiveHandle;
		static int s_BuildingHandle;

		public static event UnityAction<Scene, LoadSceneMode> sceneLoaded;
		public static event UnityAction<Scene> sceneUnloaded;

		static SceneManager() { ResetScenes(); }

		internal static int HandleForNewObjects { get { return s_BuildingHandle != 0 ? s_BuildingHandle : s_ActiveHandle; } }

		internal static void ResetScenes() {
			s_Scenes.Clear();
			s_Pending.Clear();
			s_BuildingHandle = 0;
			s_Scenes[DontDestroyOnLoadHandle] = new SceneData { handle = DontDestroyOnLoadHandle, name = "DontDestroyOnLoad", loaded = true };
			s_ActiveHandle = NewScene("Untitled").handle;
		}

		static SceneData NewScene(string name) {
			SceneData data = new SceneData { handle = ++s_NextHandle, name = name, loaded = true };
			s_Scenes[data.handle] = data;
			return data;
		}

		public static Scene GetActiveScene() { return new Scene(s_ActiveHandle); }

		// Always deferred: the load happens at the start of the next EngineHost.Step, whether or not a frame is running now.
		public static void LoadScene(string sceneName, LoadSceneMode mode = LoadSceneMode.Single) {
			s_Pending.Add(new KeyValuePair<string, LoadSceneMode>(sceneName, mode));
		}

		internal static void ProcessPendingLoads() {
			while (s_Pending.Count > 0) {
				KeyValuePair<string, LoadSceneMode> request = s_Pending[0];
				s_Pending.RemoveAt(0);
				Load(request.Key, request.Value);
			}
		}

		// Single: destroys every root not kept with DontDestroyOnLoad, then the new scene becomes active. The builder runs with lifecycle
		// messages held back, then Awake/OnEnable run for the new objects (as when a scene opens), then sceneLoaded is raised.
		static void Load(string sceneName, LoadSceneMode mode) {
			if (mode == LoadSceneMode.Single) {
				foreach (SceneData old in new List<SceneData>(s_Scenes.Values)) {
					if (old.handle == DontDestroyOnLoadHandle || !old.loaded) continue;
					foreach (GameObject root in new Scene(old.handle).GetRootGameObjects()) EngineHost.DestroyNow(root);
					old.loaded = false;
					if (sceneUnloaded != null) sceneUnloaded(new Scene(old.handle));
				}
			}
			SceneData data = NewScene(sceneName);
			if (mode == LoadSceneMode.Single) {
				s_ActiveHandle = data.handle;
			}
			Action build;
			// An unknown name is only reported here, after the old scenes were already unloaded
			// and an empty new scene was made active; Unity logs the error at the LoadScene call
			// and leaves the current scenes as they are.
			if (!EngineHost.sceneBuilders.TryGetValue(sceneName, out build)) {
				Debug.LogError("Scene '" + sceneName + "' couldn't be loaded because it has not been added to the build settings or the AssetBundle has not been loaded.");
			} else {
				int previousBuilding = s_BuildingHandle;
				s_BuildingHandle = data.handle;
				EngineHost.deferLifecycle++;
				try {
					build();
				} catch (Exception e) {
					Debug.LogException(e);
				} finally {
					EngineHost.deferLifecycle--;
					s_BuildingHandle = previousBuilding;
				}
			}
			if (EngineHost.deferLifecycle == 0) EngineHost.RunDeferredLifecycle();
			if (sceneLoaded != null) sceneLoaded(new Scene(data.handle), mode);
		}
	}
}
