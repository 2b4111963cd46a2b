using UnityEngine;

public class Rotate : MonoBehaviour
{
	Vector3 angle;

	// Use this for initialization
	void Start ()
	{
		angle = this.transform.eulerAngles;
	}
	
	// Update is called once per frame
	void Update ()
	{
		// Turns 100 degrees per second whatever the frame rate, e.g. 2 degrees per frame at 50
		// fps.
		angle.y += Time.deltaTime * 100;
		this.transform.eulerAngles = angle;
	}
}
