// Stand-in for Standard Assets' DepthOfField image effect: holds its settings, draws nothing.
using UnityEngine;

namespace UnityStandardAssets.ImageEffects {
	public class DepthOfField : MonoBehaviour {
		public float aperture = 0.5f;
	}
}
