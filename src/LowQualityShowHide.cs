/*
 * Sets two optional targets at Start from the game manager's low-quality flag: one is shown only
 * in low quality and the other is hidden only in low quality. Whichever one ends up inactive is
 * destroyed after a 0.1 to 0.5 second delay when destroy is set.
 */
using UnityEngine;

public class LowQualityShowHide : MonoBehaviour {
    public GameObject showTargetLow;
    public GameObject hideTargetLow;
    public bool destroy = true;

    void Awake() {
    }

    void Start() {
        // Unassigned targets are skipped, so either field may be left empty.
        if (hideTargetLow != null) {
            if (GameManager.Instance.lowQuality) {
                hideTargetLow.SetActive(false);
                if (destroy) {
                    Destroy(hideTargetLow, Random.Range(0.1f, 0.5f));
                }
            } else {
                hideTargetLow.SetActive(true);
            }
        }
        
        if (showTargetLow != null) {
            if (GameManager.Instance.lowQuality) {
                showTargetLow.SetActive(true);
            } else {
                showTargetLow.SetActive(false);
                if (destroy) {
                    Destroy(showTargetLow, Random.Range(0.1f, 0.5f));
                }
            }
        }
    }
}
