/*
 * Shows or hides up to four optional targets at Start by comparing the configured platform with
 * currentPlatform. Targets under Equals react when the two match, and those under Not equals react
 * when they differ. A show target is active when its condition holds, and a hide target is
 * inactive when its condition holds. Any target left inactive is destroyed after a random 0.1 to
 * 0.5 second delay if destroy is set. Unassigned targets are skipped.
 */
using UnityEngine;

public class PlatformShowHide : MonoBehaviour {
    public RuntimePlatform platform;

    [Header("Equals")]
    public GameObject trueShowTarget;
    public GameObject trueHideTarget;

    [Header("Not equals")]
    public GameObject falseShowTarget;
    public GameObject falseHideTarget;

    [Header("Destroy targets after hides")]
    public bool destroy = true;


    /// <summary>
    /// Returns Android on every device, so each comparison in Start depends only on the configured
    /// platform field.
    /// </summary>
    public static RuntimePlatform currentPlatform {
        get {
            return RuntimePlatform.Android;
        }
    }

    void Awake() {

    }

    void Start() {
        if (trueShowTarget != null) {
            // Example: with platform set to Android, trueShowTarget stays active while
            // falseShowTarget is deactivated.
            if (currentPlatform == platform) {
                trueShowTarget.SetActive(true);
            } else {
                trueShowTarget.SetActive(false);
                if (destroy) {
                    Destroy(trueShowTarget, Random.Range(0.1f, 0.5f));
                }
            }
        }

        if (falseShowTarget != null) {
            if (currentPlatform != platform) {
                falseShowTarget.SetActive(true);
            } else {
                falseShowTarget.SetActive(false);
                if (destroy) {
                    Destroy(falseShowTarget, Random.Range(0.1f, 0.5f));
                }
            }
        }

        if (trueHideTarget != null) {
            if (currentPlatform == platform) {
                trueHideTarget.SetActive(false);
                if (destroy) {
                    Destroy(trueHideTarget, Random.Range(0.1f, 0.5f));
                }
            } else {
                trueHideTarget.SetActive(true);
            }
        }

        if (falseHideTarget != null) {
            if (currentPlatform != platform) {
                falseHideTarget.SetActive(false);
                if (destroy) {
                    Destroy(falseHideTarget, Random.Range(0.1f, 0.5f));
                }
            } else {
                falseHideTarget.SetActive(true);
            }
        }
    }
}
