/*
 * Tracks which ground tile sits next to its owning tile on one side (front, back, left or right)
 * by watching trigger overlaps with objects that carry a GroundTile. Enter and exit events keep a
 * list of the overlapping tiles; each change rewrites the matching side slot of
 * groundTileScript.surroundingTiles. The slot holds the earliest overlapping tile still present,
 * or null once none remain. Enabling the component clears the count and the list, so the neighbour
 * is rebuilt from fresh overlaps.
 */
using System.Collections.Generic;
using UnityEngine;
using DG.Tweening;
using UnityEngine.Events;

public class GroundTileFloorCheck : MonoBehaviour {

	[SerializeField]
	protected int activeCollisions;
	public ColliderType colliderType;
	public GroundTile groundTileScript;

	public bool debug;

	public enum ColliderType {
		front,
		back,
		left,
		right
	}

	/// <summary>
	/// Holds one entry per enter event, so a tile whose colliders enter twice appears twice and
	/// stays the neighbour until both have exited.
	/// </summary>
	List<GroundTile> collidingObjects = new List<GroundTile>();

	void Start() {
		
	}

	/// <summary>
	/// Resets tracking on every enable, because overlaps from before a disable are not reported
	/// again as exits.
	/// </summary>
	void OnEnable() {
		activeCollisions = 0;
		collidingObjects = new List<GroundTile> ();
	}
	void OnTriggerEnter(Collider other) {
		GroundTile otherGroundTileScript = other.GetComponent<GroundTile> ();
		if (otherGroundTileScript != null) {
			activeCollisions++;
			collidingObjects.Add (otherGroundTileScript);
			if (debug) {
				print ("GroundCheck enter event " + colliderType + " with  " + other.gameObject.name + "/ active collisions " + activeCollisions);
			}
			updateStatus (otherGroundTileScript, false);
		}
	}
	void OnTriggerExit(Collider other) {
		GroundTile otherGroundTileScript = other.GetComponent<GroundTile> ();

		// Colliders without a GroundTile were never added to the list, so their exits fail this
		// check and change nothing.
		if (collidingObjects.Contains (otherGroundTileScript)) {
			activeCollisions--;
			collidingObjects.Remove (otherGroundTileScript);
			if (debug) {
				print ("GroundCheck exit event " + colliderType + " for  " + other.gameObject.name + " / active collisions " + activeCollisions);
			}
			updateStatus (otherGroundTileScript, true);
		}
	}

	void updateStatus(GroundTile otherGroundTile, bool isExit) {
		
		if (groundTileScript == null) {
			if (debug) {
				Debug.LogError ("unable to access the movement script");
			}
			return;
		}

		// The neighbour is the oldest entry in the list: if tiles A then B enter and A exits, B
		// becomes the neighbour; when B also exits, the slot is set to null.
		bool hasContact = collidingObjects.Count > 0;
		GroundTile contact = null;
		if (hasContact) {
			contact = collidingObjects [0];
		}
		if (contact == null) {
			hasContact = false;
		}

		if (colliderType == ColliderType.front) {
			groundTileScript.surroundingTiles.front = contact;
		}
		if (colliderType == ColliderType.back) {
			groundTileScript.surroundingTiles.back = contact;
		}
		if (colliderType == ColliderType.left) {
			groundTileScript.surroundingTiles.left = contact;
		}
		if (colliderType == ColliderType.right) {
			groundTileScript.surroundingTiles.right = contact;
		}

	}
}
