// Stand-in for the Unity engine: UI state (RectTransform, CanvasGroup, Text, Image) and UnityEvent.
using System;
using System.Collections.Generic;

namespace UnityEngine {
	// Anchors and pivot sit at the centre, so the anchored position is the local one.
	public class RectTransform : Transform {
		public Vector2 sizeDelta = new Vector2(100, 100);
		public Vector2 anchoredPosition {
			get { return localPosition; }
			set { localPosition = new Vector3(value.x, value.y, localPosition.z); }
		}
		public Rect rect { get { return new Rect(-sizeDelta.x / 2, -sizeDelta.y / 2, sizeDelta.x, sizeDelta.y); } }
	}

	public class CanvasGroup : Behaviour {
		public float alpha = 1;
	}
}

namespace UnityEngine.UI {
	public class Graphic : MonoBehaviour {
		public Color color = Color.white;
	}

	public class Text : Graphic {
		public string text = "";
	}

	public class Image : Graphic { }
}

namespace UnityEngine.Events {
	public delegate void UnityAction();

	// Listeners the scene would have saved are added by the host or a test; a copy starts with none.
	[Serializable]
	public class UnityEvent {
		[NonSerialized] readonly List<UnityAction> calls = new List<UnityAction>();
		public void AddListener(UnityAction call) { calls.Add(call); }
		public void Invoke() { foreach (UnityAction call in calls.ToArray()) call(); }
	}
}
