/*
 * Component holding one Dialogue, which hands it to the level's DialogueManager when triggered
 * with a tile event and a completion callback.
 */
using UnityEngine;
using UnityEngine.Events;

public class DialogueTrigger : MonoBehaviour
{
    public Dialogue dialogue;
    protected DialogueManager dialogueManager;

    public void Start()
    {
        dialogueManager = GameManager.Instance.gameScenePlayLevelManager.dialogueManager;
    }

    public void TriggerStartDialogue(TileEvent tileEvent)
    {
        TriggerStartDialogue(tileEvent, null);
    }

    public void TriggerStartDialogue(TileEvent tileEvent, UnityAction onCompleteCallback)
    {
        dialogue.onCompleteCallback = onCompleteCallback;

        // A completed dialogue is not shown again; the callback runs at once so the caller still
        // continues.
        if (dialogue.completed)
        {
            if (onCompleteCallback != null)
            {
                onCompleteCallback();
            }

            return;
        }

        //Set Dialogue UID per Level (Needed by alreadyDisplayed function)
        dialogue.SetUid(this.gameObject.name + "Level" + GameManager.Instance.gameScenePlayLevelManager.currentLevel.levelNumber.ToString("00"));

        dialogueManager.StartDialogue(dialogue, tileEvent, this);
    }

    public void TriggerEndDialogue(TileEvent tileEvent)
    {
        dialogueManager.EndDialogue();
    }
}
