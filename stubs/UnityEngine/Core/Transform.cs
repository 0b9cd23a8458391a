// Stand-in for Unity's Transform and RectTransform: a plain parent/child tree with local TRS and the world maths derived from it.
using System;
using System.Collections.Generic;

namespace UnityEngine {
	public enum Space {
		/// <summary>
		/// Only Self is defined; Unity also has World (0), which Rotate here handles in its else
		/// branch only when that value is cast in.
		/// </summary>
		Self = 1
	}

	public class Transform : Component {
		internal Vector3 m_LocalPosition = Vector3.zero;
		internal Quaternion m_LocalRotation = Quaternion.identity;
		internal Vector3 m_LocalScale = Vector3.one;
		internal Transform m_Parent;
		internal readonly List<Transform> m_Children = new List<Transform>();

		protected Transform() { }

		public Vector3 localPosition { get { return m_LocalPosition; } set { m_LocalPosition = value; } }
		public Quaternion localRotation { get { return m_LocalRotation; } set { m_LocalRotation = value; } }
		public Vector3 localScale { get { return m_LocalScale; } set { m_LocalScale = value; } }

		public Vector3 position {
			get { return m_Parent != null ? m_Parent.TransformPoint(m_LocalPosition) : m_LocalPosition; }
			set { m_LocalPosition = m_Parent != null ? m_Parent.InverseTransformPoint(value) : value; }
		}

		public Quaternion rotation {
			get { return m_Parent != null ? m_Parent.rotation * m_LocalRotation : m_LocalRotation; }
			set { m_LocalRotation = m_Parent != null ? Quaternion.Inverse(m_Parent.rotation) * value : value; }
		}

		public Vector3 eulerAngles { get { return rotation.eulerAngles; } set { rotation = Quaternion.Euler(value); } }
		public Vector3 localEulerAngles { get { return m_LocalRotation.eulerAngles; } set { m_LocalRotation = Quaternion.Euler(value); } }

		public Vector3 lossyScale { get { return m_Parent != null ? Vector3.Scale(m_Parent.lossyScale, m_LocalScale) : m_LocalScale; } }

		public Vector3 forward { get { return rotation * Vector3.forward; } set { rotation = Quaternion.LookRotation(value); } }
		public Vector3 up { get { return rotation * Vector3.up; } set { rotation = Quaternion.FromToRotation(Vector3.up, value); } }

		public Transform parent { get { return m_Parent; } set { SetParent(value, true); } }

		public Transform root {
			get {
				Transform t = this;
				while (t.m_Parent != null) t = t.m_Parent;
				return t;
			}
		}

		public int childCount { get { return m_Children.Count; } }

		public void SetParent(Transform p) { SetParent(p, true); }

		public void SetParent(Transform p, bool worldPositionStays) {
			if (p == m_Parent) return;
			if (p != null && p.IsChildOf(this)) {
				Debug.LogError("Cannot make '" + name + "' a child of itself or of one of its children.");
				return;
			}
			Vector3 worldPosition = position;
			Quaternion worldRotation = rotation;
			Vector3 worldScale = lossyScale;
			List<KeyValuePair<GameObject, bool>> before = EngineHost.LiveStates(m_GameObject);
			if (m_Parent != null) {
				GameObject oldRoot = m_Parent.root.m_GameObject;
				m_GameObject.m_SceneHandle = oldRoot.m_SceneHandle;
				m_GameObject.m_IsAsset = oldRoot.m_IsAsset;
				m_Parent.m_Children.Remove(this);
			}
			m_Parent = p;
			if (p != null) p.m_Children.Add(this);
			if (worldPositionStays) {
				position = worldPosition;
				rotation = worldRotation;
				Vector3 parentScale = p != null ? p.lossyScale : Vector3.one;
				m_LocalScale = new Vector3(SafeDivide(worldScale.x, parentScale.x), SafeDivide(worldScale.y, parentScale.y), SafeDivide(worldScale.z, parentScale.z));
			}
			EngineHost.ApplyLiveChanges(before);
		}

		static float SafeDivide(float a, float b) { return b == 0f ? 0f : a / b; }

		static Vector3 DivideScale(Vector3 v, Vector3 s) { return new Vector3(SafeDivide(v.x, s.x), SafeDivide(v.y, s.y), SafeDivide(v.z, s.z)); }

