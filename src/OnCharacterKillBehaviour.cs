/*
 * Base for reactions to a character's death. Start disables any BoxCollider so it stays off until
 * a subclass needs it. Setting triggerManualAnimation plays the reaction from the Inspector.
 * MarkAsCompleted, which subclasses call when they finish, schedules removal of the character and
 * this object unless deleteOnCompleteTime is negative (the default -1).
 */
using UnityEngine;

public abstract class OnCharacterKillBehaviour : MonoBehaviour {

	public bool triggerManualAnimation;

    [Header("Auto delete the Character when the kill behaviour ends")]
    public float deleteOnCompleteTime = -1;

	public abstract void OnCharacterHealthKill(Character.HealthDecrementOperation operation);

	protected virtual void Start () {
		if (GetComponent<BoxCollider>() != null)
			GetComponent<BoxCollider>().enabled = false;
	}

	private void Update () {
		if (triggerManualAnimation)
		{
			// SendMessage reaches every MonoBehaviour on this object, so every kill behaviour on
			// it reacts, with a 1-point enemy operation.
			Character.HealthDecrementOperation operation = new Character.HealthDecrementOperation(1, Character.HealthDecrementType.enemy);
			// Used for manual playing for the proces, sets any in-game result
			this.SendMessage("OnCharacterHealthKill", operation, SendMessageOptions.DontRequireReceiver);
			triggerManualAnimation = false;
		}
	}

    public void MarkAsCompleted()
    {
        if (deleteOnCompleteTime >= 0)
        {
            // Destroy the character after the delay
            Character character = GetComponentInParent<Character>(true);
            if (character != null)
            {
                character.DestroyAfterTime(deleteOnCompleteTime);
            }

            // Destroy the instance 
            Destroy(gameObject, deleteOnCompleteTime);
        }
    }

}
