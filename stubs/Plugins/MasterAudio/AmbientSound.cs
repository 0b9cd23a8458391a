// Stand-in for MasterAudio's AmbientSound: a component whose enabling and disabling is written to the log.
using UnityEngine;

namespace DarkTonic.MasterAudio {
	public class AmbientSound : MonoBehaviour {
		void OnEnable() {
			Debug.Log("[Audio] AmbientSound on " + this.gameObject.name);
		}

		void OnDisable() {
			Debug.Log("[Audio] AmbientSound off " + this.gameObject.name);
		}
	}
}
