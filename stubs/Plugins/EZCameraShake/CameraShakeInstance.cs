// Stand-in for EZ Camera Shake's CameraShakeInstance: the magnitude of one shake, held.
namespace EZCameraShake {
	public class CameraShakeInstance {
		public float Magnitude;

		public CameraShakeInstance(float magnitude, float roughness, float fadeInTime, float fadeOutTime) {
			this.Magnitude = magnitude;
		}
	}
}
