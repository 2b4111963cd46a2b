/*
 * Deactivates the object immediately or after time seconds, then reports completion.
 */
using UnityEngine;

public class OnCharacterKillDeactivate : OnCharacterKillBehaviour {

	[Header("----------------------------------------")]
	public float time = 0;

	public override void OnCharacterHealthKill(Character.HealthDecrementOperation operation){
		if (!this.isActiveAndEnabled) return;

		if (time > 0)
			Invoke ("Deactivate", time);
		else
			Deactivate ();
	}

	protected void Deactivate(){
		gameObject.SetActive (false);
        MarkAsCompleted();
    }
}
