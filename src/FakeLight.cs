/*
 * Lazily finds and caches the scene's FakeLight for global access.
 */
using UnityEngine;
using UnityEngine.UI;
using DG.Tweening;

public class FakeLight : MonoBehaviour 
{
	private static FakeLight _instance;
	public static FakeLight Instance
	{
		get
		{
			// Unity's null check also catches destroyed objects, triggering a new search.
			if (_instance == null) { _instance = FindObjectOfType<FakeLight>(); }
			return _instance;
		}
	}   
}
