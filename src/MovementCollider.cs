using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// One collider of a character's movement-collider prefab. The bottom one keeps the character
/// grounded on the tile it touches; a side one blocks its direction while it touches scenery.
/// Every contact is also handed on to the character.
/// </summary>
public class MovementCollider : MonoBehaviour {

	[SerializeField]
	protected int activeCollisions;
	public ColliderType colliderType;
	public MovementHandler movementScript;

	public bool debug;

	public enum ColliderType {
		bottom,
		front,
		back,
		left,
		right
	}

	List<Collider> collidingObjects = new List<Collider>();
	GroundTile contactTile;

	void OnEnable() {
		activeCollisions = 0;
		collidingObjects = new List<Collider> ();
		contactTile = null;
	}

	void OnTriggerEnter(Collider other) {
		if (movementScript == null) {
			if (debug) {
				Debug.LogError ("unable to access the movement script");
			}
			return;
		}
		if (IsContact (other) && !collidingObjects.Contains (other)) {
			activeCollisions++;
			collidingObjects.Add (other);
			if (debug) {
				print ("MovementCollider enter event " + colliderType + " with " + other.gameObject.name + " / active collisions " + activeCollisions);
			}
			updateStatus ();
		}
		movementScript.SendMessage ("ReceiveTriggerEnter", other, SendMessageOptions.DontRequireReceiver);
	}

	void OnTriggerExit(Collider other) {
		if (collidingObjects.Contains (other)) {
			activeCollisions--;
			collidingObjects.Remove (other);
			if (debug) {
				print ("MovementCollider exit event " + colliderType + " for " + other.gameObject.name + " / active collisions " + activeCollisions);
			}
			updateStatus ();
		}
	}

	void OnCollisionEnter(Collision other) {
		if (movementScript != null) {
			movementScript.SendMessage ("ReceiveCollisionEnter", other, SendMessageOptions.DontRequireReceiver);
		}
	}

	/// <summary>
	/// The bottom collider stands on ground tiles; the sides are blocked by the movement
	/// handler's scenery layers.
	/// </summary>
	bool IsContact(Collider other) {
		if (colliderType == ColliderType.bottom) {
			return other.GetComponent<GroundTile> () != null;
		}
		LayerMask layers = movementScript.sceneryLayers;
		return layers == (layers | (1 << other.gameObject.layer));
	}

	void updateStatus() {
		bool hasContact = collidingObjects.Count > 0;

		if (colliderType == ColliderType.bottom) {
			movementScript.grounded = hasContact;
			// The first recorded tile is the ground; the handler is told only when it changes.
			GroundTile tile = hasContact ? collidingObjects [0].GetComponent<GroundTile> () : null;
			if (tile != contactTile) {
				contactTile = tile;
				movementScript.setGroundTile (tile);
			}
		}
		if (colliderType == ColliderType.front) {
			movementScript.collisionFront = hasContact;
		}
		if (colliderType == ColliderType.back) {
			movementScript.collisionBack = hasContact;
		}
		if (colliderType == ColliderType.left) {
			movementScript.collisionLeft = hasContact;
		}
		if (colliderType == ColliderType.right) {
			movementScript.collisionRight = hasContact;
		}
	}
}
