// Stand-in for PaperPlaneTools' AlertUnityUIAdapter: the Unity UI alert view component; shows nothing.
using UnityEngine;

namespace PaperPlaneTools {
	public class AlertUnityUIAdapter : MonoBehaviour, IAlertPlatformAdapter {
	}
}
