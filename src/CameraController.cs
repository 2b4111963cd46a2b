/*
 * Keeps the camera following either a GameObject or a fixed world point, standing back from it
 * along the camera's own backward axis by a zoom distance. SetTarget or SetTargetPosition picks
 * what to follow and calls SetCameraPosition, which either snaps the camera into place or stores a
 * goal point and clears isCameraSet. LateUpdate eases toward that goal and, once within one unit,
 * tracks the live target every frame with SmoothDamp on unscaled time, so it still moves while
 * Time.timeScale is 0. A targetPosition of Vector3.positiveInfinity means no point is set, and
 * movement halts while the followed Character's isAlive() returns false.
 */
using UnityEngine;

public class CameraController : MonoBehaviour {

	// Store the offset
  private Ray? rayToCamera;
  private Vector3 cameraPosition;
  private float cameraZoom;
  public GameObject target;
  private Character targetCharacter;
  [HideInInspector]
  public Vector3 targetPosition;
  public float smoothTime = 0.3F;
  public float smoothTimeMultiplier = 1.0F;
  private Vector3 velocity = Vector3.zero;
  /// <summary>
  /// False while easing toward the stored cameraPosition after a transition; true while tracking
  /// the target live.
  /// </summary>
  private bool isCameraSet = true;
  public float defaultZoom = 600f; // calculated against 3 players distance

	// Use this for initialization
	void Start () {
    this.targetPosition = Vector3.positiveInfinity;
    if (GameManager.Instance.gameScenePlayLevelManager != null && GameManager.Instance.gameScenePlayLevelManager.activePlayer != null) {
      SetTarget(GameManager.Instance.gameScenePlayLevelManager.activePlayer.gameObject);
    }
  }

  // Update is called once per frame
  void LateUpdate() {
    if (target != null || !Vector3.positiveInfinity.Equals(this.targetPosition)) {
      if (targetCharacter != null && !targetCharacter.isAlive()) {
        return;
      }

      Vector3 targetCameraPosition = Vector3.positiveInfinity;
      if (isCameraSet) {
        if (target != null) {
          // With an unrotated camera and a zoom of 600, a target at (0, 0, 0) gives a goal of (0,
          // 0, -600).
          targetCameraPosition = target.transform.position + (transform.TransformDirection (Vector3.back) * cameraZoom);
        } else if (!Vector3.positiveInfinity.Equals(this.targetPosition)) {
          targetCameraPosition = this.targetPosition + (transform.TransformDirection (Vector3.back) * cameraZoom);
        }
      } else {
        targetCameraPosition = cameraPosition;
        // Live tracking resumes on the frame after the camera gets within one unit of the stored
        // goal.
        float distance = Vector3.Distance(transform.position, cameraPosition);
        if (distance <= 1) {
          isCameraSet = true;
        }
      }
      // Smooth time is divided by the multiplier, so 0.3 with a multiplier of 2 gives 0.15 and a
      // faster catch-up.
      if (!targetCameraPosition.Equals(Vector3.negativeInfinity) && Time.unscaledDeltaTime > 0f) {
        // 📌 NOTE:
        // When the time scale is set to 0 SmoothDamp returns NaN values
        // The next line has been modified to fix the problem by using the method signature including the `deltaTime` param
        // The next url with extended info about it:
        // https://answers.unity.com/questions/1100604/why-is-time-suppressed-from-affecting-velocityv.html
        transform.position = Vector3.SmoothDamp(
          transform.position, 
          targetCameraPosition, 
          ref this.velocity, 
          this.smoothTime / this.smoothTimeMultiplier,
          Mathf.Infinity,
          Time.unscaledDeltaTime
        );
      }
    }
  }

  public void SetTargetPosition(Vector3 position) {
    if (targetCharacter != null) {
      targetCharacter.SetIsCameraTarget(false);
    }
    target = null;
    targetCharacter = null;
    this.targetPosition = position;
    SetCameraPosition();
  }

  public void SetTarget(GameObject newTarget) {
    SetTarget(newTarget, this.defaultZoom, true);
  }

  public void SetTarget(GameObject newTarget, bool withTransition) {
    SetTarget(newTarget, this.defaultZoom, withTransition);
  }

  public void SetTarget(GameObject newTarget, float zoom, bool withTransition) {
    if (targetCharacter != null) {
      targetCharacter.SetIsCameraTarget(false);
    }
    target = newTarget;
    // With the point cleared, a target that later becomes null does not send LateUpdate back to an
    // older point.
    this.targetPosition = Vector3.positiveInfinity;
    if (target != null) {
      SetTargetComponents();
      SetCameraPosition(zoom, withTransition);
    }
  }

  // Transpose camera position
  protected void SetCameraPosition() {
    SetCameraPosition(this.defaultZoom, true);
  }

  protected void SetCameraPosition(float zoom, bool withTransition) {
    Vector3 refPosition = Vector3.positiveInfinity; 
    if (target != null) {
      refPosition = target.transform.position;
    } else if (!Vector3.positiveInfinity.Equals(this.targetPosition)) {
      refPosition = targetPosition;
    } else {
      // With neither a target nor a point set, zoom and position stay as they were.
      return;
    }
    this.rayToCamera = new Ray(refPosition, transform.TransformDirection(Vector3.back));
    this.cameraZoom = zoom;
    if (withTransition) {
      this.cameraPosition = this.rayToCamera.Value.GetPoint(zoom);
      this.isCameraSet = false;
    } else {
      transform.position = this.rayToCamera.Value.GetPoint(zoom);
      this.isCameraSet = true;
    }
  }

  protected void SetTargetComponents() {
    if (target != null && target.GetComponent<Character>() != null) {
      target.GetComponent<Character>().SetIsCameraTarget(true);
      this.targetCharacter = target.GetComponent<Character>();
    } else {
      this.targetCharacter = null;
    }
  }
}
