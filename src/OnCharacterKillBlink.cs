/*
 * Blinks the object's mesh renderers after timeStart, one toggle every blinkTime, then reports
 * completion. It defaults removal to 20 seconds when no delay was set.
 */
using UnityEngine;

public class OnCharacterKillBlink : OnCharacterKillBehaviour {
    
	[Header("----------------------------------------")]
	public float timeStart = 1;
	public float blinkTime = 0.2f;
	public int blinks = 4;

	protected int blinksCompleted = 0;

	private MeshRenderer[] meshRenderers;

	public override void OnCharacterHealthKill(Character.HealthDecrementOperation operation){
		if (!this.isActiveAndEnabled) return;

		meshRenderers = GetComponentsInChildren<MeshRenderer>();
		InvokeRepeating("Blink", timeStart, blinkTime);

        if (deleteOnCompleteTime == -1)
        {
            deleteOnCompleteTime = 20;
        }

    }

	protected void Blink(){
		
		// blinks 4 gives 8 toggles, so each renderer ends in its original state; later repeats do
		// nothing.
		if (blinksCompleted < blinks*2) {
			foreach(MeshRenderer meshRenderer in meshRenderers){
				meshRenderer.enabled = !meshRenderer.enabled;
			}
			blinksCompleted++;
            if (blinksCompleted == blinks * 2)
            {
                MarkAsCompleted();
            }
		}
	}
}
