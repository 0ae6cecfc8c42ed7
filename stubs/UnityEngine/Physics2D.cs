// Stand-in for the Unity engine: 2D colliders, their world shapes, the Physics2D queries and trigger messages (no solver).
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine {
	public class Rigidbody2D : Component { }

	public struct ContactPoint2D { }

	public struct RaycastHit2D {
		public Vector2 point, normal;
		public float distance;
		public Collider2D collider;
	}

	// A world-space shape: a circle (c, r) when p is null, else a polygon.
	class Shape2D {
		public Vector2 c;
		public float r;
		public Vector2[] p;

		// The corners of a box of that size around the origin.
		internal static Vector2[] Box(Vector2 size) {
			float x = size.x / 2, y = size.y / 2;
			return new[] { new Vector2(-x, -y), new Vector2(x, -y), new Vector2(x, y), new Vector2(-x, y) };
		}
	}

	public abstract class Collider2D : Behaviour {
		internal static readonly List<Collider2D> all = new List<Collider2D>();
		static HashSet<(Collider2D, Collider2D)> pairs = new HashSet<(Collider2D, Collider2D)>();

		public bool isTrigger;
		public Vector2 offset;

		static Collider2D() {
			Engine.FixedTick += SendTriggers;
			Engine.Resetting += () => { all.Clear(); pairs.Clear(); };
		}
		protected Collider2D() { all.Add(this); }

		internal abstract Shape2D Shape();

		public Bounds bounds {
			get {
				Shape2D s = Shape();
				if (s == null) return new Bounds(transform.position, Vector3.zero);
				Vector2 min, max;
				if (s.p == null) {
					min = s.c - Vector2.one * s.r;
					max = s.c + Vector2.one * s.r;
				} else {
					min = max = s.p[0];
					foreach (Vector2 v in s.p) {
						min = new Vector2(MathF.Min(min.x, v.x), MathF.Min(min.y, v.y));
						max = new Vector2(MathF.Max(max.x, v.x), MathF.Max(max.y, v.y));
					}
				}
				return new Bounds(new Vector3((min.x + max.x) / 2, (min.y + max.y) / 2, transform.position.z), max - min);
			}
		}

		internal static List<Collider2D> Live() {
			all.RemoveAll(c => c == null);
			return all.Where(c => c.isActiveAndEnabled).ToList();
		}

		// Enter on the first overlapping frame, Stay on the next ones, Exit once apart, deactivated or
		// destroyed. A collider switched off leaves its pairs without an Exit, as in the engine
		// version the game was written for (FireContainer's cooldown keeps its caught fire through it).
		static void SendTriggers() {
			var now = new HashSet<(Collider2D, Collider2D)>();
			List<Collider2D> live = Live();
			Shape2D[] shapes = live.Select(c => c.Shape()).ToArray();
			Rigidbody2D[] bodies = live.Select(c => c.GetComponentInParent<Rigidbody2D>()).ToArray();
			for (int i = 0; i < live.Count; i++) {
				for (int j = i + 1; j < live.Count; j++) {
					Collider2D a = live[i], b = live[j];
					if (!a.isTrigger && !b.isTrigger || bodies[i] == bodies[j] || shapes[i] == null || shapes[j] == null) continue;
					if (!a.isActiveAndEnabled || !b.isActiveAndEnabled || !Physics2D.Overlap(shapes[i], shapes[j])) continue;
					now.Add((a, b));
					string message = pairs.Contains((a, b)) ? "OnTriggerStay2D" : "OnTriggerEnter2D";
					a.gameObject.SendMessage(message, b, SendMessageOptions.DontRequireReceiver);
					b.gameObject.SendMessage(message, a, SendMessageOptions.DontRequireReceiver);
				}
			}
			HashSet<(Collider2D, Collider2D)> old = pairs;
			pairs = now;
			foreach (var (a, b) in old) {
				if (now.Contains((a, b)) || a != null && b != null && (!a.enabled || !b.enabled)) continue;
				if (a != null) a.gameObject.SendMessage("OnTriggerExit2D", b, SendMessageOptions.DontRequireReceiver);
				if (b != null) b.gameObject.SendMessage("OnTriggerExit2D", a, SendMessageOptions.DontRequireReceiver);
			}
		}
	}

	public class BoxCollider2D : Collider2D {
		public Vector2 size = Vector2.one;

		internal override Shape2D Shape() {
			return new Shape2D { p = Shape2D.Box(size).Select(v => (Vector2)transform.TransformPoint(offset + v)).ToArray() };
		}
	}

	public class CircleCollider2D : Collider2D {
		public float radius = 0.5f;

		internal override Shape2D Shape() {
			Vector3 s = transform.lossyScale;
			return new Shape2D { c = transform.TransformPoint(offset), r = radius * MathF.Max(MathF.Abs(s.x), MathF.Abs(s.y)) };
		}
	}

	public class PolygonCollider2D : Collider2D {
		public Vector2[] points = new Vector2[0];
		/// <summary>
		/// pathCount has no effect in this stub, and only points form the shape, whereas a Unity
		/// PolygonCollider2D can hold several paths.
		/// </summary>
		public int pathCount = 1;

		internal override Shape2D Shape() {
			if (points.Length == 0) return null;
			return new Shape2D { p = points.Select(v => (Vector2)transform.TransformPoint(offset + v)).ToArray() };
		}
	}

	public static class Physics2D {
		const float Inf = float.PositiveInfinity;

		public static RaycastHit2D[] RaycastAll(Vector2 origin, Vector2 direction, float distance = Inf) {
			Vector2 d = direction.normalized;
			return Hits(distance, (c, s) => {
				var h = new RaycastHit2D { collider = c };
				if (Contains(s, origin)) {
					h.point = origin;
					h.normal = -d;
					return h;
				}
				h.distance = s.p == null ? RayCircle(origin, d, s.c, s.r) : Inf;
				if (s.p == null) h.normal = (origin + d * h.distance - s.c).normalized;
				else Edges(s.p, (a, b) => {
					float t = RaySeg(origin, d, a, b);
					if (t < h.distance) {
						h.distance = t;
						h.normal = Against(b - a, d);
					}
				});
				h.point = origin + d * h.distance;
				return h;
			});
		}

		public static RaycastHit2D[] CircleCastAll(Vector2 origin, float radius, Vector2 direction, float distance) {
			Vector2 d = direction.normalized;
			var me = new Shape2D { c = origin, r = radius };
			return Hits(distance, (c, s) => {
				float t = CircleTime(me, d, s);
				Vector2 m = origin + d * t, q = Nearest(s, m);
				Vector2 n = Contains(s, m) ? q - m : m - q;
				return new RaycastHit2D { collider = c, distance = t, point = q, normal = n == Vector2.zero ? -d : n.normalized };
			});
		}

		public static RaycastHit2D[] BoxCastAll(Vector2 origin, Vector2 size, float angle, Vector2 direction, float distance) {
			Vector2 d = direction.normalized;
			float cos = MathF.Cos(angle * Mathf.Deg2Rad), sin = MathF.Sin(angle * Mathf.Deg2Rad);
			var me = new Shape2D { p = Shape2D.Box(size)
				.Select(v => origin + new Vector2(v.x * cos - v.y * sin, v.x * sin + v.y * cos)).ToArray() };
			return Hits(distance, (c, s) => {
				var h = new RaycastHit2D { collider = c };
				if (s.p == null) {
					h.distance = Overlap(me, s) ? 0 : CircleTime(s, -d, me);
					var moved = new Shape2D { p = me.p.Select(v => v + d * h.distance).ToArray() };
					Vector2 q = Nearest(moved, s.c), n = (Contains(moved, s.c) ? s.c - q : q - s.c).normalized;
					h.normal = n == Vector2.zero ? -d : n;
					h.point = s.c + h.normal * s.r;
				} else if (Overlap(me, s)) {
					h.normal = Separation(me.p, s.p);
					h.point = Nearest(s, origin);
				} else {
					h.distance = Inf;
					foreach (Vector2 v in me.p) Edges(s.p, (a, b) => { float t = RaySeg(v, d, a, b); Closer(ref h, t, v + d * t, b - a, d); });
					foreach (Vector2 v in s.p) Edges(me.p, (a, b) => Closer(ref h, RaySeg(v, -d, a, b), v, b - a, d));
				}
				return h;
			});
		}

		public static int OverlapCircleNonAlloc(Vector2 point, float radius, Collider2D[] results) {
			return Fill(new Shape2D { c = point, r = radius }, results);
		}

		public static int OverlapAreaNonAlloc(Vector2 pointA, Vector2 pointB, Collider2D[] results) {
			Vector2 a = new Vector2(MathF.Min(pointA.x, pointB.x), MathF.Min(pointA.y, pointB.y)), b = new Vector2(MathF.Max(pointA.x, pointB.x), MathF.Max(pointA.y, pointB.y));
			return Fill(new Shape2D { p = new[] { a, new Vector2(b.x, a.y), b, new Vector2(a.x, b.y) } }, results);
		}

		static int Fill(Shape2D area, Collider2D[] results) {
			int n = 0;
			foreach (Collider2D c in Collider2D.Live()) {
				if (n == results.Length) break;
				Shape2D s = c.Shape();
				if (s != null && Overlap(area, s)) results[n++] = c;
			}
			return n;
		}

		static RaycastHit2D[] Hits(float distance, Func<Collider2D, Shape2D, RaycastHit2D> test) {
			var hits = new List<RaycastHit2D>();
			foreach (Collider2D c in Collider2D.Live()) {
				Shape2D s = c.Shape();
				if (s == null) continue;
				RaycastHit2D h = test(c, s);
				if (h.distance <= distance && h.distance < Inf) hits.Add(h);
			}
			return hits.OrderBy(h => h.distance).ToArray();
		}

		static void Closer(ref RaycastHit2D h, float t, Vector2 point, Vector2 edge, Vector2 d) {
			if (t >= h.distance) return;
			h.distance = t;
			h.point = point;
			h.normal = Against(edge, d);
		}

		static void Edges(Vector2[] p, Action<Vector2, Vector2> edge) {
			for (int i = 0; i < p.Length; i++) edge(p[i], p[(i + 1) % p.Length]);
		}

		static float Cross(Vector2 a, Vector2 b) { return a.x * b.y - a.y * b.x; }

		// The unit normal of an edge, on the side facing against the motion d.
		static Vector2 Against(Vector2 e, Vector2 d) {
			Vector2 n = new Vector2(-e.y, e.x).normalized;
			return Vector2.Dot(n, d) > 0 ? -n : n;
		}

		// Where o + t*d crosses the segment ab (t >= 0), or infinity.
		static float RaySeg(Vector2 o, Vector2 d, Vector2 a, Vector2 b) {
			Vector2 e = b - a, w = a - o;
			float den = Cross(d, e);
			if (den == 0) return Inf;
			float t = Cross(w, e) / den, u = Cross(w, d) / den;
			return t >= 0 && u >= 0 && u <= 1 ? t : Inf;
		}

		// Where o + t*d (d unit) enters the circle (c, r): 0 when o is inside, infinity on a miss.
		static float RayCircle(Vector2 o, Vector2 d, Vector2 c, float r) {
			Vector2 m = o - c;
			float b = Vector2.Dot(m, d), q = Vector2.Dot(m, m) - r * r;
			if (q <= 0) return 0;
			float disc = b * b - q;
			return b > 0 || disc < 0 ? Inf : -b - MathF.Sqrt(disc);
		}

		// How far the circle me moves along d until it touches s.
		static float CircleTime(Shape2D me, Vector2 d, Shape2D s) {
			if (Overlap(me, s)) return 0;
			if (s.p == null) return RayCircle(me.c, d, s.c, s.r + me.r);
			float t = Inf;
			Edges(s.p, (a, b) => {
				Vector2 n = new Vector2(a.y - b.y, b.x - a.x).normalized * me.r;
				t = MathF.Min(t, MathF.Min(RayCircle(me.c, d, a, me.r), MathF.Min(RaySeg(me.c, d, a + n, b + n), RaySeg(me.c, d, a - n, b - n))));
			});
			return t;
		}

		static bool Contains(Shape2D s, Vector2 q) {
			if (s.p == null) return Vector2.Dot(q - s.c, q - s.c) < s.r * s.r;
			bool inside = false;
			Vector2[] p = s.p;
			for (int i = 0, j = p.Length - 1; i < p.Length; j = i++)
				if ((p[i].y > q.y) != (p[j].y > q.y) && q.x < (p[j].x - p[i].x) * (q.y - p[i].y) / (p[j].y - p[i].y) + p[i].x) inside = !inside;
			return inside;
		}

		// The point of s's outline nearest to q.
		static Vector2 Nearest(Shape2D s, Vector2 q) {
			if (s.p == null) {
				Vector2 v = (q - s.c).normalized;
				return s.c + (v == Vector2.zero ? Vector2.right : v) * s.r;
			}
			Vector2 best = s.p[0];
			Edges(s.p, (a, b) => {
				Vector2 e = b - a;
				float l = Vector2.Dot(e, e);
				Vector2 c = a + e * (l > 0 ? Mathf.Clamp01(Vector2.Dot(q - a, e) / l) : 0);
				if ((q - c).sqrMagnitude < (q - best).sqrMagnitude) best = c;
			});
			return best;
		}

		internal static bool Overlap(Shape2D a, Shape2D b) {
			if (a.p == null) return Contains(b, a.c) || (Nearest(b, a.c) - a.c).sqrMagnitude <= a.r * a.r;
			if (b.p == null) return Overlap(b, a);
			bool crossed = false;
			Edges(a.p, (a0, a1) => Edges(b.p, (b0, b1) => crossed |= RaySeg(a0, a1 - a0, b0, b1) <= 1));
			return crossed || Contains(b, a.p[0]) || Contains(a, b.p[0]);
		}

		// The shortest way out for polygon a overlapping polygon b, over the edge normals of both.
		static Vector2 Separation(Vector2[] a, Vector2[] b) {
			float best = Inf;
			Vector2 result = Vector2.up;
			foreach (Vector2[] p in new[] { a, b }) {
				Edges(p, (p0, p1) => {
					Vector2 n = new Vector2(p0.y - p1.y, p1.x - p0.x).normalized;
					if (n == Vector2.zero) return;
					float minA = a.Min(v => Vector2.Dot(v, n)), maxA = a.Max(v => Vector2.Dot(v, n));
					float minB = b.Min(v => Vector2.Dot(v, n)), maxB = b.Max(v => Vector2.Dot(v, n));
					if (maxB - minA < best) { best = maxB - minA; result = n; }
					if (maxA - minB < best) { best = maxA - minB; result = -n; }
				});
			}
			return result;
		}
	}
}
