// Stand-in for the Playables and Timeline namespaces: three level files import them without using any type, so each only needs to exist.
namespace UnityEngine.Playables {
	public enum PlayState {
		Paused = 0,
		Playing = 1
	}
}

namespace UnityEngine.Timeline {
	public class TimelineAsset : Object {
	}
}
