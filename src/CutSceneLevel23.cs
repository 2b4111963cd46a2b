/*
 * Runs a level's button puzzle for three characters using two flags. TriggerSamButtonEnigmaOn
 * shows the puzzle once and records whether the active character's role is Sam.
 * TriggerSamButtonEnigmaOff hides it only after both flags are set. Showing plays a dialogue,
 * sends Amy and Leo walking to two zone points and hands control to Sam; hiding sets Amy and Leo
 * back to waiting.
 */
using System.Collections;
using UnityEngine;
using DG.Tweening;

public class CutSceneLevel23 : GameScenePlayLevelCutscene
{
    public CutsceneZone Zone2;

    public bool buttonEnigmaActive = false;
    public bool buttonEnigmaActiveSamReached = false;

    override protected void Start ()
	{
        base.Start();
        Initialize();
    }
    void Awake()
    {
    }
    protected void Initialize()
    { }

    /// <summary>
    /// Example: Leo triggers On, so active is true and reached is false, and Off does nothing. Sam
    /// then triggers On, and the else branch sets reached. Off now clears both flags and hides.
    /// </summary>
    public void TriggerSamButtonEnigmaOff()
    {
        if (buttonEnigmaActive && buttonEnigmaActiveSamReached)
        {
            buttonEnigmaActive = false;
            buttonEnigmaActiveSamReached = false;
            StartCoroutine(SamButtonEnigmaHide());
        }
    }
    public void TriggerSamButtonEnigmaOn()
    {
        // Only the first On while idle starts the show; later calls can only set the Sam flag.
        if (!buttonEnigmaActive && !buttonEnigmaActiveSamReached)
        {
            buttonEnigmaActive = true;
            if (gameScenePlayLevelManager.activePlayer.myCharacter.role.name == "Sam")
                buttonEnigmaActiveSamReached = true;
            else
                buttonEnigmaActiveSamReached = false;
            StartCoroutine(SamButtonEnigmaShow());
        }
        else if (gameScenePlayLevelManager.activePlayer.myCharacter.role.name == "Sam")
        {
            buttonEnigmaActiveSamReached = true;
        }
        
    }

    IEnumerator SamButtonEnigmaShow()
    {
        Player sam = gameScenePlayLevelManager.GetPlayer("PlayerSam");
        Zone2.dialogues[0].TriggerStartDialogue(NewTileEvent(sam.myCharacter));
        gameScenePlayLevelManager.DisableActivePlayer();

        Player amy = gameScenePlayLevelManager.GetPlayer("PlayerAmy");
        amy.status = Player.Status.auto;
        // Amy heads to otherGameObjects[0] and Leo to otherGameObjects[1].
        AutoMoveTowards autoMoveTowardsAmy = new AutoMoveTowards(Zone2.otherGameObjects[0].transform.position);
        amy.myMovementScript.SetAutoMoveTowards(autoMoveTowardsAmy);
        amy.myMovementScript.canAutoMove = true;

        Player leo = gameScenePlayLevelManager.GetPlayer("PlayerLeo");
        AutoMoveTowards autoMoveTowardsLeo = new AutoMoveTowards(Zone2.otherGameObjects[1].transform.position);
        leo.myMovementScript.SetAutoMoveTowards(autoMoveTowardsLeo);
        leo.myMovementScript.canAutoMove = true;
        leo.status = Player.Status.auto;

        // Sam is enabled 0.1 s of game time after disabling the active player, so control ends
        // up with Sam whichever character triggered it.
        yield return new WaitForSeconds(0.1f);
        gameScenePlayLevelManager.EnablePlayer("PlayerSam");
        yield return null;
    }

    IEnumerator SamButtonEnigmaHide()
    {
        Player amy = gameScenePlayLevelManager.GetPlayer("PlayerAmy");
        Player leo = gameScenePlayLevelManager.GetPlayer("PlayerLeo");
        // Only the status changes here; the auto-move targets and canAutoMove set by the show step
        // are left as they are.
        amy.status = Player.Status.waiting;
        leo.status = Player.Status.waiting;
        yield return null;
    }
}
