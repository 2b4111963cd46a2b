/*
 * On a kill, after an optional forceTime delay, turns the object into a physics body. It moves the
 * object to the PlayerDead layer, stops its Animator, re-enables the BoxCollider that the base
 * Start disabled, and adds or configures a Rigidbody. It then applies an impulse of killForce
 * along the up axis of customTransform at forcePosition and reports completion.
 * OnDrawGizmosSelected previews the push point and direction in the editor.
 */
using UnityEngine;

[RequireComponent(typeof(BoxCollider))]
public class OnCharacterKillApplyForce : OnCharacterKillBehaviour {

    private Rigidbody rb;

	[Header("----------------------------------------")]
	[Tooltip("Provide a custom transform if you want to apply force from a custom point")]
	[Header("Force will be applied towards Y+ axis")]
	public Transform customTransform;
	protected Vector3 forcePosition;

	[Header("----------------------------------------")]
	public float killForce = 60;
	public float mass = 1;
	public float drag = 0.1f;
	public float angularDrag = 0;

	public float forceTime = 0;
    private BoxCollider coll;

	/// <summary>
	/// Without a custom transform the point sits at the collider's left edge: a size.x of 2 gives 1
	/// local unit along the transform's left, scaled by its x scale. This branch also stores the
	/// object's own transform in customTransform, so later calls use its position instead.
	/// </summary>
	protected void SetForcePosition()
	{
        if (coll == null)
        {
            coll = GetComponent<BoxCollider>();
        }

        if (customTransform == null)
		{
            customTransform = transform;

            forcePosition = customTransform.position + ( customTransform.TransformVector(Vector3.left) * (coll.size.x / 2) );
		}
		else
		{
			forcePosition = customTransform.position;
		}
	}

	public override void OnCharacterHealthKill(Character.HealthDecrementOperation operation){
		if (!this.isActiveAndEnabled) return;
		
        if (forceTime > 0){
            // Invoke finds the method by its name, so this string must match ForceKill.
            Invoke("ForceKill", forceTime);
        }
        else{
            ForceKill();
        }
	}

    protected void ForceKill(){
        gameObject.layer = LayerMask.NameToLayer("PlayerDead"); 
        Animator anim = GetComponent<Animator>();
        if (anim != null){
            anim.enabled = false;
        }
        
        SetForcePosition(); 
        // Needed because the base Start disables the BoxCollider.
        coll.enabled = true;
        rb = gameObject.GetComponent<Rigidbody>();
        if (rb == null){
            rb = gameObject.AddComponent<Rigidbody>();
        }
        rb.detectCollisions = true;
        rb.collisionDetectionMode = CollisionDetectionMode.Continuous;

        rb.mass = mass;
        rb.drag = drag;
        rb.angularDrag= angularDrag;

        // TransformVector includes scale: killForce 60 at y scale 1 gives an impulse of 60, at
        // scale 2 it gives 120.
        Vector3 force = customTransform.TransformVector(Vector3.up) * killForce;

        rb.AddForceAtPosition(force, forcePosition, ForceMode.Impulse);

        MarkAsCompleted();
    }

    public void OnDrawGizmosSelected(){

		if (customTransform != null)
		{

			SetForcePosition ();

			Gizmos.color = Color.cyan;
			
			Vector3 force = customTransform.TransformVector(Vector3.up) * killForce;

			Gizmos.DrawWireSphere (forcePosition, 1);

			// Sphere of radius 1 at the push point, with lines from it toward the tip of the force
			// vector.
			Gizmos.DrawLine (forcePosition, customTransform.position + force);

			Gizmos.color = Color.gray;

			Gizmos.DrawLine (forcePosition+(Vector3.up*2), customTransform.position + force ); // Up
			Gizmos.DrawLine (forcePosition+(Vector3.forward*2), customTransform.position + force ); // Front
			Gizmos.DrawLine (forcePosition+(Vector3.back*2), customTransform.position + force ); // Back
			Gizmos.DrawLine (forcePosition+(Vector3.down*2), customTransform.position + force );  // Down


		}

	}
}
