// Stand-in for NGUI's UITexture: a widget holding its material.
using UnityEngine;

public class UITexture : MonoBehaviour {
	public Material material;
}
