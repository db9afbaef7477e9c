using UnityEngine;

public class LoadingLogoController : MonoBehaviour {

	// Use this for initialization
	void Start ()
	{
	}
	
	// Update is called once per frame
	void Update ()
	{
		// 150 degrees per second about z, independent of frame rate.
		transform.Rotate(new Vector3(0,0,150) * Time.deltaTime);
	}
}
