// Stand-in for MasterAudio's SoundGroupVariation: the playing variation (a plain object here, no AudioSource); Stop writes to the log.
using UnityEngine;

namespace DarkTonic.MasterAudio {
	public class SoundGroupVariation {
		readonly string key;

		public SoundGroupVariation(string sType, string variationName) {
			this.key = variationName == null ? sType : sType + "/" + variationName;
		}

		public void Stop(bool resume = false) {
			Debug.Log("[Audio] Stop " + this.key);
		}
	}
}
