/*
 * Runs one dialogue at a time on a canvas. StartDialogue records the dialogue, builds role and
 * variable tables from the tile event, pauses the game and shows the first line. Each
 * DisplayNextSentence call first completes a line still being typed; otherwise EndSentence closes
 * the line and the next one is localized, has its $ variables replaced and is typed one character
 * per frame by a coroutine. EndDialogue hides the canvas, fires the dialogue's trigger and
 * callback, and resumes the game unless one of them started another dialogue.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections;
using System.Collections.Generic;
using TMPro;
using DG.Tweening;

public class DialogueManager : MonoBehaviour
{
    public bool debug = false;
    /// <summary>
    /// True only after StartDialogue activated the canvas; gates the input in OnGUI.
    /// </summary>
    private bool isDialogueEnabled = false;
    /// <summary>
    /// Read once in Start; every line is localized with this cached value.
    /// </summary>
    protected Dialogue.Locale currentLocale;

    public GameObject dialogCanvas;
    public TextMeshProUGUI dialogueText;
    public Button skipButton;
    public Button nextButton;
    public Image speakerIcon;
    public Image dialogBox;
    /// <summary>
    /// Null when no dialogue runs; EndDialogue clears it before firing its callbacks.
    /// </summary>
    [HideInInspector]
    public Dialogue currentDialogue;
    [HideInInspector]
    public DialogueTrigger currentDialogueTrigger;
    [HideInInspector]
    public TileEvent currentTileEvent;
    /// <summary>
    /// Null right after StartDialogue, which tells EndSentence there is no line to close yet.
    /// </summary>
    protected Dialogue.Line currentLine;

    /// <summary>
    /// Index of the line on screen; EndSentence increments it when that line closes, and reaching
    /// lines.Length ends the dialogue.
    /// </summary>
    [HideInInspector]
    public int currentDialogueLineNumber;
    public CharacterRole defaultRole;
    public DialogueContext defaultContext;
    public CharacterRole[] predefinedCharacterRoles;
    /// <summary>
    /// Maps placeholders such as $player1_name to text; rebuilt by PrepareVarsFromRoles for each
    /// dialogue.
    /// </summary>
    [HideInInspector]
    public Dictionary<string, string> currentDialogueVars = new Dictionary<string, string>();
    /// <summary>
    /// Keyed by predefined role uid or by character, player, player1, player2 and player3; each
    /// Line.roleUid must be one of these keys.
    /// </summary>
    protected Dictionary<string, CharacterRole> currentCharacterRoles;
    protected bool sentenceTyped = true;
    /// <summary>
    /// EndSentence compares the typed text with this to tell whether typing has finished.
    /// </summary>
    protected string currentParsedSentence = string.Empty;

    //Initialization.......................

    void Awake()
    {
        // Starting hidden lets StartDialogue see the canvas as inactive and enable it.
        if (dialogCanvas != null)
        {
            dialogCanvas.SetActive(false);
        }
    }

    // Use this for initialization
    void Start()
    {
        currentLocale = GameManager.Instance.locale;
    }

    // Update is called once per frame
    void Update()
    {

    }

    /// <summary>
    /// Any key or mouse button release during a dialogue advances it, provided Input also reports
    /// that key as released this frame.
    /// </summary>
    void OnGUI()
    {
        if (isDialogueEnabled)
        {
            Event e = Event.current;
            if (e.type == EventType.KeyUp || e.type == EventType.MouseUp)
            {
                if (Input.GetKeyUp(e.keyCode))
                {
                    DisplayNextSentence();
                }

            }
        }
    }

    //Variables replacement...........................

    protected void PrepareVarsFromRoles()
    {
        //Set default current roles from current tileevent
        currentDialogueVars = new Dictionary<string, string>();
        // Builds the keys $character_name, $player1_uid and so on.
        foreach (KeyValuePair<string, CharacterRole> item in currentCharacterRoles)
        {
            string key = item.Key;
            CharacterRole role = item.Value;
            // E.g. key player1 with a role whose uid is knight yields $player1_uid mapped to
            // knight.
            currentDialogueVars.Add("$" + key + "_uid", role.uid);
            currentDialogueVars.Add("$" + key + "_name", role.name);
        }
    }

    /// <summary>
    /// Rebuilds the role table for one dialogue from the predefined roles plus five slots taken
    /// from the tile event, then derives the variables. Predefined uids must be distinct and must
    /// differ from the five fixed keys, since Dictionary.Add throws on a duplicate key.
    /// </summary>
    protected void PrepareAndMergeRoles(TileEvent tileEvent)
    {
        //Set default current roles from current tileevent,
        //but them in the order can be modified
        currentCharacterRoles = new Dictionary<string, CharacterRole>();

        //Set predefined roles
        foreach (CharacterRole role in predefinedCharacterRoles)
        {
            currentCharacterRoles.Add(role.uid, role);
        }
        
        //Set character role
        if (tileEvent.character != null)
        {
            currentCharacterRoles.Add("character", tileEvent.character.role);
        }
        else
        {
            currentCharacterRoles.Add("character", defaultRole);
        }
        //Set player role
        if (tileEvent.player != null)
        {
            currentCharacterRoles.Add("player", tileEvent.player.myCharacter.role);
        }
        else
        {
            currentCharacterRoles.Add("player", defaultRole);
        }
        //Set players 1,2 & 3
        if (tileEvent.playersQueue != null && tileEvent.playersQueue.Count > 0)
        {
            // A queue that is null or too short fills the missing slots with defaultRole; e.g. a
            // queue of two gives player3 the default.
            currentCharacterRoles.Add("player1", tileEvent.playersQueue[0].myCharacter.role);
        }
        else
        {
            currentCharacterRoles.Add("player1", defaultRole);
        }
        if (tileEvent.playersQueue != null && tileEvent.playersQueue.Count > 1)
        {
            currentCharacterRoles.Add("player2", tileEvent.playersQueue[1].myCharacter.role);
        }
        else
        {
            currentCharacterRoles.Add("player2", defaultRole);
        } 
        if (tileEvent.playersQueue != null && tileEvent.playersQueue.Count > 2)
        {
            currentCharacterRoles.Add("player3", tileEvent.playersQueue[2].myCharacter.role);
        }
        else
        {
            currentCharacterRoles.Add("player3", defaultRole);
        }

        //Prepare current vars from the maped roles
        PrepareVarsFromRoles();
    }

    //Prepare a new dialogue...................

    public void StartDialogue(Dialogue dialogue, TileEvent tileEvent, DialogueTrigger dialogueTrigger)
    {
        // When the level being played matches displayedDialogues' level, a skipInGameplay dialogue
        // already recorded returns without showing; any other dialogue is recorded.
        if (GameManager.Instance.gameScenePlayLevelManager.currentLevel.levelNumber == GameManager.Instance.displayedDialogues.GetLevel())
        {
            if (dialogue.skipInGameplay && GameManager.Instance.displayedDialogues.AlreadyDisplayed(dialogue))
            {
                return;
            }
            GameManager.Instance.displayedDialogues.AddDialogue(dialogue);
        }

        if (debug)
        {
            Debug.Log("Dialogue triggered by: " + (tileEvent.tileGameObject != null ? tileEvent.tileGameObject.name : "null tile"));
        }

        // The running dialogue is ended first, firing its triggers and callback before the new one
        // takes over.
        if (currentDialogue != null)
        {
            EndDialogue();
        }

        GameManager.Instance.gameScenePlayLevelManager.gamePlayUIManager.Hide();

        currentTileEvent = tileEvent;
        currentDialogue = dialogue;
        currentDialogueTrigger = dialogueTrigger;
        currentDialogueLineNumber = 0;
        currentLine = null;

        // Must run before the first line is shown, because DisplayNextSentence looks up the line's
        // role in these tables.
        PrepareAndMergeRoles(tileEvent);

        if (dialogCanvas != null)
        {
            if (!dialogCanvas.activeInHierarchy)
            {
                dialogCanvas.SetActive(true);
                isDialogueEnabled = true;
            }

            if (isDialogueEnabled)
            {
                //Pause the game
                Time.timeScale = 0;

                // Typing still advances while paused, because yield return null resumes every
                // frame whatever timeScale is.
                DisplayNextSentence();
            }
        }
        else
        {
            Debug.LogWarning("Cannot enable dialog canvas");
            isDialogueEnabled = false;
        }
    }

    /// <summary>
    /// A first call on a typing line only completes its text; the next call closes it and shows the
    /// following line or ends the dialogue.
    /// </summary>
    public void DisplayNextSentence()
    {
        if (!EndSentence(false))
        {
            return;
        }

        if (currentDialogue.completed || currentDialogueLineNumber >= currentDialogue.lines.Length)
        {
            EndDialogue();
        }
        else
        {
            currentLine = currentDialogue.lines[currentDialogueLineNumber];

            if (currentLine.canSkip)
            {
                skipButton.gameObject.SetActive(true);
            }
            else
            {
                skipButton.gameObject.SetActive(false);
            }

            // Throws KeyNotFoundException if roleUid is not a key built by PrepareAndMergeRoles.
            CharacterRole role = currentCharacterRoles[currentLine.roleUid];

            //Show the avatar of the character
            speakerIcon.sprite = role.avatar;

            //Adjust visualization using context
            DialogueContext context = defaultContext;
            if (currentLine.dialogContext != null)
            {
                context = currentLine.dialogContext;
            }
            dialogBox.sprite = context.dialogBox;
            dialogueText.color = context.fontColor;
            // The next button takes the font color so it matches the text.
            nextButton.image.color = context.fontColor;

            //Prepare dialog sentence and vars
            string localizedSentence = GetLocalizedSentence(
                currentLocale, currentLine.localizedSentences);

            // Variables are replaced before typing, so the typed text equals currentParsedSentence
            // once typing ends.
            currentParsedSentence = ParseSentence(localizedSentence);

            if (debug)
            {
                Debug.Log("Dialogue: " + currentDialogue.GetUid() + " - Line: " + currentDialogueLineNumber);
                Debug.Log("            - Sentence: " + localizedSentence);
            }

            //Stop all and start typing the sentence letter by letter
            StopAllCoroutines();
            sentenceTyped = false;
            StartCoroutine(TypeSentence(currentParsedSentence));
        }
    }

    /// <summary>
    /// Returns false after only writing out a line still being typed; otherwise closes the line and
    /// returns true. forceEnd skips the typing check, and with no current line nothing happens.
    /// </summary>
    protected bool EndSentence(bool forceEnd)
    {
        //End current sentence, typing or skipping
        if (currentLine != null)
        {
            //Check if sentence has ended
            if (!forceEnd && dialogueText.text != currentParsedSentence)
            {
                //Force write the whole sentence
                StopAllCoroutines();
                // Stopping the coroutine first keeps it from appending characters after the full
                // text is set.
                dialogueText.text = currentParsedSentence;
                sentenceTyped = false;
                return false;
            }

            //Line completed, increment counter
            currentDialogueLineNumber++;

            //Mark completed if last dialogue line
            if (!currentDialogue.allowRepetition && currentDialogueLineNumber >= currentDialogue.lines.Length)
            {
                // Only non-repeatable dialogues are marked, which makes DialogueTrigger skip them
                // from then on.
                currentDialogue.completed = true;
            }

            //Call onCompleteTrigger
            if (currentLine.onCompleteTrigger != null)
            {
                currentLine.onCompleteTrigger.Invoke(currentTileEvent);
            }
        }

        return true;
    }

    /// <summary>
    /// Returns at once when no dialogue runs, so repeated calls do nothing.
    /// </summary>
    public void EndDialogue()
    {
        if (currentDialogue == null)
        {
            return;
        }
        // Kept in locals because the callbacks below may start a new dialogue that replaces these
        // fields.
        Dialogue dialogue = currentDialogue;
        DialogueTrigger dialogueTrigger = currentDialogueTrigger;

        // A dialogue ended early, by SkipDialogue or by a new StartDialogue, still counts as
        // completed unless it allows repetition.
        if (!currentDialogue.allowRepetition)
        {
            currentDialogue.completed = true;
        }
        if (dialogCanvas != null)
        {
            if (dialogCanvas.activeInHierarchy)
            {
                dialogCanvas.SetActive(false);
                isDialogueEnabled = false;
            }
        }
        else
        {
            Debug.LogWarning("Cannot disable dialog canvas");
        }

        // Cleared before the callbacks so a dialogue started from one is not ended again by the
        // check at StartDialogue.
        currentDialogue = null;

        //Call onCompleteTrigger
        if (dialogue.onCompleteTrigger != null)
        {
            dialogue.onCompleteTrigger.Invoke(currentTileEvent);
        }

        //Call callback function
        if (dialogue.onCompleteCallback != null)
        {
            dialogue.onCompleteCallback.Invoke();
        }

        // A dialogue started from a callback keeps the game paused and the HUD hidden.
        if (currentDialogue == null)
        {
            //Force show player if there is a active player
            GameManager.Instance.gameScenePlayLevelManager.gamePlayUIManager.DisplayIfPlayerActive();

            //Resume the game
            Time.timeScale = 1;
        }

        // Reports the trigger of the dialogue that just ended, even if a callback started another.
        GameManager.Instance.gameScenePlayLevelManager.achievementsEventsReceiver.OnDialogueEnded(dialogueTrigger);
    }

    public void SkipDialogue()
    {
        EndSentence(true);
        while (currentDialogueLineNumber < currentDialogue.lines.Length)
        {
            currentLine = currentDialogue.lines[currentDialogueLineNumber];

            EndSentence(true);
        }
        EndDialogue();
    }

    //Parse the sentence...............

    protected string ParseSentence(string sentence)
    {
        // Each key is replaced over the whole string in turn, e.g. $player_name becomes the player
        // role's name wherever it appears.
        foreach (KeyValuePair<string, string> item in currentDialogueVars)
        {
            string key = item.Key;
            string value = item.Value;
            sentence = sentence.Replace(key, value);
        }
        return sentence;
    }

    /// <summary>
    /// One character per frame, so a 40-character line takes 40 frames unless EndSentence stops it
    /// and writes the full text.
    /// </summary>
    IEnumerator TypeSentence(string sentence)
    {
        dialogueText.text = string.Empty;
        foreach (char letter in sentence.ToCharArray())
        {
            dialogueText.text += letter;
            yield return null;
        }
        sentenceTyped = true;
    }

    //Static functions to get current localized assets

    public static string GetLocalizedSentence(Dialogue.Locale providedLocale, Dialogue.LocalizedSentence[] localizedSentences)
    {
        // Returns the first entry matching the locale and keeps empty-locale text as a fallback;
        // e.g. entries empty:Hi and en:Hello give Hello for en and Hi for es, or an empty string
        // when neither is found.
        string defaultSentence = null;
        foreach (Dialogue.LocalizedSentence lsent in localizedSentences)
        {
            if (lsent.locale == Dialogue.Locale.empty)
            {
                defaultSentence = lsent.text;
            }
            if (lsent.locale == providedLocale)
            {
                return lsent.text;
            }
        }
        if (defaultSentence != null)
        {
            return defaultSentence;
        }
        else
        {
            return string.Empty;
        }
    }

    /// <summary>
    /// Same lookup as GetLocalizedSentence for sprites, returning null when neither the locale nor
    /// an empty-locale entry is found.
    /// </summary>
    public static Sprite GetLocalizedSprite(Dialogue.Locale providedLocale, Dialogue.LocalizedSprite[] localizedSprites)
    {
        Sprite defaultSprite = null;
        foreach (Dialogue.LocalizedSprite lsprite in localizedSprites)
        {
            if (lsprite.locale == Dialogue.Locale.empty)
            {
                defaultSprite = lsprite.sprite;
            }
            if (lsprite.locale == providedLocale)
            {
                return lsprite.sprite;
            }
        }
        if (defaultSprite != null)
        {
            return defaultSprite;
        }
        else
        {
            return null;
        }
    }

    //Common 

    public bool IsDialogueEnabled()
    {
        return isDialogueEnabled;
    }
}
