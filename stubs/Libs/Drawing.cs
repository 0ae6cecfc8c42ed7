// Stand-ins for the IMGUI line-drawing helpers Drawing and GuiHelper: no-ops, as nothing is drawn here.
using UnityEngine;

public static class Drawing {
	public static void DrawLine(Vector2 pointA, Vector2 pointB, Color color, float width, bool antiAlias) {
	}

	public static void DrawCircle(Vector2 center, int radius, Color color, float width, int segments) {
	}
}

public static class GuiHelper {
	public static void DrawLine(Vector2 pointA, Vector2 pointB, Color color, float width) {
	}
}
