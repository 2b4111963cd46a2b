/*
 * Forwards level-completed and game-completed requests to the matching managers on the current
 * play-level manager reached through GameManager, logging an error instead when the play-level
 * manager or the needed sub-manager is absent.
 */
using UnityEngine;

public class LevelCompletedTrigger : MonoBehaviour {
		
	public void TriggerLevelCompleted(TileEvent tileEvent) {
		if(GameManager.Instance.gameScenePlayLevelManager!=null && GameManager.Instance.gameScenePlayLevelManager.completeLevelManager) {
			GameManager.Instance.gameScenePlayLevelManager.completeLevelManager.TriggerLevelCompleted(tileEvent);
		}
		else {
			Debug.LogError("Unable to find completeLevelManager");
		}
	}

	public void TriggerGameCompleted() {

		if(GameManager.Instance.gameScenePlayLevelManager!=null && GameManager.Instance.gameScenePlayLevelManager.gameCompletedManager) {
			GameManager.Instance.gameScenePlayLevelManager.gameCompletedManager.TriggerGameCompleted();
		}
		else {
			Debug.LogError("Unable to find GameCompletedManager");
		}

	}

}
