// Stand-in for Spine and spine-unity: a SkeletonAnimator whose skeleton holds the attachment per slot, its colour and alpha.
using System.Collections.Generic;
using UnityEngine;
using Spine;

public class SkeletonAnimator : MonoBehaviour {
	public Skeleton skeleton = new Skeleton();
}

namespace Spine {
	public class Skeleton {
		public float r = 1, g = 1, b = 1, a = 1;
		public Dictionary<string, string> attachments = new Dictionary<string, string>();

		public void SetAttachment(string slotName, string attachmentName) {
			attachments[slotName] = attachmentName;
		}
	}
}

namespace Spine.Unity {
	public static class SkeletonExtensions {
		public static Color GetColor(this Skeleton skeleton) {
			return new Color(skeleton.r, skeleton.g, skeleton.b, skeleton.a);
		}

		public static void SetColor(this Skeleton skeleton, Color color) {
			skeleton.r = color.r;
			skeleton.g = color.g;
			skeleton.b = color.b;
			skeleton.a = color.a;
		}
	}
}
