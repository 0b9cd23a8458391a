// Stand-in for Unity's rendering module: cameras, renderers, materials, lights and settings hold their values; nothing is drawn.
using System.Collections.Generic;

namespace UnityEngine {
	public enum CameraClearFlags {
		Skybox = 1,
		SolidColor = 2
	}

	public class Camera : Behaviour {
		public CameraClearFlags clearFlags = CameraClearFlags.Skybox;
		public float fieldOfView = 60f;
		public bool orthographic;
		public float orthographicSize = 5f;
		public float nearClipPlane = 0.3f;
		public float farClipPlane = 1000f;
		public float aspect = 16f / 9f;

		// The first enabled camera tagged "MainCamera", else the first enabled camera.
		public static Camera main {
			// Unity's Camera.main gives null when no enabled camera is tagged "MainCamera"; this
			// stub instead falls back to the first enabled camera.
			get {
				Camera fallback = null;
				foreach (Camera camera in Object.FindObjectsOfType<Camera>()) {
					if (camera == null || !camera.isActiveAndEnabled) continue;
					if (camera.gameObject.tag == "MainCamera") return camera;
					if (fallback == null) fallback = camera;
				}
				return fallback;
			}
		}
	}

	public class Shader : Object {
		public static Shader Find(string name) {
			// Unity's Shader.Find gives null for a shader it cannot find; this stub always returns
			// a new Shader with the given name.
			Shader shader = new Shader();
			shader.name = name;
			return shader;
		}
	}

	// Colours by property name; "_Color" is the main colour.
	public class Material : Object {
		readonly Dictionary<string, Color> m_Colors = new Dictionary<string, Color>();

		public Shader shader;

		public Material(Shader shader) {
			this.shader = shader;
			this.name = shader != null ? shader.name : "Material";
			m_Colors["_Color"] = Color.white;
		}

		public Material(Material source) {
			this.shader = source.shader;
			this.name = source.name;
			foreach (KeyValuePair<string, Color> entry in source.m_Colors) {
				m_Colors[entry.Key] = entry.Value;
			}
		}

		public Color color { get { return GetColor("_Color"); } set { SetColor("_Color", value); } }

		public bool HasProperty(string name) { return m_Colors.ContainsKey(name); }

		public Color GetColor(string name) {
			Color value;
			return m_Colors.TryGetValue(name, out value) ? value : new Color(0f, 0f, 0f, 0f);
		}

		public void SetColor(string name, Color value) { m_Colors[name] = value; }
	}

	public class Renderer : Component {
		Material m_SharedMaterial;
		bool m_OwnsMaterial;

		public bool enabled = true;

		// The first read gives this renderer its own copy, as Unity does; an assigned material is used as is.
		public Material material {
			get {
				if (!m_OwnsMaterial) {
					m_SharedMaterial = m_SharedMaterial != null ? new Material(m_SharedMaterial) : new Material(Shader.Find("Standard"));
					m_OwnsMaterial = true;
				}
				return m_SharedMaterial;
			}
			set { m_SharedMaterial = value; m_OwnsMaterial = true; }
		}

		public Material[] materials {
			// Unity returns one material per slot of the renderer; this stub always returns a
			// single-element array built from material.
			get { return new Material[] { material }; }
		}
	}

	public class MeshRenderer : Renderer {
	}

	public class SpriteRenderer : Renderer {
		public Sprite sprite;
		public Color color = Color.white;
	}

	public class LineRenderer : Renderer {
		Vector3[] m_Positions = new Vector3[2];

		public void SetPosition(int index, Vector3 position) {
			if (index < 0 || index >= m_Positions.Length) {
				Debug.LogError("LineRenderer.SetPosition index out of bounds!");
				return;
			}
			m_Positions[index] = position;
		}

		public Vector3 GetPosition(int index) { return m_Positions[index]; }
	}

	public class Light : Behaviour {
		public float intensity = 1f;
	}

	public static class RenderSettings {
		public static bool fog;
		public static float fogDensity = 0.01f;

		static RenderSettings() {
			EngineHost.ResetHooks += () => {
				fog = false;
				fogDensity = 0.01f;
			};
		}
	}

	public static class QualitySettings {
		// Six levels, "Very Low" to "Ultra", starting at "High".
		static int s_Level = 3;

		static QualitySettings() {
			EngineHost.ResetHooks += () => { s_Level = 3; };
		}

		public static int GetQualityLevel() { return s_Level; }
		public static void IncreaseLevel(bool applyExpensiveChanges = false) { s_Level = Mathf.Min(s_Level + 1, 5); }
		public static void DecreaseLevel(bool applyExpensiveChanges = false) { s_Level = Mathf.Max(s_Level - 1, 0); }
	}

	public static class GeometryUtility {
		// Order as Unity: left, right, bottom, top, near, far; normals point into the frustum.
		public static Plane[] CalculateFrustumPlanes(Camera camera) {
			Transform t = camera.transform;
			Vector3 position = t.position;
			Quaternion rotation = t.rotation;
			Vector3 forward = rotation * Vector3.forward;
			Plane[] planes = new Plane[6];
			if (camera.orthographic) {
				float halfHeight = camera.orthographicSize;
				float halfWidth = halfHeight * camera.aspect;
				Vector3 right = rotation * Vector3.right;
				Vector3 up = rotation * Vector3.up;
				planes[0] = new Plane(right, position - right * halfWidth);
				planes[1] = new Plane(-right, position + right * halfWidth);
				planes[2] = new Plane(up, position - up * halfHeight);
				planes[3] = new Plane(-up, position + up * halfHeight);
			}
			else {
				float tanV = (float)System.Math.Tan(camera.fieldOfView * 0.5f * Mathf.Deg2Rad);
				float tanH = tanV * camera.aspect;
				planes[0] = new Plane(rotation * new Vector3(1f, 0f, tanH).normalized, position);
				planes[1] = new Plane(rotation * new Vector3(-1f, 0f, tanH).normalized, position);
				planes[2] = new Plane(rotation * new Vector3(0f, 1f, tanV).normalized, position);
				planes[3] = new Plane(rotation * new Vector3(0f, -1f, tanV).normalized, position);
			}
			planes[4] = new Plane(forward, position + forward * camera.nearClipPlane);
			planes[5] = new Plane(-forward, position + forward * camera.farClipPlane);
			return planes;
		}

	}

	public static class Gizmos {
		public static Color color = Color.white;

		/// <summary>
		/// These methods have empty bodies here, so nothing is drawn; Unity draws gizmos in the
		/// Scene view.
		/// </summary>
		public static void DrawLine(Vector3 from, Vector3 to) { }
		public static void DrawIcon(Vector3 center, string name, bool allowScaling = true) { }
		public static void DrawWireSphere(Vector3 center, float radius) { }
		public static void DrawCube(Vector3 center, Vector3 size) { }
	}
}
