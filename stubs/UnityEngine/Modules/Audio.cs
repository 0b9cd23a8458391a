// Stand-in for Unity's AudioListener: a component that is only switched on and off.
namespace UnityEngine {
	public class AudioListener : Behaviour {
	}
}
