/*
 * Flashes the emission color of every child MeshRenderer when OnPlayerLeader is received: after
 * timeStart seconds Blink alternates the on and off colors every blinkTime seconds, and after
 * blinks * 2 toggles (8 with the default 4) it ends on the off color and cancels the repetition.
 */
using UnityEngine;
using UnityEngine.Events;

public class OnPlayerLeaderBlink : MonoBehaviour {
	public bool triggerManualAnimation = false;

	public Color emisionColorOn = Color.red;
	public Color emisionColorOff = Color.black;
	[Header("----------------------------------------")]
	public float timeStart = 0.5f;
	public float blinkTime = 0.1f;
	public int blinks = 4;
	
	MeshRenderer[] meshRenderers;
	
	protected bool isOn;
	protected int blinksCompleted = 0;
	
	void Update() {
		if( triggerManualAnimation ) {
			this.SendMessage("OnPlayerLeader", null, SendMessageOptions.DontRequireReceiver);
			triggerManualAnimation = false;
		}
	}
	
	public void MarkAsCompleted() {
		blinksCompleted = 0;
		isOn = false;
		// Cancels every pending Invoke on this component, which stops the repeating Blink.
		this.CancelInvoke();
	}
	
	public void OnPlayerLeader() {
		if( !this.isActiveAndEnabled ) { return; }
		
		meshRenderers = this.GetComponentsInChildren<MeshRenderer>();
		this.InvokeRepeating("Blink", timeStart, blinkTime);
	}
	
	protected void Blink() {
		if( blinksCompleted < blinks * 2 ) {
			
			Color color;
			if( !isOn ) {
				isOn = true;
				color = emisionColorOn;
			} else {
				isOn = false;
				color = emisionColorOff;
			}
			
			foreach( MeshRenderer meshRenderer in meshRenderers ) {
				meshRenderer.material.SetColor( "_EmissionColor", color );
			}
			
			blinksCompleted++;
			
			if( blinksCompleted >= blinks * 2 ) {
				MarkAsCompleted();
			}
		}
	}
}
