using System;
using UnityEngine;
using Engine;

public class FXExpirationBehaviour : MonoBehaviour {
	protected ParticleSystem[] particleSystems;
	public bool shouldDeleteOnFinish = true;
	
	// Use this for initialization
	void Start () {
		particleSystems = GetComponentsInChildren<ParticleSystem>();
	}
	
	// Update is called once per frame
	void Update () {
		if(shouldDeleteOnFinish) {
			bool foundAliveParticleSystem = false;
			foreach(ParticleSystem particleSystem in particleSystems) {
				if (particleSystem.IsAlive()) {
					foundAliveParticleSystem = true;
					break;
				}
			}
			
			// If we didn't find a live particle system, destroy
			if(!foundAliveParticleSystem) {
				UnityEngine.Object.Destroy(this.gameObject);
			}
		}
	}
}
