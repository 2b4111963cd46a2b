using UnityEngine;

/// <summary>
/// Base of the behaviours added to a character, such as shooting.
/// </summary>
public abstract class CharacterBehaviour : MonoBehaviour {

	protected Character character;

	void Awake() {
		character = GetComponent<Character> ();
	}

	public void DisableMovement() {
		character.movement.canAutoMove = false;
		character.movement.canUserMove = false;
	}

	public void MakeKinematic() {
		Rigidbody body = GetComponent<Rigidbody> ();
		if (body != null) {
			body.isKinematic = true;
		}
	}
}
