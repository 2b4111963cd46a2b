/*
 * Fires OnKillStartEvents on every kill call, even when this component is disabled, and
 * OnKillTimedEvents after time seconds only while it is active.
 */
using UnityEngine;
using UnityEngine.Events;

public class OnCharacterKillEvents : OnCharacterKillBehaviour {
    
	[Header("----------------------------------------")]
	public UnityEvent OnKillStartEvents;
	public float time = 0;
	public UnityEvent OnKillTimedEvents;

	public override void OnCharacterHealthKill(Character.HealthDecrementOperation operation){
		OnKillStartEvents.Invoke ();

		if (!this.isActiveAndEnabled) return;

		if (time > 0)
			Invoke ("Timed", time);
		else
			Timed ();
	}

	protected void Timed(){
		OnKillTimedEvents.Invoke ();
	}


}
