/*
 * Starts or stops one particle system, using the active flag so repeated calls do nothing.
 */
using UnityEngine;

namespace JALNERO.Core.Tactical.Ship {
	public class SimpleFXController : MonoBehaviour {
		public ParticleSystem particles;
		public bool active;
		
		public void activate() {
			if(!active) {
				particles.Play();
				active=true;
			}
		}
		
		public void deActivate() {
			if(active) {
				particles.Stop();
				active=false;
			}
		}
	}
}
