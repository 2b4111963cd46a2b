/*
 * Moves an orthographic camera to a chosen point and controls zoom as its orthographicSize, kept
 * between minZoom and maxZoom. SetTargetPoint records the point and either snaps there or starts a
 * transition that LateUpdate carries out with Lerp. ZoomIn and ZoomOut step the current size by
 * zoomStep and report whether clamping left the value unchanged.
 */
using UnityEngine;

public class CameraPointController : MonoBehaviour {
  private Vector3? targetPoint;
  private Vector3 cameraPosition;
  public float speed = 1.0f;
  private bool isCameraSet = true;
  public float minZoom = 4;
  public float maxZoom = 8.5f;
  public float zoomStep = 0.5f;

  void Start() {
    SetZoom(4f);
  }

	// Update is called once per frame
	void LateUpdate() {
    if (targetPoint.HasValue && !this.isCameraSet) {
      float distance = Vector3.Distance(transform.position, cameraPosition);
      
      // The flag is set before this frame's Lerp, so the camera can come to rest up to one unit
      // short of the point.
      if (distance <= 1.0f) {
        this.isCameraSet = true;
      }

      // Each frame covers the fraction speed times fixedDeltaTime of the remaining gap; with speed
      // 1 and a fixedDeltaTime of 0.02 that is 2 percent.
      transform.position = Vector3.Lerp(transform.position, cameraPosition, speed * Time.fixedDeltaTime);
    }
	}

  public void SetTargetPoint(Vector3 newTargetPoint) {
    float currentZoom = GetComponent<Camera>().orthographicSize;
    SetTargetPoint(newTargetPoint, currentZoom, true);
  }

  public void SetTargetPoint(Vector3 newTargetPoint, bool withTransition) {
    float currentZoom = GetComponent<Camera>().orthographicSize;
    SetTargetPoint(newTargetPoint, currentZoom, withTransition);
  }

  public void SetTargetPoint(Vector3 newTargetPoint, float zoom, bool withTransition) {
    this.targetPoint = newTargetPoint;
    SetCameraPosition(zoom, withTransition);
  }

  public bool ZoomOut() {
    float currentZoom = GetComponent<Camera>().orthographicSize;
    float newZoom = currentZoom + this.zoomStep;
    return SetZoom(newZoom);
  }

  public bool ZoomIn() {
    float currentZoom = GetComponent<Camera>().orthographicSize;
    float newZoom = currentZoom - this.zoomStep;
    return SetZoom(newZoom);
  }

  public bool SetZoom(float newZoom) {
    float clampZoom = Mathf.Clamp(newZoom, minZoom, maxZoom);
    GetComponent<Camera>().orthographicSize = clampZoom;
    // Returns false when clamping changed the value: a size of 8.5 plus a step of 0.5 asks for 9,
    // gets 8.5 and returns false.
    return clampZoom == newZoom;
	}

  // Transpose camera position
  protected void SetCameraPosition() {
    SetCameraPosition(minZoom, true);
  }
  
  protected void SetCameraPosition(float zoom, bool withTransition) {
    if (!this.targetPoint.HasValue) {
      return;
    }
    // The size is written as given; unlike SetZoom, no clamp to minZoom and maxZoom is applied
    // here.
    GetComponent<Camera>().orthographicSize = zoom;
    cameraPosition = this.targetPoint.Value;
    if (withTransition) {
      this.isCameraSet = false;
    } else {
      transform.position = cameraPosition;
      this.isCameraSet = true;
    }
  }
}
