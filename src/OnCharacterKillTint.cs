/*
 * Tints every child mesh renderer's material colour at timeStart, then restores the saved colours
 * duration seconds later.
 */
using System.Collections.Generic;
using UnityEngine;

public class OnCharacterKillTint : OnCharacterKillBehaviour {

	[Header("----------------------------------------")]
	public float timeStart = 0;
	private MeshRenderer[] meshRenderers;
	public float duration = 0.15f;
	public Color tintColor = Color.red;
	protected List<Color> tintOffColor = new List<Color>();

	public override void OnCharacterHealthKill(Character.HealthDecrementOperation operation){
		if (!this.isActiveAndEnabled) return;

		meshRenderers = GetComponentsInChildren<MeshRenderer> ();

		Invoke("TintOn", timeStart);
		Invoke("TintOff", timeStart+duration);
	}

	protected void TintOn(){
		// Colours are saved in renderer order so TintOff can restore them by index. Reading
		// material creates a per-renderer copy in Unity.
		tintOffColor.Clear();
		foreach(MeshRenderer meshRenderer in meshRenderers){
			tintOffColor.Add(meshRenderer.material.color);
			meshRenderer.material.color = tintColor;
		}
	}

	protected void TintOff(){
		int i = 0;
		foreach(MeshRenderer meshRenderer in meshRenderers){
			meshRenderer.material.color = tintOffColor[i];
			i++;
		}
	}
}
