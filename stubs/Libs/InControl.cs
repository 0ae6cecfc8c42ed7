// Stand-in for InControl: the active device has no pad attached, so every control stays idle unless a test sets it.
using System.Collections.Generic;
using UnityEngine;

namespace InControl {
	public enum InputControlType {
		DPadLeft, DPadRight, DPadUp, DPadDown,
		LeftStickLeft, LeftStickRight, LeftStickUp, LeftStickDown,
		Action1, Action2, Action3, Action4,
		LeftBumper, RightBumper, LeftTrigger, RightTrigger,
		Options, Start
	}

	public class InputControl {
		public bool WasPressed, WasReleased, State;
	}

	public class InputDevice {
		Dictionary<InputControlType, InputControl> controls = new Dictionary<InputControlType, InputControl>();

		public InputControl GetControl(InputControlType type) {
			InputControl control;
			if (!controls.TryGetValue(type, out control))
				controls[type] = control = new InputControl();
			return control;
		}
	}

	public static class InputManager {
		static InputManager() {
			Engine.Resetting += () => ActiveDevice = new InputDevice();
		}

		public static InputDevice ActiveDevice { get; private set; } = new InputDevice();
	}
}