		public Vector3 TransformPoint(Vector3 position) {
			Vector3 p = m_LocalPosition + m_LocalRotation * Vector3.Scale(m_LocalScale, position);
			return m_Parent != null ? m_Parent.TransformPoint(p) : p;
		}

		public Vector3 InverseTransformPoint(Vector3 position) {
			Vector3 p = m_Parent != null ? m_Parent.InverseTransformPoint(position) : position;
			return DivideScale(Quaternion.Inverse(m_LocalRotation) * (p - m_LocalPosition), m_LocalScale);
		}

		public Vector3 TransformDirection(Vector3 direction) { return rotation * direction; }

		public Vector3 TransformVector(Vector3 vector) {
			Vector3 v = m_LocalRotation * Vector3.Scale(m_LocalScale, vector);
			return m_Parent != null ? m_Parent.TransformVector(v) : v;
		}

		public Vector3 InverseTransformVector(Vector3 vector) {
			Vector3 v = m_Parent != null ? m_Parent.InverseTransformVector(vector) : vector;
			return DivideScale(Quaternion.Inverse(m_LocalRotation) * v, m_LocalScale);
		}

		public void Rotate(Vector3 eulers, Space relativeTo = Space.Self) {
			Quaternion q = Quaternion.Euler(eulers);
			if (relativeTo == Space.Self) m_LocalRotation = m_LocalRotation * q;
			else rotation = q * rotation;
		}

		public void RotateAround(Vector3 point, Vector3 axis, float angle) {
			Quaternion q = Quaternion.AngleAxis(angle, axis);
			position = point + q * (position - point);
			rotation = q * rotation;
		}

		// Direct children by name, "a/b" as a path; inactive children are found too.
		public Transform Find(string n) {
			if (n == null) return null;
			Transform current = this;
			foreach (string part in n.Split('/')) {
				if (part.Length == 0) continue;
				Transform next = null;
				foreach (Transform child in current.m_Children) {
					if (!child.m_Destroyed && child.name == part) { next = child; break; }
				}
				if (next == null) return null;
				current = next;
			}
			return current;
		}

		public Transform GetChild(int index) {
			if (index < 0 || index >= m_Children.Count) throw new UnityException("Transform child out of bounds");
			return m_Children[index];
		}

		public void DetachChildren() {
			foreach (Transform child in m_Children.ToArray()) child.SetParent(null, true);
		}

		public bool IsChildOf(Transform parent) {
			for (Transform t = this; t != null; t = t.m_Parent) {
				if (t == parent) return true;
			}
			return false;
		}

		internal virtual void CopyLayoutFrom(Transform source) {
			m_LocalPosition = source.m_LocalPosition;
			m_LocalRotation = source.m_LocalRotation;
			m_LocalScale = source.m_LocalScale;
		}
	}

	// anchoredPosition is the local x/y position (anchors taken at the parent's pivot); rect is sizeDelta around the pivot.
	public sealed class RectTransform : Transform {
		public Vector2 sizeDelta = new Vector2(100f, 100f);
		public Vector2 anchorMin = new Vector2(0.5f, 0.5f);
		public Vector2 anchorMax = new Vector2(0.5f, 0.5f);
		public Vector2 pivot = new Vector2(0.5f, 0.5f);

		public Vector2 anchoredPosition {
			get { return new Vector2(m_LocalPosition.x, m_LocalPosition.y); }
			set { m_LocalPosition = new Vector3(value.x, value.y, m_LocalPosition.z); }
		}

		/// <summary>
		/// Size is always sizeDelta; Unity adds the anchor spread times the parent's size, so
		/// stretched anchors change the rect there but not here.
		/// </summary>
		public Rect rect { get { return new Rect(-pivot.x * sizeDelta.x, -pivot.y * sizeDelta.y, sizeDelta.x, sizeDelta.y); } }

		internal override void CopyLayoutFrom(Transform source) {
			base.CopyLayoutFrom(source);
			RectTransform rectSource = source as RectTransform;
			if (rectSource == null) return;
			sizeDelta = rectSource.sizeDelta;
			anchorMin = rectSource.anchorMin;
			anchorMax = rectSource.anchorMax;
			pivot = rectSource.pivot;
		}
	}

	public class UnityException : Exception {
		public UnityException(string message) : base(message) { }
	}
}
