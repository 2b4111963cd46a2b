using UnityEngine;
using UnityEngine.UI;

public class EnemyStatus : MonoBehaviour {
	public GameObject placeholder;
	
	// Use this for initialization
	void Start () {
		// The placeholder starts hidden whatever its state in the scene.
		placeholder.SetActive( false );
	}
}
