// Stand-in for UI Object 3D's UIObject3D: holds the prefab it would render into the UI.
using UnityEngine;

namespace UI.ThreeDimensional {
	public class UIObject3D : MonoBehaviour {
		[SerializeField]
		Transform objectPrefab;

		public Transform ObjectPrefab {
			get { return this.objectPrefab; }
			set { this.objectPrefab = value; }
		}
	}
}
