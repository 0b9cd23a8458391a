// Stand-in for Unity's physics module: rigidbodies and colliders hold values (no solver); queries test the colliders' bounds.
using System;
using System.Collections.Generic;

namespace UnityEngine {
	[Flags]
	public enum RigidbodyConstraints {
		None = 0,
		FreezePositionX = 2,
		FreezePositionY = 4,
		FreezePositionZ = 8
	}

	public enum ForceMode {
		Force = 0,
		Impulse = 1,
		VelocityChange = 2,
		Acceleration = 5
	}

	public enum QueryTriggerInteraction {
		UseGlobal = 0,
		Ignore = 1,
		Collide = 2
	}

	public class Rigidbody : Component {
		/// <summary>
		/// No physics step runs in this stub, so velocity, angularVelocity, gravity and drag never
		/// move or slow the body; in Unity the simulation applies them each fixed step.
		/// </summary>
		public Vector3 velocity;
		public Vector3 angularVelocity;
		public bool useGravity = true;
		public bool isKinematic;
		public RigidbodyConstraints constraints;
		public float mass = 1f;
		public float drag;
		public float angularDrag = 0.05f;

		public Vector3 position { get { return transform.position; } set { transform.position = value; } }

		// Force and Acceleration act over one fixed step; Impulse and VelocityChange at once.
		public void AddForce(Vector3 force, ForceMode mode = ForceMode.Force) {
			if (isKinematic) {
				return;
			}
			float m = mass > 0f ? mass : 1f;
			Vector3 delta;
			switch (mode) {
				case ForceMode.Impulse: delta = force / m; break;
				case ForceMode.VelocityChange: delta = force; break;
				case ForceMode.Acceleration: delta = force * Time.fixedDeltaTime; break;
				default: delta = force / m * Time.fixedDeltaTime; break;
			}
			if ((constraints & RigidbodyConstraints.FreezePositionX) != 0) delta.x = 0f;
			if ((constraints & RigidbodyConstraints.FreezePositionY) != 0) delta.y = 0f;
			if ((constraints & RigidbodyConstraints.FreezePositionZ) != 0) delta.z = 0f;
			// Velocity changes at once here, while Unity applies added forces of every mode during
			// the next physics step, so velocity read just after AddForce differs between the two.
			velocity += delta;
		}
	}

	public class PhysicMaterial : Object {
	}

	public class Collider : Component {
		public bool enabled = true;
		public bool isTrigger;
		public PhysicMaterial sharedMaterial;

		public Rigidbody attachedRigidbody {
			get {
				for (Transform t = transform; t != null; t = t.parent) {
					Rigidbody body = t.GetComponent<Rigidbody>();
					if (body != null) {
						return body;
					}
				}
				return null;
			}
		}

		// A collider of unknown shape is a point at its transform.
		public virtual Bounds bounds { get { return new Bounds(transform.position, Vector3.zero); } }

		// World-space box around a local box, through the transform's position, rotation and scale.
		protected Bounds LocalBoxBounds(Vector3 localCenter, Vector3 localSize) {
			Vector3 half = localSize * 0.5f;
			Bounds result = new Bounds(transform.TransformPoint(localCenter), Vector3.zero);
			for (int i = 0; i < 8; i++) {
				Vector3 corner = new Vector3(
					(i & 1) == 0 ? -half.x : half.x,
					(i & 2) == 0 ? -half.y : half.y,
					(i & 4) == 0 ? -half.z : half.z);
				result.Encapsulate(transform.TransformPoint(localCenter + corner));
			}
			return result;
		}
	}

	public class BoxCollider : Collider {
		public Vector3 center;
		public Vector3 size = Vector3.one;

		public override Bounds bounds { get { return LocalBoxBounds(center, size); } }
	}

	// Without mesh data, a mesh collider is taken as the unit box of its transform.
	public class MeshCollider : Collider {
		public override Bounds bounds { get { return LocalBoxBounds(Vector3.zero, Vector3.one); } }
	}

	public class TerrainCollider : Collider {
	}

	public struct ContactPoint {
		public Vector3 point { get; set; }
		public Vector3 normal { get; set; }

		public ContactPoint(Vector3 point, Vector3 normal) : this() {
			this.point = point;
			this.normal = normal;
		}
	}

	// The host or a test builds one and sends OnCollisionEnter with it, as the engine would.
	public class Collision {
		public Collider collider { get; set; }
		public ContactPoint[] contacts { get; set; }
		public Vector3 relativeVelocity { get; set; }

		public Rigidbody rigidbody { get { return collider != null ? collider.attachedRigidbody : null; } }
		public GameObject gameObject { get { return rigidbody != null ? rigidbody.gameObject : (collider != null ? collider.gameObject : null); } }

		public Collision(Collider other, Vector3 point, Vector3 normal, Vector3 relativeVelocity) {
			this.collider = other;
			this.relativeVelocity = relativeVelocity;
			this.contacts = new ContactPoint[] { new ContactPoint(point, normal) };
		}
	}

	public struct RaycastHit {
		public Vector3 point { get; set; }
		public float distance { get; set; }
		public Collider collider { get; set; }
	}

