/*
 * Steps a position by semi-implicit Euler, where velocity is updated first and the new velocity
 * moves the point. For example, accel (0,-10), vel 0 and dt 0.1 give vel (0,-1) and a move of
 * (0,-0.1).
 */
using UnityEngine;

using PELTARO;

public class Integrator : MonoBehaviour {
	public Vector2 accel;
	public Vector2 vel;

	public Vector2 Integrate(Vector2 oldPos){
		vel += accel * SingletonMonoBehaviourClass<TimeMgr>.instance.deltaTime;
		return oldPos + vel * SingletonMonoBehaviourClass<TimeMgr>.instance.deltaTime;
	}
	
}
