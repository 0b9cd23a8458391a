// Stand-in for EZ Camera Shake's CameraShaker: records each shake in ShakeInstances and the log; the camera is not moved.
using System.Collections.Generic;
using UnityEngine;

namespace EZCameraShake {
	public class CameraShaker : MonoBehaviour {
		/// <summary>
		/// This stub never removes a shake, unlike EZ Camera Shake, which drops finished instances
		/// from its list as it updates.
		/// </summary>
		readonly List<CameraShakeInstance> shakeInstances = new List<CameraShakeInstance>();

		public List<CameraShakeInstance> ShakeInstances {
			get { return new List<CameraShakeInstance>(this.shakeInstances); }
		}

		public CameraShakeInstance ShakeOnce(float magnitude, float roughness, float fadeInTime, float fadeOutTime) {
			CameraShakeInstance shake = new CameraShakeInstance(magnitude, roughness, fadeInTime, fadeOutTime);
			this.shakeInstances.Add(shake);
			Debug.Log("[CameraShake] ShakeOnce " + this.gameObject.name + " magnitude " + magnitude + " roughness " + roughness);
			return shake;
		}

		public CameraShakeInstance StartShake(float magnitude, float roughness, float fadeInTime) {
			CameraShakeInstance shake = new CameraShakeInstance(magnitude, roughness, fadeInTime, 0f);
			this.shakeInstances.Add(shake);
			Debug.Log("[CameraShake] StartShake " + this.gameObject.name + " magnitude " + magnitude + " roughness " + roughness);
			return shake;
		}
	}
}
