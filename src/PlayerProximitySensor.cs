/*
 * Turns a target light and game object on while a player is within maxDistance of a reference
 * point and off otherwise, rechecking every 0.75 seconds of unscaled time. The on and off events
 * fire only when the state actually changes, and a lock stops the periodic checks from changing
 * it.
 */
using UnityEngine;
using UnityEngine.Events;

public class PlayerProximitySensor : MonoBehaviour {
    
	protected GameScenePlayLevelManager playLevelManager;

	[Range(0, 300)]
	public float maxDistance = 120f;
	
	public Transform referencePoint;

	public bool switchOffIfNoLeader;

	/// <summary>
	/// Starts true without touching the targets, so OnSwitchOn fires only after an earlier
	/// switch-off.
	/// </summary>
	public bool isOn = true;

	public bool onlyCheckLeader = true;

	[HideInInspector] protected bool forced;

	/// <summary>
	/// Next unscaled time at which Update runs a check, so checks continue while the time scale is
	/// zero.
	/// </summary>
	private float newCheck = 0.1f;
	private float checkTime = 0.75f;

	[Header("Targets")]

	public Light targetLight;
	public GameObject targetGameObject;

	[Header("Events")]

	public UnityEvent OnSwitchOn;
	public UnityEvent OnSwitchOff;

	void Start() {

		this.playLevelManager = GameManager.Instance.gameScenePlayLevelManager;

		if(this.referencePoint==null) {
			this.referencePoint = this.gameObject.transform;
		}

		if(this.targetLight==null) {
			// If this object has no Light, the field stays null and the switches skip the light.
			this.targetLight = this.GetComponent<Light>();
		}

		/* Initial check */
		this.CheckProximity();

		this.newCheck = Time.unscaledTime + this.checkTime;

	}

	void Update() {
	
		if(this.newCheck<Time.unscaledTime) {
			this.newCheck = Time.unscaledTime + this.checkTime;
			this.CheckProximity();
		}

	}

	private void CheckProximity() {

		if(this.isActiveAndEnabled && !this.forced) {

			// This switches off with no active player, but the loop below can still switch back on
			// if a player with leader status is in range.
			if(this.onlyCheckLeader && this.playLevelManager.activePlayer==null && this.switchOffIfNoLeader) {
				this.SwitchOff();
			}

			// When every player is checked, the sensor is on while any of them is in range.
			bool isChecked = false;
			bool inRange = false;
			// Example with onlyCheckLeader off and maxDistance 120: players at 50 and 150 units
			// set inRange and the sensor switches on; when no player qualifies, isChecked stays
			// false and the state is left as it was.
			foreach(Player player in this.playLevelManager.allPlayers) {
			
				if(!this.onlyCheckLeader || player.status==Player.Status.leader) {

					isChecked = true;
					float distance = Mathf.Abs(Vector3.Distance(this.referencePoint.transform.position, player.gameObject.transform.position));
					if(distance<=this.maxDistance) {
						inRange = true;
					}
				
				}

			}

			if(inRange) {
				this.SwitchOn();
			}
			else if(isChecked) {
				this.SwitchOff();
			}

		}
		
	}

	private void SwitchOn() {

		if(!this.isOn) {

			this.isOn = true;

			if(this.targetGameObject!=null) {
				this.targetGameObject.SetActive(true);
			}
			if(this.targetLight!=null) {
				this.targetLight.enabled = true;
			}

			/* Call switch on event */
			this.OnSwitchOn.Invoke();

		}

	}

	public void SwitchOnAndLock() {

		// The lock only blocks CheckProximity; SwitchOn and SwitchOff themselves ignore it.
		this.forced = true;
		this.SwitchOn();

	}

	private void SwitchOff() {

		if(this.isOn) {

			this.isOn = false;

			if(this.targetGameObject!=null) {
				this.targetGameObject.SetActive(false);
			}
			if(this.targetLight!=null) {
				this.targetLight.enabled = false;
			}

			/* Call switch off event */
			this.OnSwitchOff.Invoke();

		}

	}

	public void SwitchOffAndLock() {

		this.forced = true;
		this.SwitchOff();
	}

	public void Lock() {
		this.forced = true;
	}

	public void Unlock() {
		this.forced = false;
	}

	public bool IsLocked() {
		return this.forced;
	}

}
