/*
 * Smoothly scales the object down on a kill, once per physics step, toward its scale multiplied by
 * the three factors. It then reports completion. The BoxCollider is resized in the opposite
 * direction at the same time.
 */
using UnityEngine;

public class OnCharacterKillShrink : OnCharacterKillBehaviour {
    
	[Header("----------------------------------------")]
	[Range(0,1)]
	public float targetScaleX = 1;
	[Range(0,1)]
	public float targetScaleY = 1;
	[Range(0,1)]
	public float targetScaleZ = 1;
	public float shrinkTime = 1;

	protected Vector3 targetScale;
	protected Vector3 targetColliderScale;
	private Vector3 velocity = Vector3.zero;
	private Vector3 colliderVelocity = Vector3.zero;

	private BoxCollider boxCollider;

	protected bool transitionStarted;

	protected override void Start ()
	{
		base.Start ();

		boxCollider = GetComponent<BoxCollider> ();
	}

	public override void OnCharacterHealthKill(Character.HealthDecrementOperation operation){
		if (!this.isActiveAndEnabled) return;

		transitionStarted = true;

		Vector3 originalScale = transform.localScale;

		targetScale = new Vector3 ();
		// Multiplies by the factor. Example: localScale.x 2 with targetScaleX 0.5 gives 1.
		targetScale.x = originalScale.x * targetScaleX;
		targetScale.y = originalScale.y * targetScaleY;
		targetScale.z = originalScale.z * targetScaleZ;

		// Resize the collider if found
		if (boxCollider)
		{
			Vector3 originalColliderSize = boxCollider.size;

			targetColliderScale = new Vector3 ();
			// Dividing keeps the collider's world size roughly unchanged while the transform
			// shrinks: size 1 with factor 0.5 grows to 2 as the scale halves. A factor of 0
			// targets 0.
			targetColliderScale.x = (targetScaleX == 0 ? 0 : originalColliderSize.x / targetScaleX);
			targetColliderScale.y = (targetScaleY == 0 ? 0 : originalColliderSize.y / targetScaleY);
			targetColliderScale.z = (targetScaleZ == 0 ? 0 : originalColliderSize.z / targetScaleZ);
		}
		
	}

	void FixedUpdate(){

		if (transitionStarted)
		{
			// Compares printed strings, so the shrink ends once the scale matches to display
			// precision; completion is then reported once.
			if (transform.localScale.ToString () != targetScale.ToString ())
			{
				transform.localScale = Vector3.SmoothDamp (transform.localScale, targetScale, ref velocity, shrinkTime, Mathf.Infinity, Time.fixedDeltaTime);

				// Shrink the collider if found
				if (boxCollider)
				{
					boxCollider.size = Vector3.SmoothDamp (boxCollider.size, targetColliderScale, ref colliderVelocity, shrinkTime, Mathf.Infinity, Time.fixedDeltaTime);
				}
			}
			else
			{
				transitionStarted = false;
                MarkAsCompleted();
            }
		}
	}

}