	public struct LayerMask {
		static readonly string[] s_Names = NewTable();

		static string[] NewTable() {
			string[] names = new string[32];
			names[0] = "Default";
			names[1] = "TransparentFX";
			names[2] = "Ignore Raycast";
			names[4] = "Water";
			names[5] = "UI";
			return names;
		}

		// Unknown names get the next free user layer (8 and up) on first use.
		public static int NameToLayer(string layerName) {
			if (string.IsNullOrEmpty(layerName)) {
				return -1;
			}
			lock (s_Names) {
				for (int i = 0; i < 32; i++) {
					if (s_Names[i] == layerName) return i;
				}
				// Taking a free slot is this stub's own rule; Unity's NameToLayer returns -1 for a
				// name not set in the project's layer settings.
				for (int i = 8; i < 32; i++) {
					if (s_Names[i] == null) {
						s_Names[i] = layerName;
						return i;
					}
				}
			}
			return -1;
		}

		public static int GetMask(params string[] layerNames) {
			int mask = 0;
			foreach (string layerName in layerNames) {
				int layer = NameToLayer(layerName);
				if (layer >= 0) mask |= 1 << layer;
			}
			return mask;
		}
	}

	public static class Physics {
		public const int IgnoreRaycastLayer = 1 << 2;
		public const int DefaultRaycastLayers = ~IgnoreRaycastLayer;
		public const int AllLayers = ~0;

		public static bool queriesHitTriggers = true;

		static Physics() {
			EngineHost.ResetHooks += () => {
				queriesHitTriggers = true;
			};
		}

		/// <summary>
		/// The body is empty in this stub, unlike Unity, where this call stops contacts and
		/// collision callbacks between the two colliders.
		/// </summary>
		public static void IgnoreCollision(Collider collider1, Collider collider2, bool ignore = true) {
		}

		// Nearest hit among the bounds of all enabled colliders on active objects. Like Unity, a
		// collider whose bounds contain the origin is not hit.
		public static bool Raycast(Vector3 origin, Vector3 direction, out RaycastHit hitInfo, float maxDistance, int layerMask = DefaultRaycastLayers, QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal) {
			hitInfo = new RaycastHit();
			if (direction.sqrMagnitude == 0f) {
				return false;
			}
			Vector3 dir = direction.normalized;
			bool found = false;
			foreach (Collider collider in Candidates(layerMask, queryTriggerInteraction)) {
				float distance;
				if (RayBox(origin, dir, collider.bounds, out distance) && distance <= maxDistance && (!found || distance < hitInfo.distance)) {
					hitInfo = new RaycastHit { point = origin + dir * distance, distance = distance, collider = collider };
					found = true;
				}
			}
			return found;
		}

		public static Collider[] OverlapSphere(Vector3 position, float radius, int layerMask = AllLayers, QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal) {
			List<Collider> result = new List<Collider>();
			foreach (Collider collider in Candidates(layerMask, queryTriggerInteraction)) {
				if (collider.bounds.SqrDistance(position) <= radius * radius) {
					result.Add(collider);
				}
			}
			return result.ToArray();
		}

		static List<Collider> Candidates(int layerMask, QueryTriggerInteraction queryTriggerInteraction) {
			bool hitTriggers = queryTriggerInteraction == QueryTriggerInteraction.UseGlobal ? queriesHitTriggers : queryTriggerInteraction == QueryTriggerInteraction.Collide;
			List<Collider> result = new List<Collider>();
			foreach (Collider collider in Object.FindObjectsOfType<Collider>()) {
				if (collider == null || !collider.enabled || !collider.gameObject.activeInHierarchy) continue;
				if (collider.isTrigger && !hitTriggers) continue;
				if ((layerMask & (1 << collider.gameObject.layer)) == 0) continue;
				result.Add(collider);
			}
			return result;
		}

		// Slab test.
		static bool RayBox(Vector3 origin, Vector3 dir, Bounds box, out float distance) {
			distance = 0f;
			Vector3 min = box.min;
			Vector3 max = box.max;
			if (origin.x >= min.x && origin.x <= max.x && origin.y >= min.y && origin.y <= max.y && origin.z >= min.z && origin.z <= max.z) {
				return false;
			}
			float tEnter = float.NegativeInfinity;
			float tExit = float.PositiveInfinity;
			int enterAxis = -1;
			for (int axis = 0; axis < 3; axis++) {
				if (Mathf.Abs(dir[axis]) < 1e-8f) {
					if (origin[axis] < min[axis] || origin[axis] > max[axis]) return false;
					continue;
				}
				float t1 = (min[axis] - origin[axis]) / dir[axis];
				float t2 = (max[axis] - origin[axis]) / dir[axis];
				if (t1 > t2) { float swap = t1; t1 = t2; t2 = swap; }
				if (t1 > tEnter) { tEnter = t1; enterAxis = axis; }
				if (t2 < tExit) tExit = t2;
			}
			if (enterAxis < 0 || tEnter > tExit || tEnter < 0f) {
				return false;
			}
			distance = tEnter;
			return true;
		}
	}
}
