/*
 * Drives a physics projectile that stays inert until Shoot enables its collider, copies damage
 * settings from the shooter, launches it and sets an expiry time. On its first collision with
 * anything but the shooter it damages a Player or Enemy it hit, fires its collision events and
 * deactivates itself; Update also deactivates it once its life runs out.
 */
using UnityEngine;
using UnityEngine.Events;

/*

	Unity's built-in Physics must be selected.

	Also ensure you have the following:
	
	- Necessary layers: "Projectile"
	- Prefab with RigidBody and Collider

*/
[RequireComponent(typeof (Rigidbody))]
[RequireComponent(typeof (Collider))]
public class Projectile : MonoBehaviour {

	protected Rigidbody rb;
	protected Collider coll;

	public string uid = string.Empty;
	public Character character;
	public EnemyShootProjectiles shooter;

	/// <summary>
	/// Absolute expiry time; negative infinity means the projectile has never been shot, so Update
	/// leaves it alone.
	/// </summary>
	[HideInInspector] protected float life = Mathf.NegativeInfinity;

	[HideInInspector] protected Character.HealthDecrementType damageType;
	[HideInInspector] protected int damageAmount;

	public UnityEvent OnCollisionEvents;

	public bool debug = true;

	void Awake () {
		this.rb = GetComponent<Rigidbody>();
		this.coll = GetComponent<Collider>();
		this.coll.enabled = false;
		this.rb.detectCollisions = false;

		this.gameObject.layer = LayerMask.NameToLayer("Projectile");
	}

	public void Shoot(string uid, EnemyShootProjectiles shooter, Character character, Vector3 force) {

		if(this.isActiveAndEnabled) {

			// Keeps the projectile from hitting the shooter that fired it; OnCollisionEnter also
			// returns early for the shooter's object.
			Physics.IgnoreCollision(this.GetComponent<Collider>(), shooter.GetComponent<Collider>());

			this.coll.enabled = true;
			this.rb.detectCollisions = true;
			this.rb.drag = 0f;
			this.rb.angularDrag = 0f;

			this.uid = uid;
			this.character = character;
			this.shooter = shooter;
			this.damageType = shooter.damageType;
			this.damageAmount = shooter.damageAmount;

			// Example: a projectileLife of 3 shot at Time.time 10 is deactivated once Time.time
			// passes 13.
			this.life = shooter.projectileLife + Time.time;
			
			// VelocityChange alters the velocity directly, ignoring mass, and applying it at the
			// shoot point rather than the centre of mass can also add spin.
			this.rb.AddForceAtPosition(force, shooter.shootPoint.position, ForceMode.VelocityChange);

			if(shooter.projectileGravity>0) {
				// This Force-mode push is applied in this single call, so it acts for one physics
				// step.
				this.rb.AddForce(Vector3.down * shooter.projectileGravity, ForceMode.Force);
			}

			if(this.debug) {
				Debug.Log("Projectile has been shot: " + this.gameObject.name + " from " + shooter.gameObject.name);
			}

		}

	}
	
	void OnCollisionEnter(Collision other) {
		
		if(other.gameObject==shooter.gameObject) {
			return;
		}

		Player player = other.gameObject.GetComponent<Player>();
		Enemy enemy = other.gameObject.GetComponent<Enemy>();

		// Player is tested before Enemy, so an object carrying both takes only player damage; the
		// damage is credited to character.enemy.
		if(player!=null) {

			if(this.debug) {
				Debug.Log("Enemy Projectile " + this.gameObject.name + " has hit a player or vice-versa");
			}

			player.HealthDecrement(this.damageAmount, this.damageType, character.enemy);
		
		}
		else if(enemy!=null) {
						
			if(this.debug) {
				Debug.Log("Enemy Projectile " + this.gameObject.name + " has hit an enemy or vice-versa");
			}

			enemy.HealthDecrement(this.damageAmount, this.damageType, character.enemy);
		
		}
		else {

			if(this.debug) {
				Debug.Log("Enemy Projectile " + this.gameObject.name + " has hit " + other.gameObject.name);
			}

		}

		/* Call collision event */
		this.OnCollisionEvents.Invoke();

		this.DisableProjectile();

	}

	private void DisableProjectile() {

		// Clearing the velocities means a later Shoot, whose VelocityChange adds to the current
		// velocity, starts from rest.
		this.rb.velocity = Vector3.zero;
		this.rb.angularVelocity = Vector3.zero;

		this.gameObject.SetActive(false);
	
	}

	void Update() {

		if(this.life!=Mathf.NegativeInfinity && this.life<Time.time && this.gameObject.activeInHierarchy) {

			this.DisableProjectile();

		}

	}

	void OnDrawGizmosSelected() {
		
		Vector3 lineTarget = this.transform.position + Vector3.up*0.1f;
		
		/* Temporary projectile axis with target to player */
		Gizmos.color = Color.red;
		Gizmos.DrawLine(lineTarget + Vector3.forward*4 + Vector3.left*6, lineTarget + Vector3.forward*8);
		Gizmos.DrawLine(lineTarget + Vector3.forward*4 + Vector3.right*6, lineTarget + Vector3.forward*8);
	
	}

}
