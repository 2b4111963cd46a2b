/*
 * Base for level cutscene behaviours. Start caches the game manager, the play-level manager and
 * that manager's main camera so subclasses can reach them. LateUpdate lets the inspector flag
 * triggerStartManually rerun that lookup, and the helpers give optional debug logging and tile
 * enter events for a character.
 */
using System;
using UnityEngine;

public class GameScenePlayLevelCutscene : MonoBehaviour
{
        public bool debug;
        public bool triggerStartManually;
        [HideInInspector]
        public CameraController cameraController;
        [HideInInspector]
        public GameScenePlayLevelManager gameScenePlayLevelManager;
        [HideInInspector]
        public GameManager gameManager;

        [Serializable]
        public class CutsceneZone
        {
                public GameObject gameObject;
                public Character charPlayer;
                public Character charEnemy;
                public DialogueTrigger[] dialogues;
                public GameObject[] otherGameObjects;
        }

        protected virtual void LateUpdate()
        {
                // The flag is cleared before Start runs, so ticking it in the inspector repeats
                // the setup exactly once.
                if (triggerStartManually) {
                        triggerStartManually = false;
                        Start();
                }
        }

        protected virtual void Start()
        {
                this.gameManager = GameManager.Instance;
                this.gameScenePlayLevelManager = gameManager.gameScenePlayLevelManager;
                this.cameraController = gameScenePlayLevelManager.mainCamera;
        }

        protected void Log(string msg)
        {
                if (debug) {
                        // Appends unscaled time, so the stamp keeps advancing while the game is
                        // paused.
                        Debug.Log(this.name + " " + msg + " t" + Time.unscaledTime);
                }
        }

        /// <summary>
        /// anEvent "Character", "GroundTile",
        /// </summary>
        /// <returns>TileEvent</returns>
        protected TileEvent NewTileEvent(Character character, GroundTile groundTile = null)
        {
                // Builds an enter event with a null first argument; a null character or tile puts
                // a null game object in that slot.
                return new TileEvent(
                        null, 
                        TileEvent.Type.enter,  
                        (groundTile != null ? groundTile.gameObject : null),
                        (character != null ? character.gameObject : null));
        }
}
