// Stand-in for FORGE3D's F3DPool: no pooling, Spawn instantiates the prefab; the instance is created on first use if the scene has none.
using UnityEngine;

public class F3DPool : MonoBehaviour {
	static F3DPool _instance;

	public static F3DPool instance {
		get {
			if (_instance == null) {
				_instance = new GameObject("F3DPool").AddComponent<F3DPool>();
			}
			return _instance;
		}
	}

	void Awake() {
		_instance = this;
	}

	public Transform Spawn(Transform obj, Vector3 pos, Quaternion rot, Transform parent = null) {
		if (obj == null) {
			return null;
		}
		return parent == null ? Instantiate(obj, pos, rot) : Instantiate(obj, pos, rot, parent);
	}
}
