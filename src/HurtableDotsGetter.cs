/*
 * Holds only an inspector reference to a particle system and has no behaviour of its own.
 */
using UnityEngine;

public class HurtableDotsGetter : MonoBehaviour {

	public ParticleSystem dotsParticleSystem;

}
