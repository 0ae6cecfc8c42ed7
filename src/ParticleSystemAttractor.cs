/*
 * Sends the current particles of a system towards a target point and sets their lifetimes so they
 * reach it at about the moment they die.
 */
using UnityEngine;

public class ParticleSystemAttractor : MonoBehaviour {

	public void Attract(ParticleSystem ps, Transform target,Vector3 offset,float speed) {
		// Particle positions are compared in the system's local space, so the target is converted
		// into it.
		Vector3 center = ps.transform.InverseTransformPoint(target.position + offset);
		
		// A buffer of 100 particles means only up to 100 are moved each call.
		ParticleSystem.Particle[] particles = new ParticleSystem.Particle[100];
		int particleCount = ps.GetParticles(particles);
		
		for(int i=0;i<particleCount;i++) {
			float lifetime = Vector2.Distance(particles[i].position, center);
			particles[i].velocity = (center-particles[i].position) * speed * Random.Range(1.5f,1.8f) ;
			// This clears the z component, keeping the motion in the 2D plane.
			particles[i].velocity = new Vector2(particles[i].velocity.x,particles[i].velocity.y);
			// Remaining lifetime is distance divided by speed: at a distance of 100 and a velocity
			// magnitude of 300 it is 1/3 second.
			particles[i].lifetime = lifetime/particles[i].velocity.magnitude;
			particles[i].size = 70;
		}
		ps.SetParticles(particles, particleCount);
	}
}
