/*
 * Hides the assigned placeholder object as soon as the component starts.
 */
using UnityEngine;

public class PlayerStatus : MonoBehaviour {

    public GameObject placeholder;

	void Start() {
        this.placeholder.SetActive(false);
	}

}
