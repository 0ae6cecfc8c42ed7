// Stand-in for the Unity engine: Animator playing a placeholder controller (states, trigger and exit-time transitions, clip-end events, state behaviours).
using System;
using System.Collections.Generic;

namespace UnityEngine {
	public class AnimationClip : Object {
		public float length;
		public readonly Dictionary<(string path, Type type, string property), AnimationCurve> curves = new Dictionary<(string, Type, string), AnimationCurve>();
		public void SetCurve(string relativePath, Type type, string propertyName, AnimationCurve curve) { curves[(relativePath, type, propertyName)] = curve; }
		public void ClearCurves() { curves.Clear(); }
	}

	public abstract class StateMachineBehaviour : Object {
		public virtual void OnStateEnter(Animator animator, AnimatorStateInfo stateInfo, int layerIndex) { }
		public virtual void OnStateExit(Animator animator, AnimatorStateInfo stateInfo, int layerIndex) { }
		public virtual void OnStateMachineExit(Animator animator, int stateMachinePathHash) { }
	}

	public struct AnimatorStateInfo {
		internal RuntimeAnimatorController.State state;
		internal float time;
		public float length { get { return state == null ? 0f : state.clip.length; } }
		public float normalizedTime { get { return state == null ? 0f : time / Math.Max(state.clip.length, 1e-4f); } }
		public int fullPathHash { get { return state == null ? 0 : Animator.StringToHash("Base Layer." + state.name); } }
		public bool IsName(string name) { return state != null && (name == state.name || name == "Base Layer." + state.name); }
		public bool IsTag(string tag) { return state != null && tag == state.tag; }
	}

	public class RuntimeAnimatorController : Object {
		public class State {
			public string name, tag, endEvent;
			public bool loop;
			public AnimationClip clip;
			public StateMachineBehaviour[] behaviours;
		}
		internal class Transition { public string from, to, trigger; }
		internal readonly List<State> states = new List<State>();
		internal readonly List<Transition> transitions = new List<Transition>();

		public AnimationClip[] animationClips { get { return states.ConvertAll(s => s.clip).ToArray(); } }

		// The first state added is the default one; its clip is named after the state.
		public State AddState(string name, float length, bool loop, string tag = null, string endEvent = null, params StateMachineBehaviour[] behaviours) {
			State s = new State { name = name, tag = tag, endEvent = endEvent, loop = loop, behaviours = behaviours, clip = new AnimationClip { name = name, length = length } };
			states.Add(s);
			return s;
		}
		// from null: from any state (checked first, as Unity does).
		public void AddTransition(string from, string to, string trigger) {
			transitions.Insert(from == null ? 0 : transitions.Count, new Transition { from = from, to = to, trigger = trigger });
		}
		public void AddExit(string from, string to) { transitions.Add(new Transition { from = from, to = to }); }

		internal State Find(int hash) { return states.Find(s => Animator.StringToHash(s.name) == hash || Animator.StringToHash("Base Layer." + s.name) == hash); }
		internal State Find(string name) { return states.Find(s => s.name == name); }
	}

	public class Animator : Behaviour {
		static readonly List<Animator> all = new List<Animator>();
		static Animator() {
			Engine.Tick += Advance;
			Engine.Resetting += all.Clear;
		}
		public Animator() { all.Add(this); }

		public float speed = 1f;
		RuntimeAnimatorController controller;
		RuntimeAnimatorController.State cur;
		float time;
		readonly Dictionary<string, float> values = new Dictionary<string, float>();

		public RuntimeAnimatorController runtimeAnimatorController {
			get { return controller; }
			set { controller = value; cur = null; time = 0f; }
		}

		public static int StringToHash(string name) {
			uint h = 2166136261;
			foreach (char c in name) h = (h ^ c) * 16777619;
			return (int)h;
		}

		public void SetTrigger(string name) { values[name] = 1f; }
		public void ResetTrigger(string name) { values[name] = 0f; }
		public void SetBool(string name, bool value) { values[name] = value ? 1f : 0f; }
		public bool GetBool(string name) { return GetFloat(name) != 0f; }
		public void SetFloat(string name, float value) { values[name] = value; }
		public float GetFloat(string name) { float v; values.TryGetValue(name, out v); return v; }
		public void SetInteger(string name, int value) { values[name] = value; }

		/// <summary>
		/// Always false in this stub, where states switch at once. Unity reports true while a
		/// transition blends.
		/// </summary>
		public bool IsInTransition(int layerIndex) { return false; }
		/// <summary>
		/// Does nothing here. In Unity it ends the recorder's playback mode.
		/// </summary>
		public void StopPlayback() { }

		public AnimatorStateInfo GetCurrentAnimatorStateInfo(int layerIndex) {
			return new AnimatorStateInfo { state = cur ?? (controller != null && controller.states.Count > 0 ? controller.states[0] : null), time = time };
		}

		public void Play(string stateName, int layer = -1, float normalizedTime = float.NegativeInfinity) { Play(StringToHash(stateName), layer, normalizedTime); }
		public void Play(int stateNameHash, int layer = -1, float normalizedTime = float.NegativeInfinity) {
			RuntimeAnimatorController.State s = controller == null ? null : controller.Find(stateNameHash);
			if (s == null) {
				Debug.LogWarning("Animator.GotoState: State could not be found");
				return;
			}
			bool keep = float.IsNegativeInfinity(normalizedTime);
			if (keep && s == cur) return;
			Enter(s, keep ? 0f : normalizedTime * s.clip.length);
		}

		void Enter(RuntimeAnimatorController.State s, float t) {
			if (cur != null)
				foreach (StateMachineBehaviour b in cur.behaviours) b.OnStateExit(this, GetCurrentAnimatorStateInfo(0), 0);
			cur = s;
			time = t;
			foreach (StateMachineBehaviour b in s.behaviours) b.OnStateEnter(this, GetCurrentAnimatorStateInfo(0), 0);
		}

		void Step(float dt) {
			if (controller == null || controller.states.Count == 0) return;
			if (cur == null) Enter(controller.states[0], 0f);
			foreach (RuntimeAnimatorController.Transition tr in controller.transitions)
				if (tr.trigger != null && (tr.from == null || tr.from == cur.name) && GetBool(tr.trigger)) {
					values[tr.trigger] = 0f;
					Enter(controller.Find(tr.to), 0f);
					break;
				}
			RuntimeAnimatorController.State s = cur;
			float len = Math.Max(s.clip.length, 1e-4f), before = time;
			time += dt;
			if (s.loop ? (int)(time / len) <= (int)(before / len) : before >= len || time < len) return;
			if (s.endEvent != null) gameObject.SendMessage(s.endEvent);
			if (cur != s) return;
			RuntimeAnimatorController.Transition exit = controller.transitions.Find(x => x.trigger == null && x.from == s.name);
			if (exit != null) Enter(controller.Find(exit.to), 0f);
		}

		static void Advance() {
			all.RemoveAll(a => a == null);
			foreach (Animator a in all.ToArray())
				if (a != null && a.isActiveAndEnabled) a.Step(Time.deltaTime * a.speed);
		}
	}
}
