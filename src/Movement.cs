using UnityEngine;

using PELTARO;

/// <summary>
/// Holds an IMovement reference.
/// </summary>
public class Movement : MonoBehaviour
{
	public IMovement movementImpl;
	// Use this for initialization
	void Start ()
	{
	}
	
	// Update is called once per frame
	void Update ()
	{
	}
}
