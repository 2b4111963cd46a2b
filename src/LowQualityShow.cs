/*
 * Keeps the target active only in low quality; otherwise it deactivates it and, if destroy is set,
 * removes it 0.1 to 0.5 seconds later.
 */
using UnityEngine;

public class LowQualityShow : MonoBehaviour {
    public GameObject target;
    public bool destroy = true;

    void Awake() {
        if (target == null) {
            target = gameObject;
        }
    }

    void Start() {
        if (GameManager.Instance.lowQuality) {
            target.SetActive(true);
        } else {
            target.SetActive(false);
            if (destroy) {
                Destroy(target, Random.Range(0.1f, 0.5f));
            }
        }
    }
}
