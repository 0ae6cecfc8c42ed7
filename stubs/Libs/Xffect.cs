// Stand-in for Xffect (Xft) and its XffectHelper: effects are state only; the cache hands out an idle child effect by name.
using UnityEngine;

namespace Xft {
	public class XffectCache : MonoBehaviour {
		public XffectComponent GetEffect(string eftName) {
			foreach (var effect in GetComponentsInChildren<XffectComponent>(true))
				if (effect.name == eftName && !effect.gameObject.activeSelf)
					return effect;
			return null;
		}
	}

	public class XffectComponent : MonoBehaviour {
		public void Active() {
			gameObject.SetActive(true);
		}

		public void DeActive() {
			gameObject.SetActive(false);
		}

		public void StopSmoothly(float fadeTime) {
			Invoke("DeActive", fadeTime);
		}

		public void SetScale(Vector3 scale, string eftName) {
		}
	}
}

public class XffectHelper : MonoBehaviour {
	public float vortexSpeed;
	public int dir;

	public void SetVortexSpeed(float speed) {
		vortexSpeed = speed;
	}

	public void SetDir(int dir) {
		this.dir = dir;
	}
}
