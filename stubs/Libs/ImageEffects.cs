// Stand-in for Unity Standard Assets' image effects: camera components holding their intensity.
using UnityEngine;

namespace UnityStandardAssets.ImageEffects {
	public class BloomOptimized : MonoBehaviour {
		public float intensity;
	}

	public class VignetteAndChromaticAberration : MonoBehaviour {
		public float intensity;
	}
}
