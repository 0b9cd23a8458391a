// Stand-in for the Playables and Timeline namespaces: three level files import them without using any type, so each only needs to exist (one internal placeholder type each).
namespace UnityEngine.Playables {
	internal static class NamespacePlaceholder {
	}
}

namespace UnityEngine.Timeline {
	internal static class NamespacePlaceholder {
	}
}
