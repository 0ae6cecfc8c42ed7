// Replacement for DOTween (DG.Tweening), written from the game's calls: tweens, sequences and the shortcuts it uses, run on the engine stand-in's frames.
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace DG.Tweening {
	public delegate void TweenCallback();
	// OutQuad is DOTween's default ease.
	public enum Ease { Linear, OutQuad }
	public enum LogBehaviour { Verbose }
	public enum RotateMode { Fast }
	public enum PathType { Linear }
	public enum PathMode { Full3D }

	public abstract class Tween {
		internal static readonly List<Tween> active = new List<Tween>();
		internal object target;
		internal float duration;
		internal double elapsed;
		internal TweenCallback onComplete, onUpdate;
		internal Ease ease = Ease.OutQuad;
		internal bool unscaled, nested, killed;

		// A tween made during a frame is first moved by that frame's tick, or by the next one if made in a tween callback.
		static Tween() {
			Engine.Tick += () => {
				foreach (Tween t in active.ToArray())
					if (!t.killed && !t.nested) t.Goto(t.elapsed + (t.unscaled ? Time.unscaledDeltaTime : Time.deltaTime));
				active.RemoveAll(t => t.killed || t.nested);
			};
			Engine.Resetting += () => {
				foreach (Tween t in active) t.killed = true;
				active.Clear();
			};
		}

		internal Tween(object target, float duration) {
			this.target = target;
			this.duration = duration;
			active.Add(this);
		}

		// Moves to time t; true once done. A destroyed target kills it without callbacks (safe mode).
		internal bool Goto(double t) {
			if (killed || target is UnityEngine.Object o && o == null) return killed = true;
			elapsed = Math.Min(t, duration);
			Apply(elapsed);
			if (killed) return true;
			Call(onUpdate);
			if (t < duration) return false;
			killed = true;
			Call(onComplete);
			return true;
		}

		internal abstract void Apply(double t);

		// Safe mode: an error in a callback is logged and the tween goes on.
		internal static void Call(TweenCallback c) {
			try { c?.Invoke(); } catch (Exception e) { Debug.LogWarning(e); }
		}

		public void Kill(bool complete = false) {
			if (complete) Complete();
			killed = true;
		}

		// Jumps to the end: the rest of a sequence's tweens and callbacks run, then OnComplete.
		public void Complete() { Goto(duration); }

		public bool IsActive() { return !killed; }
	}

	public sealed class Tweener : Tween {
		readonly Func<Action<float>> setup;
		Action<float> set;

		// setup reads the start values on the first update and gives the setter for eased progress 0..1.
		internal Tweener(object target, float duration, Func<Action<float>> setup) : base(target, duration) { this.setup = setup; }

		internal override void Apply(double t) {
			if (set == null) set = setup();
			float p = duration > 0 ? (float)(t / duration) : 1;
			set(ease == Ease.Linear ? p : p * (2 - p));
		}
	}

	public sealed class Sequence : Tween {
		class Item { public float at; public Tween tween; public TweenCallback call; public bool done; }
		readonly List<Item> items = new List<Item>();

		internal Sequence() : base(null, 0) { }

		Sequence Add(float at, Tween tween, TweenCallback call) {
			items.Insert(items.FindLastIndex(i => i.at <= at) + 1, new Item { at = at, tween = tween, call = call });
			if (tween != null) tween.nested = true;
			duration = Math.Max(duration, at + (tween == null ? 0 : tween.duration));
			return this;
		}

		public Sequence Append(Tween t) { return Add(duration, t, null); }
		public Sequence Insert(float atPosition, Tween t) { return Add(atPosition, t, null); }
		public Sequence AppendCallback(TweenCallback callback) { return Add(duration, null, callback); }
		public Sequence InsertCallback(float atPosition, TweenCallback callback) { return Add(atPosition, null, callback); }
		public Sequence AppendInterval(float interval) {
			duration += interval;
			return this;
		}

		internal override void Apply(double t) {
			for (int n = 0; n < items.Count && items[n].at <= t && !killed; n++) {
				Item i = items[n];
				if (i.done) continue;
				if (i.call != null) {
					i.done = true;
					Call(i.call);
				} else i.done = i.tween.Goto(t - i.at);
			}
		}
	}

	public static class DOTween {
		/// <summary>
		/// All arguments are ignored here, so safe mode is always on. DOTween's Init applies the
		/// recycling, safe-mode and logging settings it is given.
		/// </summary>
		public static void Init(bool recycleAllByDefault, bool useSafeMode, LogBehaviour logBehaviour) { }
		public static Sequence Sequence() { return new Sequence(); }
		public static Tweener To(Func<float> getter, Action<float> setter, float endValue, float duration) { return ShortcutExtensions.Float(null, getter, setter, endValue, duration); }
		public static Tweener To(Action<float> setter, float startValue, float endValue, float duration) { return ShortcutExtensions.Float(null, () => startValue, setter, endValue, duration); }
		public static Tweener ToAlpha(Func<Color> getter, Action<Color> setter, float endValue, float duration) { return ShortcutExtensions.Alpha(null, getter, setter, endValue, duration); }
	}

	public static class ShortcutExtensions {
		internal static Tweener Float(object target, Func<float> get, Action<float> set, float to, float d) {
			return new Tweener(target, d, () => { float a = get(); return e => set(a + (to - a) * e); });
		}

		static Tweener Vector(object target, Func<Vector3> get, Action<Vector3> set, Vector3 to, float d) {
			return new Tweener(target, d, () => { Vector3 a = get(); return e => set(a + (to - a) * e); });
		}

		static Tweener Colour(object target, Func<Color> get, Action<Color> set, Color to, float d) {
			return new Tweener(target, d, () => { Color a = get(); return e => set(Color.Lerp(a, to, e)); });
		}

		// Only the alpha moves; the other channels are read afresh each frame.
		internal static Tweener Alpha(object target, Func<Color> get, Action<Color> set, float to, float d) {
			return Float(target, () => get().a, x => { Color c = get(); c.a = x; set(c); }, to, d);
		}

		public static T OnComplete<T>(this T t, TweenCallback action) where T : Tween { t.onComplete = action; return t; }
		public static T OnUpdate<T>(this T t, TweenCallback action) where T : Tween { t.onUpdate = action; return t; }
		public static T SetEase<T>(this T t, Ease ease) where T : Tween { t.ease = ease; return t; }
		public static T SetUpdate<T>(this T t, bool isIndependentUpdate) where T : Tween { t.unscaled = isIndependentUpdate; return t; }

		public static void DOKill(this Component target) {
			foreach (Tween t in Tween.active) if (t.target == (object)target && !t.nested) t.killed = true;
		}

		public static Tweener DOMove(this Transform t, Vector3 endValue, float duration) { return Vector(t, () => t.position, v => t.position = v, endValue, duration); }
		public static Tweener DOLocalMove(this Transform t, Vector3 endValue, float duration) { return Vector(t, () => t.localPosition, v => t.localPosition = v, endValue, duration); }
		public static Tweener DOScale(this Transform t, Vector3 endValue, float duration) { return Vector(t, () => t.localScale, v => t.localScale = v, endValue, duration); }

		public static Tweener DOMoveX(this Transform t, float endValue, float duration) {
			return Float(t, () => t.position.x, x => t.position = new Vector3(x, t.position.y, t.position.z), endValue, duration);
		}

		public static Tweener DOScaleY(this Transform t, float endValue, float duration) {
			return Float(t, () => t.localScale.y, y => t.localScale = new Vector3(t.localScale.x, y, t.localScale.z), endValue, duration);
		}

		// Fast: each angle turns the short way round.
		public static Tweener DORotate(this Transform t, Vector3 endValue, float duration, RotateMode mode = RotateMode.Fast) {
			return new Tweener(t, duration, () => {
				Vector3 a = t.eulerAngles, d = endValue - a;
				d = new Vector3(Short(d.x), Short(d.y), Short(d.z));
				return e => t.eulerAngles = a + d * e;
			});
		}

		static float Short(float angle) {
			angle %= 360;
			return angle > 180 ? angle - 360 : angle < -180 ? angle + 360 : angle;
		}

		// From the current position through the waypoints in straight lines, at even speed.
		public static Tweener DOPath(this Transform t, Vector3[] path, float duration, PathType pathType, PathMode pathMode) {
			return new Tweener(t, duration, () => {
				var p = new List<Vector3> { t.position };
				p.AddRange(path);
				var at = new float[p.Count];
				for (int i = 1; i < p.Count; i++) at[i] = at[i - 1] + (p[i] - p[i - 1]).magnitude;
				return e => {
					float s = e * at[p.Count - 1];
					int i = 1;
					while (i < p.Count - 1 && at[i] < s) i++;
					float len = at[i] - at[i - 1];
					t.position = len > 0 ? p[i - 1] + (p[i] - p[i - 1]) * ((s - at[i - 1]) / len) : p[i];
				};
			});
		}

		// vibrato * duration swings in the xy plane, each within randomness degrees of the reverse of the last,
		// shrinking from strength to nothing; the scale ends where it started.
		public static Tweener DOShakeScale(this Transform t, float duration, float strength, int vibrato, float randomness) {
			return new Tweener(t, duration, () => {
				Vector3 a = t.localScale;
				int n = Math.Max(2, (int)(vibrato * duration));
				var p = new Vector3[n + 1];
				float angle = UnityEngine.Random.Range(0f, 360f);
				for (int i = 1; i < n; i++) {
					angle += 180 + UnityEngine.Random.Range(-randomness, randomness);
					p[i] = new Vector3(Mathf.Cos(angle * Mathf.Deg2Rad), Mathf.Sin(angle * Mathf.Deg2Rad), 0) * (strength * (n - i) / n);
				}
				return e => {
					int i = Math.Min((int)(e * n), n - 1);
					t.localScale = a + p[i] + (p[i + 1] - p[i]) * (e * n - i);
				};
			}).SetEase(Ease.Linear);
		}

		public static Tweener DOFade(this SpriteRenderer r, float endValue, float duration) { return Alpha(r, () => r.color, c => r.color = c, endValue, duration); }
		public static Tweener DOFade(this Graphic g, float endValue, float duration) { return Alpha(g, () => g.color, c => g.color = c, endValue, duration); }
		public static Tweener DOFade(this CanvasGroup g, float endValue, float duration) { return Float(g, () => g.alpha, x => g.alpha = x, endValue, duration); }
		public static Tweener DOFade(this AudioSource s, float endValue, float duration) { return Float(s, () => s.volume, x => s.volume = x, endValue, duration); }
		public static Tweener DOColor(this SpriteRenderer r, Color endValue, float duration) { return Colour(r, () => r.color, c => r.color = c, endValue, duration); }
		public static Tweener DOColor(this Graphic g, Color endValue, float duration) { return Colour(g, () => g.color, c => g.color = c, endValue, duration); }
	}
}
