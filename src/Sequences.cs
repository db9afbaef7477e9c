using UnityEngine;
using DG.Tweening;

public class Sequences : MonoBehaviour {
	public Transform target;
	
	void Start() {
		Sequence mySequence = DOTween.Sequence();
		mySequence.Append (target.DOMoveY(2, 1)); // Move up for 1 second
		mySequence.Join (target.DORotate (new Vector3(0, 135, 0), 1)); // Rotate on y while starting the movement
		mySequence.Append (target.DOScaleY(0.2f, 1)); // Scale y for 1 second
		// Inserted at time 0 with the Sequence's duration so far (1 + 1 = 2 seconds), so the
		// sideways move lasts the whole up-and-scale run.
		mySequence.Insert (0, target.DOMoveX (4, mySequence.Duration ()).SetRelative ()); // Fit duration to the rest of the Sequence
		// Four loops yoyo, so the Sequence plays forward, back, forward, back and then stops.
		mySequence.SetLoops (4, LoopType.Yoyo); // Apply loops
	}
}
