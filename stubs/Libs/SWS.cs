// Replacement for Simple Waypoint System (SWS), written from the game's calls: splineMove walks its transform along a PathManager's waypoints at its speed and fires each waypoint's events.
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;

namespace SWS {
	public class PathManager : MonoBehaviour {
		public Transform[] waypoints;
	}

	public class splineMove : MonoBehaviour {
		public PathManager pathContainer;
		public float speed = 5;
		public List<UnityEvent> events = new List<UnityEvent>();
		int index;

		void Start() {
			transform.position = pathContainer.waypoints[0].position;
			Reach(0);
		}

		void Update() {
			float step = speed * Time.deltaTime;
			var points = pathContainer.waypoints;
			while (step > 0 && index < points.Length - 1) {
				Vector3 delta = points[index + 1].position - transform.position;
				float dist = delta.magnitude;
				if (dist > step) {
					transform.position += delta * (step / dist);
					return;
				}
				transform.position = points[index + 1].position;
				step -= dist;
				Reach(index + 1);
			}
		}

		void Reach(int i) {
			index = i;
			if (i < events.Count && events[i] != null)
				events[i].Invoke();
		}
	}
}
