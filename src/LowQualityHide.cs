/*
 * Deactivates a target object at Start when the game manager reports low quality, optionally
 * destroying it after a short random delay.
 */
using UnityEngine;

public class LowQualityHide : MonoBehaviour {
    public GameObject target;
    public bool destroy = true;

    void Awake() {
        if (target == null) {
            // With no target assigned, the component acts on its own object.
            target = gameObject;
        }
    }

    void Start() {
        if (GameManager.Instance.lowQuality) {
            target.SetActive(false);
            if (destroy) {
                Destroy(target, Random.Range(0.1f, 0.5f));
            }
        }
    }
}
