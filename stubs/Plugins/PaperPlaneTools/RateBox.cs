// Stand-in for PaperPlaneTools' RateBox: the app store's rating prompt always answers "declined"; Show only records that it was asked.
using UnityEngine;

namespace PaperPlaneTools {
	public class RateBox {
		static RateBox instance;

		public static RateBox Instance {
			get {
				if (instance == null) {
					instance = new RateBox();
				}
				return instance;
			}
		}

		static RateBox() {
			EngineHost.ResetHooks += () => instance = null;
		}

		public IAlertPlatformAdapter AlertAdapter { get; set; }

		// Stand-in's own: how many times Show was called.
		public int timesAsked;

		public void Show() {
			this.timesAsked++;
			Debug.Log("[RateBox] Show: declined");
		}

		public void ClearStatistics() {
			Debug.Log("[RateBox] ClearStatistics");
		}
	}
}
