/*
 * Two transforms yoyo forever between their start and an offset of (-2, 2, 0), one through DOMove,
 * one through a getter/setter tween.
 */
using UnityEngine;
using DG.Tweening;

public class Basics : MonoBehaviour {
	public Transform cubeA, cubeB;

	void Start() {
		DOTween.Init(false, true, LogBehaviour.ErrorsOnly);

		cubeA.DOMove(new Vector3(-2f, 2f, 0), 1).SetRelative().SetLoops(-1, LoopType.Yoyo);
		DOTween.To(()=>cubeB.position, x=> cubeB.position = x, new Vector3(-2f, 2f, 0), 1).SetRelative().SetLoops(-1, LoopType.Yoyo);
	}
}
