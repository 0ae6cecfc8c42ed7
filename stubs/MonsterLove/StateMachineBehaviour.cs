// Replacement for MonsterLove.StateMachine, written from the game's calls: <state>_Enter/_Update/_Exit bound by name and run by a MonoBehaviour.
using System;
using System.Collections.Generic;
using System.Reflection;
using UnityEngine;

namespace MonsterLove.StateMachine {
	public class StateMachineBehaviour : MonoBehaviour {
		Dictionary<Enum, Action<object>[]> states;
		Enum state;
		bool paused;

		public void Initialize<T>() where T : struct, Enum {
			states = new Dictionary<Enum, Action<object>[]>();
			foreach (T s in Enum.GetValues(typeof(T)))
				states[s] = new[] { Bind(s + "_Enter"), Bind(s + "_Update"), Bind(s + "_Exit") };
		}

		// Declared with no parameter or with one object parameter, private ones too.
		Action<object> Bind(string name) {
			MethodInfo m = GetType().GetMethod(name, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
			if (m == null) return null;
			if (m.GetParameters().Length == 1) return (Action<object>)m.CreateDelegate(typeof(Action<object>), this);
			Action a = (Action)m.CreateDelegate(typeof(Action), this);
			return data => a();
		}

		// Exit of the old state, then Enter of the new one; a change made inside an Exit or Enter wins.
		public void ChangeState(Enum newState, object userData = null) {
			Enum old = state;
			state = null;
			if (old != null) states[old][2]?.Invoke(userData);
			if (state != null) return;
			state = newState;
			states[newState][0]?.Invoke(userData);
		}

		// allowSameState false: asking for the current state changes nothing.
		public void ChangeStateOverride(Enum newState, object userData, bool allowSameState) {
			if (allowSameState || !newState.Equals(state)) ChangeState(newState, userData);
		}

		public Enum GetState() { return state; }

		public void PauseStateMachine(bool pause) { paused = pause; }

		void Update() {
			if (!paused && state != null) states[state][1]?.Invoke(null);
		}
	}
}
