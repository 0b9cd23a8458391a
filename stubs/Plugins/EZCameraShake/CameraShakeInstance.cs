// Stand-in for EZ Camera Shake's CameraShakeInstance: the values of one shake, held.
namespace EZCameraShake {
	public class CameraShakeInstance {
		public float Magnitude;
		public float Roughness;
		public float FadeInTime;
		public float FadeOutTime;
		public bool Sustained;

		public CameraShakeInstance(float magnitude, float roughness, float fadeInTime, float fadeOutTime) {
			this.Magnitude = magnitude;
			this.Roughness = roughness;
			this.FadeInTime = fadeInTime;
			this.FadeOutTime = fadeOutTime;
		}
	}
}
