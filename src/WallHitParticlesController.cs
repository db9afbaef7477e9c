/*
 * Pooled wall-hit particle effect: OnBorrow places it at the given position and rotation and
 * starts playback, and Update returns the active object to the pool once its particles have
 * finished.
 */
using UnityEngine;
using System.Collections;

public class WallHitParticlesController : PoolableMonoBehaviour {

	private ParticleSystem _particleSystem;


	private void Awake() {
		_particleSystem = GetComponent<ParticleSystem>();
	}

	private void Update() {
		if (gameObject.activeSelf == true &&
		    !_particleSystem.IsAlive()) {
			PoolManager.Instance.Release (gameObject.name, gameObject, false);
		}
	}



	public override void OnBorrow(Hashtable parameters) {
		// The parameters must hold "position" and "rotation" entries of exactly these types, or
		// the unboxing casts throw.
		Vector3 position = (Vector3)parameters["position"];
		Quaternion rotation = (Quaternion)parameters["rotation"];

		transform.position = position;
		transform.rotation = rotation;

		_particleSystem.Play ();
	}

	public override void OnInstantiate() {
	}

	public override void OnRelease(OnReleaseCallback callback) {
	}

}
