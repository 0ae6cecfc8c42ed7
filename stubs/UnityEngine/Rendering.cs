// Stand-in for the Unity engine: renderers, sprites, materials, particles, camera and screen, held as state only.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine {
	/// <summary>
	/// Sorting order and material are only held here; nothing is drawn.
	/// </summary>
	public class Renderer : Component {
		public bool enabled = true;
		public int sortingOrder;
		public Material material;
	}

	public class SpriteRenderer : Renderer {
		public Sprite sprite;
		public Color color = Color.white;

		// The world box around the sprite's four corners as the transform places them.
		public Bounds bounds {
			get {
				if (sprite == null) return new Bounds(transform.position, Vector3.zero);
				Bounds b = sprite.bounds;
				float x0 = float.MaxValue, y0 = float.MaxValue, x1 = float.MinValue, y1 = float.MinValue, z = transform.position.z;
				for (int i = 0; i < 4; i++) {
					Vector3 p = transform.TransformPoint(b.center + new Vector3(i % 2 == 0 ? -b.extents.x : b.extents.x, i < 2 ? -b.extents.y : b.extents.y));
					x0 = Math.Min(x0, p.x); y0 = Math.Min(y0, p.y); x1 = Math.Max(x1, p.x); y1 = Math.Max(y1, p.y);
				}
				return new Bounds(new Vector3((x0 + x1) / 2, (y0 + y1) / 2, z), new Vector3(x1 - x0, y1 - y0));
			}
		}
	}

	public class MeshRenderer : Renderer { }

	public class LineRenderer : Renderer {
		Vector3[] positions = { Vector3.zero, Vector3.forward };
		public float startWidth = 1, endWidth = 1;
		public Color startColor = Color.white, endColor = Color.white;

		public int positionCount { get { return positions.Length; } set { Array.Resize(ref positions, value); } }
		public void SetVertexCount(int count) { positionCount = count; }
		public void SetPosition(int index, Vector3 position) { positions[index] = position; }
		public Vector3 GetPosition(int index) { return positions[index]; }
		public void SetWidth(float start, float end) { startWidth = start; endWidth = end; }
		public void SetColors(Color start, Color end) { startColor = start; endColor = end; }
	}

	public class TrailRenderer : Renderer {
		public float time = 5, startWidth = 1, endWidth = 1;
		// No trail points are laid down by motion here, so there is none to move.
		public void SetPosition(int index, Vector3 position) { }
	}

	public class TextMesh : Component {
		public string text = "";
		public Color color = Color.white;
	}

	// A placeholder: only its size in world units and where its pivot sits.
	public class Sprite : Object {
		public Bounds bounds { get; private set; }
		public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot, float pixelsPerUnit = 100f) {
			Vector3 size = new Vector3(rect.width / pixelsPerUnit, rect.height / pixelsPerUnit);
			return new Sprite { bounds = new Bounds(new Vector3((0.5f - pivot.x) * size.x, (0.5f - pivot.y) * size.y), size) };
		}
	}

	public class Texture : Object {
		public int width { get; protected set; }
		public int height { get; protected set; }
	}

	public class Texture2D : Texture {
		public Texture2D(int width, int height) { this.width = width; this.height = height; }
		// Pixels are not kept: nothing is drawn.
		public void SetPixel(int x, int y, Color color) { }
		public void Apply() { }
	}

	public class Shader : Object {
		/// <summary>
		/// Always returns a new shader, even for an unknown name, where Unity returns null.
		/// </summary>
		public static Shader Find(string name) { return new Shader { name = name }; }
	}

	public class Material : Object {
		readonly Dictionary<string, Color> colors = new Dictionary<string, Color>();
		readonly Dictionary<string, float> floats = new Dictionary<string, float>();

		/// <summary>
		/// The shader argument is ignored here, unlike Unity.
		/// </summary>
		public Material(Shader shader) { }
		public void SetColor(string name, Color value) { colors[name] = value; }
		public Color GetColor(string name) { colors.TryGetValue(name, out Color c); return c; }
		public void SetFloat(string name, float value) { floats[name] = value; }
		public float GetFloat(string name) { floats.TryGetValue(name, out float f); return f; }
	}

	public class ParticleSystem : Component {
		Particle[] particles = new Particle[0];
		bool emitting = true;

		public struct Particle {
			public Vector3 position, velocity;
			public float lifetime, size;
		}

		public struct EmissionModule {
			readonly ParticleSystem system;
			internal EmissionModule(ParticleSystem system) { this.system = system; }
			public bool enabled { get { return system.emitting; } set { system.emitting = value; } }
		}

		public bool isPlaying { get; private set; } = true;
		public EmissionModule emission { get { return new EmissionModule(this); } }
		public bool enableEmission { get { return emitting; } set { emitting = value; } }
		public void Stop() { isPlaying = false; }

		public int GetParticles(Particle[] array) {
			int n = Math.Min(array.Length, particles.Length);
			Array.Copy(particles, array, n);
			return n;
		}
		public void SetParticles(Particle[] array, int size) {
			particles = new Particle[size];
			Array.Copy(array, particles, size);
		}
	}

	// An orthographic camera looking down +z; rect is its part of the screen, 0..1.
	public class Camera : Behaviour {
		public float orthographicSize = 5;
		public Rect rect = new Rect(0, 0, 1, 1);

		public static Camera main {
			get {
				// Falls back to any enabled camera when none is tagged MainCamera, where Unity
				// returns null.
				Camera[] all = FindObjectsOfType<Camera>().Where(c => c.enabled).ToArray();
				return all.FirstOrDefault(c => c.CompareTag("MainCamera")) ?? all.FirstOrDefault();
			}
		}

		public float aspect { get { return rect.width * Screen.width / (rect.height * Screen.height); } }

		public Vector3 WorldToViewportPoint(Vector3 position) {
			Vector3 p = Quaternion.Inverse(transform.rotation) * (position - transform.position);
			return new Vector3(p.x / (2 * orthographicSize * aspect) + 0.5f, p.y / (2 * orthographicSize) + 0.5f, p.z);
		}
		public Vector3 WorldToScreenPoint(Vector3 position) {
			Vector3 v = WorldToViewportPoint(position);
			return new Vector3((rect.x + v.x * rect.width) * Screen.width, (rect.y + v.y * rect.height) * Screen.height, v.z);
		}
	}

	public static class Screen {
		/// <summary>
		/// Fixed at 1920 by 1080 here; Unity reports the real screen.
		/// </summary>
		public static int width { get { return 1920; } }
		public static int height { get { return 1080; } }
	}

	public static class Cursor {
		public static bool visible = true;
	}

	public static class GUI {
		/// <summary>
		/// Draws nothing here, unlike Unity.
		/// </summary>
		public static void BeginGroup(Rect position) { }
		public static void EndGroup() { }
	}

	public static class GUILayout {
		public static void Label(string text) { }
	}
}
