/*
 * Ties a trap to the ground tile it sits on and animates that tile in or out with DOTween. On
 * Awake it finds the nearest object, searching from itself upward, that carries both a TileDamage
 * and a GroundTile, and keeps both references. The appear and disappear methods toggle the tile's
 * collisions and visibility around a vertical move tween; a shared flag lets only the first
 * requested animation run.
 */
using UnityEngine;
using DG.Tweening;
using UnityEngine.Events;

[RequireComponent(typeof(TileDamage))]
public class Trap : MonoBehaviour {

	public TileDamage groundTileDamage;
	public GroundTile groundTile;

	protected bool groundTileAnimationScheduled;
	public float groundTileAnimationHeight = -150f;


	void Awake() {
		FindParentTile ();
	}

	/// <summary>
	/// Clears both references first, so when no suitable object is found both stay null and null is
	/// returned.
	/// </summary>
	public GroundTile FindParentTile() {
		groundTile = null;
		groundTileDamage = null;
		TileDamage[] testGroundTileDamages = this.GetComponentsInParent<TileDamage> (true);
		foreach (TileDamage testGroundTileDamage in testGroundTileDamages) {
			if (testGroundTileDamage.GetComponent<GroundTile> () != null) {
				groundTile = testGroundTileDamage.GetComponent<GroundTile> ();
				groundTileDamage = testGroundTileDamage.GetComponent<TileDamage> ();
				break;
			}
		}
		if (groundTileDamage) {
			return groundTileDamage.GetComponent<GroundTile> ();
		}
		return null;
	}

	public void MakeGroundTileDissapear(float time) {
		// Once set, this class does not clear groundTileAnimationScheduled, so after one appear or
		// disappear animation later requests are ignored.
		if (groundTile && !groundTileAnimationScheduled) {
			groundTileAnimationScheduled = true;
			groundTile.SetVisible ();
			groundTile.DeactivateCollisions ();
			// The tile flattens over a quarter of the move time; with time 2 the scale reaches 0.1
			// after 0.5 seconds while the drop continues for 2.
			groundTile.transform.DOScaleY (0.1f, time / 4f);

			// Moves to the world Y position groundTileAnimationHeight, -150 by default, then hides
			// the tile when the tween ends.
			Tween tileTween = groundTile.transform.DOMoveY (groundTileAnimationHeight, time, false).SetEase (Ease.OutExpo);
			tileTween.OnComplete (() => {
				SetGroundTileInvisible ();
			});	
		}
	}

	public void MakeGroundTileAppear(float time) {
		if (groundTile && !groundTileAnimationScheduled) {
			groundTileAnimationScheduled = true;
			groundTile.SetInvisible ();
			groundTile.ActivateCollisions ();
			// Targets the negated height, world Y 150 with the default value, and shows the tile
			// only when the move finishes; collisions are turned on at the start.
			Tween tileTween = groundTile.transform.DOMoveY (-groundTileAnimationHeight, time, false);
			tileTween.OnComplete (() => {
				SetGroundTileVisible ();
			});		
		}
	}

	public void SetGroundTileInvisible() {
		if (groundTile) {
			groundTile.SetInvisible ();
		}
	}

	public void SetGroundTileVisible() {
		if (groundTile) {
			groundTile.SetVisible ();
		}
	}

}
