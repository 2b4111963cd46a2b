/*
 * Plays a scripted level in which a necromancer's three totems are lit and then switched off one
 * at a time, as control passes from Leo to Amy to Sam, and finishes with a final scene and game
 * completion. Each step is a coroutine on this component. A step hands off to the next either by
 * starting it directly or from a dialogue's completion callback, and the public Trigger methods
 * are the entry points for the later stages. Zones are shown and hidden as the story moves, and
 * the hover zone is turned back on whenever its necromancer, totems or camera anchor are needed
 * again.
 */
using System.Collections;
using System.Collections.Generic;
using DG.Tweening;
using UnityEngine;
using UnityEngine.Events;

/// <summary>
/// Relies on the inherited gameScenePlayLevelManager, cameraController and gameManager. Every zone
/// field must be assigned, because each one is dereferenced without a null check.
/// </summary>
public class CutSceneLevel25 : GameScenePlayLevelCutscene
{
    /// <summary>
    /// Holds the necromancer, totems 0 to 2, the camera anchor at index 3 and dialogues 0 to 4. The
    /// Switch coroutines turn it off, and each TriggerDestroy method turns it back on.
    /// </summary>
    public CutsceneZone ZoneNecromancerHover;
    /// <summary>
    /// Pedestals 0 to 2, end markers 3 to 5, portal animators 6 to 8 and the closing camera target
    /// 10 live in this zone's otherGameObjects.
    /// </summary>
    public CutsceneZone ZoneNecromancerFinal;
    public CutsceneZone ZoneLeo;
    public CutsceneZone ZoneSam;
    public CutsceneZone ZoneAmy;

    protected override void Start()
    {
        // base.Start() runs before Initialize, so anything the base class prepares in Start is in
        // place when the retry count and camera are used.
        base.Start();
        Initialize();
    }

    private void Awake()
    {
        // Awake runs before any Start, so the final zone is hidden from the first frame. The other
        // four zones are hidden later, in Initialize.
        ZoneNecromancerFinal.gameObject.SetActive(false);
    }

    protected void Initialize()
    {
        ZoneNecromancerHover.gameObject.SetActive(false);
        ZoneSam.gameObject.SetActive(false);
        ZoneLeo.gameObject.SetActive(false);
        ZoneAmy.gameObject.SetActive(false);

        // A retry count of 0 means the first attempt and plays the full intro. Any other value,
        // such as 1 after one failure, takes SkipIntroCoroutine.
        if (gameScenePlayLevelManager.currentLevelRetries == 0)
        {
            StartCoroutine(ShowIntroCoroutine());
        }
        else
        {
            StartCoroutine(SkipIntroCoroutine());
        }
    }

    IEnumerator ShowIntroCoroutine()
    {
        // Show the necromancer in his zome, and start the dialogue
        ZoneNecromancerHover.gameObject.SetActive(true);
        // Translate works in local space by default, so the necromancer rises 65 units along its
        // own up axis as it appears.
        ZoneNecromancerHover.charEnemy.gameObject.transform.Translate(Vector3.up*65f);
        // otherGameObjects[3] of the hover zone serves as the camera focus for most necromancer
        // shots in this script.
        cameraController.SetTarget(ZoneNecromancerHover.otherGameObjects[3], false);
        ZoneNecromancerHover.charEnemy.PlayAudioFall();
        yield return new WaitForSeconds(1f);
        ZoneNecromancerHover.charEnemy.PlayAudioAliveRandom1();
        // When dialogue 0 closes, this callback starts the full-length totem sequence. The
        // coroutine itself ends right after starting the dialogue.
        ZoneNecromancerHover.dialogues[0].TriggerStartDialogue(NewTileEvent(ZoneNecromancerHover.charEnemy, null), () =>
        {
            // Call the coroutine to switch on the totems
            StartCoroutine(SwitchOnTotems(false));
        });
        yield return null;
    }

    /// <summary>
    /// Unlike the intro, this path does not raise the necromancer and plays no audio or dialogue
    /// before the totems light.
    /// </summary>
    IEnumerator SkipIntroCoroutine()
    {
        // Show the necromancer in his zome
        ZoneNecromancerHover.gameObject.SetActive(true);
        cameraController.SetTarget(ZoneNecromancerHover.otherGameObjects[3], false);
        StartCoroutine(SwitchOnTotems(true));
        yield return null;
    }

    /// <summary>
    /// Indices 0, 1 and 2 of the hover zone's otherGameObjects are the three totems. The blue totem
    /// switches off index 0, the pink totem index 2 and the green totem index 1, so the pairing
    /// differs from the order in which they were lit.
    /// </summary>
    IEnumerator SwitchOnTotems(bool skipMode)
    {
        if (!skipMode)
        {
            // Switch the first totem on
            yield return new WaitForSeconds(0.5f);
            ZoneNecromancerHover.otherGameObjects[0].GetComponent<SwitchOnOffHandler>().SwitchOn();
            // Switch the second totem on
            yield return new WaitForSeconds(1f);
            ZoneNecromancerHover.otherGameObjects[1].GetComponent<SwitchOnOffHandler>().SwitchOn();
            // Switch the third totem on
            yield return new WaitForSeconds(1f);
            ZoneNecromancerHover.otherGameObjects[2].GetComponent<SwitchOnOffHandler>().SwitchOn();
            // Start the dialogue
            yield return new WaitForSeconds(0.5f);
            // Leo's stage begins only when dialogue 1 is closed.
            ZoneNecromancerHover.dialogues[1].TriggerStartDialogue(NewTileEvent(ZoneNecromancerHover.charEnemy, null), () =>
            {
                StartCoroutine(SwitchToLeoCoroutine());
            });
            // WaitForSecondsRealtime counts unscaled time, so unlike the other waits this delay
            // ignores Time.timeScale.
            yield return new WaitForSecondsRealtime(1f);
            ZoneNecromancerHover.charEnemy.PlayAudioAliveRandom1();
        }
        else
        {
            // The retry path keeps the same order but shortens the gaps to 0.25 s and skips
            // dialogue, reaching Leo in 1.25 s instead of 3 s and a dialogue.
            yield return new WaitForSeconds(0.25f);
            ZoneNecromancerHover.otherGameObjects[0].GetComponent<SwitchOnOffHandler>().SwitchOn();
            yield return new WaitForSeconds(0.25f);
            ZoneNecromancerHover.otherGameObjects[1].GetComponent<SwitchOnOffHandler>().SwitchOn();
            yield return new WaitForSeconds(0.25f);
            ZoneNecromancerHover.otherGameObjects[2].GetComponent<SwitchOnOffHandler>().SwitchOn();
            yield return new WaitForSeconds(0.5f);
            StartCoroutine(SwitchToLeoCoroutine());
        }
        yield return null;
    }

    IEnumerator SwitchToLeoCoroutine()
    {
        // Waits one frame before activating Leo's zone.
        yield return null;
        ZoneLeo.gameObject.SetActive(true);        
        // Move the camera to the totem
        cameraController.smoothTimeMultiplier = 1.5f;
        cameraController.SetTarget(ZoneLeo.otherGameObjects[0].gameObject);
        // Move the camera to the character with a pause
        yield return new WaitForSeconds(0.5f);
        cameraController.smoothTimeMultiplier = 1f;
        cameraController.SetTarget(ZoneLeo.charPlayer.gameObject);
        // Enable the player
        yield return new WaitForSeconds(1.5f);
        // Leo becomes controllable 2 s plus one frame after this coroutine starts.
        gameScenePlayLevelManager.EnablePlayer(ZoneLeo.charPlayer.GetComponent<Player>());
        // Disable elements in the old zone
        ZoneNecromancerHover.gameObject.SetActive(false);
    }

    /// <summary>
    /// Public entry point. Unlike Amy's version, this never takes control away from the player.
    /// </summary>
    public void TriggerLeoShowNecromancer()
    {
        StartCoroutine(LeoShowNecromancerCoroutine());
    }

    IEnumerator LeoShowNecromancerCoroutine()
    {
        // The camera looks at the Leo zone's otherGameObjects[1] for 2 s while the enemy appears,
        // then returns to Leo.
        cameraController.SetTarget(ZoneLeo.otherGameObjects[1]);
        yield return new WaitForSeconds(0.5f);
        ZoneLeo.charEnemy.gameObject.SetActive(true);
        ZoneLeo.charEnemy.PlayAudioAliveRandom1();
        yield return new WaitForSeconds(1.5f);
        cameraController.SetTarget(ZoneLeo.charPlayer.gameObject);
    }

    public void TriggerDestroyBlueTotem()
    {
        // The hover zone was hidden at the end of SwitchToLeoCoroutine, and this coroutine needs
        // its camera anchor, necromancer, totem 0 and dialogue 2.
        ZoneNecromancerHover.gameObject.SetActive(true);
        // Clears the Leo enemy's projectiles before the player is disabled and the scene starts.
        ZoneLeo.charEnemy.GetComponent<EnemyShootProjectiles>().StopAllAndRemoveProjectiles();
        StartCoroutine(DestroyBlueTotemCoroutine());
    }

    IEnumerator DestroyBlueTotemCoroutine()
    {
        gameScenePlayLevelManager.DisableActivePlayer();
        cameraController.SetTarget(ZoneLeo.charEnemy.gameObject);
        yield return new WaitForSeconds(1f);
        // Clears the camera target before the enemy is launched.
        cameraController.SetTarget(null);
        Rigidbody rb = ZoneLeo.charEnemy.GetComponent<Rigidbody>();
        // With gravity off, a single 6000-unit upward force lifts the enemy away. It is
        // deactivated 1.5 s later.
        rb.useGravity = false;
        rb.AddForce(Vector3.up*6000f);
        ZoneLeo.charEnemy.PlayAudioFly();
        yield return new WaitForSeconds(1.5f);
        ZoneLeo.charEnemy.gameObject.SetActive(false);        
        cameraController.SetTarget(ZoneNecromancerHover.otherGameObjects[3]);
        // Translate is relative, so this adds 100 more units of height from wherever the
        // necromancer currently is.
        ZoneNecromancerHover.charEnemy.gameObject.transform.Translate(Vector3.up * 100f);
        // The multiplier stays at 3 for 0.5 s and is then reset to 1.
        cameraController.smoothTimeMultiplier = 3f;
        yield return new WaitForSeconds(0.5f);
        ZoneNecromancerHover.charEnemy.PlayAudioFall();
        yield return new WaitForSeconds(0.5f);
        cameraController.smoothTimeMultiplier = 1f;
        yield return new WaitForSeconds(1f);
        // Timeline: 1 + 1.5 + 0.5 + 0.5 + 1 = 4.5 s after the start, Leo's zone is hidden and
        // totem 0 goes out. The die sound and dialogue 2 follow 1 s later.
        ZoneLeo.gameObject.SetActive(false);
        ZoneNecromancerHover.otherGameObjects[0].GetComponent<SwitchOnOffHandler>().SwitchOff();
        yield return new WaitForSeconds(1f);
        ZoneNecromancerHover.charEnemy.PlayAudioDie();
        // Closing dialogue 2 is the only way the sequence advances to Amy.
        ZoneNecromancerHover.dialogues[2].TriggerStartDialogue(NewTileEvent(ZoneNecromancerHover.charEnemy, null), () =>
        {
            StartCoroutine(SwitchToAmyCoroutine());
        });
        yield return null;
    }

    IEnumerator SwitchToAmyCoroutine()
    {
        // Waits one frame. Then, as with Leo, a quick pan to a zone object is followed by the
        // player, and Amy is enabled 1.5 s later.
        yield return null;
        ZoneAmy.gameObject.SetActive(true);
        cameraController.smoothTimeMultiplier = 3f;
        cameraController.SetTarget(ZoneAmy.otherGameObjects[2].gameObject);
        yield return new WaitForSeconds(0.5f);
        cameraController.smoothTimeMultiplier = 1f;
        cameraController.SetTarget(ZoneAmy.charPlayer.gameObject);
        yield return new WaitForSeconds(1f);
        gameScenePlayLevelManager.EnablePlayer(ZoneAmy.charPlayer.GetComponent<Player>());
        // The hover zone is hidden again here, after its last use in this stage.
        ZoneNecromancerHover.gameObject.SetActive(false);
    }

    public void TriggerAmyShowNecromancer()
    {
        StartCoroutine(AmyShowNecromancerCoroutine());
    }

    /// <summary>
    /// Takes control away for 1.5 s while the enemy appears, then hands control back to Amy.
    /// </summary>
    IEnumerator AmyShowNecromancerCoroutine()
    {
        gameScenePlayLevelManager.DisableActivePlayer();
        cameraController.SetTarget(ZoneAmy.otherGameObjects[0].gameObject);
        ZoneAmy.charEnemy.gameObject.SetActive(true);
        ZoneAmy.charEnemy.PlayAudioAliveRandom1();
        ZoneAmy.charEnemy.PlayAudioFall();
        yield return new WaitForSeconds(1.5f);
        cameraController.SetTarget(ZoneAmy.charPlayer.gameObject);
        gameScenePlayLevelManager.EnablePlayer(ZoneAmy.charPlayer.GetComponent<Player>());
    }

    public void TriggerDestroyPinkTotem()
    {
        // Turns the hover zone back on, because SwitchToAmyCoroutine hid it and the pink scene
        // uses its anchor, necromancer, totem 2 and dialogue 3.
        ZoneNecromancerHover.gameObject.SetActive(true);
        StartCoroutine(DestroyPinkTotemCoroutine());
    }

    IEnumerator DestroyPinkTotemCoroutine()
    {
        gameScenePlayLevelManager.DisableActivePlayer();
        cameraController.SetTarget(ZoneAmy.charEnemy.gameObject);
        // Turns off the enemy's auto-move and clears its target, so it holds still under the
        // camera before being launched.
        ZoneAmy.charEnemy.movement.canAutoMove = false;
        ZoneAmy.charEnemy.movement.SetAutoMoveTowards(null);
        yield return new WaitForSeconds(1f);
        // After 1 s the Amy zone's otherGameObjects[1] is hidden, and the launch follows 0.75 s
        // later.
        ZoneAmy.otherGameObjects[1].gameObject.SetActive(false);
        yield return new WaitForSeconds(0.75f);
        cameraController.SetTarget(null);
        Rigidbody rb = ZoneAmy.charEnemy.GetComponent<Rigidbody>();
        rb.useGravity = false;
        rb.AddForce(Vector3.up * 6000f);
        ZoneAmy.charEnemy.PlayAudioFly();
        yield return new WaitForSeconds(1.5f);
        ZoneAmy.charEnemy.gameObject.SetActive(false);
        cameraController.SetTarget(ZoneNecromancerHover.otherGameObjects[3]);
        ZoneNecromancerHover.charEnemy.gameObject.transform.Translate(Vector3.up * 100f);
        cameraController.smoothTimeMultiplier = 3f;
        yield return new WaitForSeconds(0.5f);
        ZoneNecromancerHover.charEnemy.PlayAudioFall();
        yield return new WaitForSeconds(0.5f);
        cameraController.smoothTimeMultiplier = 1f;
        yield return new WaitForSeconds(1f);
        ZoneAmy.gameObject.SetActive(false);
        // The pink totem maps to index 2, not index 1.
        ZoneNecromancerHover.otherGameObjects[2].GetComponent<SwitchOnOffHandler>().SwitchOff();
        yield return new WaitForSeconds(1f);
        ZoneNecromancerHover.charEnemy.PlayAudioDie();
        // Closing dialogue 3 starts Sam's stage.
        ZoneNecromancerHover.dialogues[3].TriggerStartDialogue(NewTileEvent(ZoneNecromancerHover.charEnemy, null), () =>
        {
            StartCoroutine(SwitchToSamCoroutine());
        });
        yield return null;
    }

    IEnumerator SwitchToSamCoroutine()
    {
        // Unlike the other Switch coroutines, there is no pan to a zone object: the camera goes
        // straight to Sam, and Sam is enabled 1.5 s later.
        yield return null;
        ZoneSam.gameObject.SetActive(true);
        cameraController.smoothTimeMultiplier = 1.5f;
        cameraController.SetTarget(ZoneSam.charPlayer.gameObject);
        yield return new WaitForSeconds(0.5f);
        cameraController.smoothTimeMultiplier = 1f;
        yield return new WaitForSeconds(1f);
        gameScenePlayLevelManager.EnablePlayer(ZoneSam.charPlayer.GetComponent<Player>());
        ZoneNecromancerHover.gameObject.SetActive(false);
    }

    public void TriggerDestroyGreenTotem()
    {
        // Turns the hover zone back on for the green scene, which uses the necromancer, totem 1
        // and dialogue 4.
        ZoneNecromancerHover.gameObject.SetActive(true);
        StartCoroutine(DestroyGreenTotemCoroutine());
    }

    IEnumerator DestroyGreenTotemCoroutine()
    {
        // No enemy is launched here. After 0.5 s the camera goes straight to the hover
        // necromancer, with the multiplier at 2 for 0.5 s.
        gameScenePlayLevelManager.DisableActivePlayer();
        yield return new WaitForSeconds(0.5f);
        cameraController.SetTarget(ZoneNecromancerHover.charEnemy.gameObject);
        cameraController.smoothTimeMultiplier = 2f;
        yield return new WaitForSeconds(0.5f);
        cameraController.smoothTimeMultiplier = 1f;
        yield return new WaitForSeconds(1f);
        ZoneSam.gameObject.SetActive(false);
        ZoneNecromancerHover.otherGameObjects[1].GetComponent<SwitchOnOffHandler>().SwitchOff();
        yield return new WaitForSeconds(1f);
        ZoneNecromancerHover.charEnemy.PlayAudioDie();
        // Dialogue 4 has no completion callback, so the rest of this sequence runs on timers and
        // does not wait for the dialogue to close.
        ZoneNecromancerHover.dialogues[4].TriggerStartDialogue(NewTileEvent(ZoneNecromancerHover.charEnemy, null));
        yield return new WaitForSeconds(0.1f);
        // audioDie is cleared after PlayAudioDie has already played it above, and before
        // HealthKill is called.
        ZoneNecromancerHover.charEnemy.audioDie = null;
        ZoneNecromancerHover.charEnemy.HealthKill();
        yield return new WaitForSeconds(3f);
        // The final zone starts 3 s after the kill, whatever state the dialogue is in.
        StartCoroutine(ShowNecromancerFinalZoneCoroutine());
        yield return null;
    }

    IEnumerator ShowNecromancerFinalZoneCoroutine()
    {
        gameManager.audioManager.StopAllThemes();
        // Replaces every theme with "theme_low" on channel 0.
        gameManager.audioManager.PlayThemeInChannel("theme_low", 0);
        ZoneNecromancerFinal.gameObject.SetActive(true);
        // Index 2 is Sam's pedestal, so the camera settles where Sam will be placed last.
        cameraController.SetTarget(ZoneNecromancerFinal.otherGameObjects[2].gameObject);
        cameraController.smoothTimeMultiplier = 2f;
        yield return new WaitForSeconds(0.5f);
        cameraController.smoothTimeMultiplier = 1f;
        yield return new WaitForSeconds(0.5f);
        
        // The hover zone is hidden here, and no later step in this sequence uses it.
        ZoneNecromancerHover.gameObject.SetActive(false);

        // Set the player in the corresponding pedestal
        Player player;
        // Leo
        player = ZoneLeo.charPlayer.gameObject.GetComponent<Player>();
        // Each player is reactivated, turned to face front and parented to its pedestal 14 units
        // above the pedestal's origin. Only then is that pedestal activated. Leo, Amy and Sam
        // appear 0.75 s apart, on pedestals 0, 1 and 2.
        player.gameObject.SetActive(true);
        player.GetComponent<Character>().SetModelRotation(Character.ModelRotation.front);
        player.transform.parent = ZoneNecromancerFinal.otherGameObjects[0].transform;
        player.transform.localPosition = Vector3.zero + Vector3.up * 14f;
        ZoneNecromancerFinal.otherGameObjects[0].SetActive(true);
        yield return new WaitForSeconds(0.75f);
        // Amy
        player = ZoneAmy.charPlayer.gameObject.GetComponent<Player>();
        player.gameObject.SetActive(true);
        player.GetComponent<Character>().SetModelRotation(Character.ModelRotation.front);
        player.transform.parent = ZoneNecromancerFinal.otherGameObjects[1].transform;
        player.transform.localPosition = Vector3.zero + Vector3.up * 14f;
        ZoneNecromancerFinal.otherGameObjects[1].SetActive(true);
        yield return new WaitForSeconds(0.75f);
        // Sam
        player = ZoneSam.charPlayer.gameObject.GetComponent<Player>();
        player.gameObject.SetActive(true);
        player.GetComponent<Character>().SetModelRotation(Character.ModelRotation.front);
        player.transform.parent = ZoneNecromancerFinal.otherGameObjects[2].transform;
        player.transform.localPosition = Vector3.zero + Vector3.up * 14f;
        ZoneNecromancerFinal.otherGameObjects[2].SetActive(true);
        yield return new WaitForSeconds(0.75f);
        cameraController.SetTarget(ZoneSam.charPlayer.gameObject);
        yield return new WaitForSeconds(0.5f);

        // Start dialogue
        ZoneNecromancerFinal.dialogues[0].TriggerStartDialogue(NewTileEvent(ZoneSam.charPlayer, null));
        yield return new WaitForSeconds(0.1f);
        // Once the player selector is disabled, Sam is the only character the player controls in
        // the final zone.
        gameScenePlayLevelManager.gamePlayUIManager.DisablePlayerSelector();
        gameScenePlayLevelManager.EnablePlayer(ZoneSam.charPlayer.GetComponent<Player>(), 0f);

        yield return null;
    }

    public void TriggerEnding()
    {
        StartCoroutine(EndingCoroutine());
    }

    IEnumerator EndingCoroutine()
    {
        // Auto move the characters
        gameScenePlayLevelManager.DisableActivePlayer();

        Player leo = ZoneLeo.charPlayer.gameObject.GetComponent<Player>();
        AutoMoveTowards autoMoveTowardsLeo = new AutoMoveTowards(ZoneNecromancerFinal.otherGameObjects[3].transform.position);
        leo.myMovementScript.canAutoMove = true;
        leo.status = Player.Status.auto;
        leo.myMovementScript.SetAutoMoveTowards(autoMoveTowardsLeo);
        // The start times are staggered. Leo starts at 0 s, Amy at 0.5 s, and Sam after a further
        // 0.5 + 2.5 s, at 3.5 s.
        yield return new WaitForSeconds(0.5f);

        Player amy = ZoneAmy.charPlayer.gameObject.GetComponent<Player>();
        AutoMoveTowards autoMoveTowardsAmy = new AutoMoveTowards(ZoneNecromancerFinal.otherGameObjects[4].transform.position);
        amy.myMovementScript.canAutoMove = true;
        amy.status = Player.Status.auto;
        amy.myMovementScript.SetAutoMoveTowards(autoMoveTowardsAmy);
        yield return new WaitForSeconds(0.5f);

        yield return new WaitForSeconds(2.5f);

        Player sam = ZoneSam.charPlayer.gameObject.GetComponent<Player>();
        AutoMoveTowards autoMoveTowardsSam = new AutoMoveTowards(ZoneNecromancerFinal.otherGameObjects[5].transform.position);
        sam.status = Player.Status.auto;
        sam.myMovementScript.canAutoMove = true;
        sam.myMovementScript.SetAutoMoveTowards(autoMoveTowardsSam);

        // Polls every 0.5 s and exits only once all three movement scripts return null from
        // GetAutoMoveTowards.
        while (true)
        {
            if (sam.myMovementScript.GetAutoMoveTowards() == null && amy.myMovementScript.GetAutoMoveTowards() == null && leo.myMovementScript.GetAutoMoveTowards() == null)
            {
                break;
            }

            yield return new WaitForSeconds(0.5f);
        }

        // After the loop, every player faces front and is snapped exactly onto its marker.
        sam.GetComponent<Character>().SetModelRotation(Character.ModelRotation.front);
        amy.GetComponent<Character>().SetModelRotation(Character.ModelRotation.front);
        leo.GetComponent<Character>().SetModelRotation(Character.ModelRotation.front);
        sam.gameObject.transform.position = ZoneNecromancerFinal.otherGameObjects[5].transform.position;
        amy.gameObject.transform.position = ZoneNecromancerFinal.otherGameObjects[4].transform.position;
        leo.gameObject.transform.position = ZoneNecromancerFinal.otherGameObjects[3].transform.position;
        
        yield return new WaitForSeconds(0.5f);
        // The animators on objects 7, 6 and 8 are enabled in that order, each with a "portal_jump"
        // sound. Between the first two, Sam turns right and then left, then back to front.
        ZoneNecromancerFinal.dialogues[1].TriggerStartDialogue(NewTileEvent(ZoneSam.charPlayer, null));
        yield return new WaitForSeconds(0.1f);
        ZoneNecromancerFinal.otherGameObjects[7].GetComponent<Animator>().enabled = true;
        gameManager.audioManager.PlaySound("portal_jump");
        yield return new WaitForSeconds(0.25f);
        sam.GetComponent<Character>().SetModelRotation(Character.ModelRotation.right);
        yield return new WaitForSeconds(0.5f);
        ZoneNecromancerFinal.otherGameObjects[6].GetComponent<Animator>().enabled = true;
        gameManager.audioManager.PlaySound("portal_jump");
        yield return new WaitForSeconds(0.25f);
        sam.GetComponent<Character>().SetModelRotation(Character.ModelRotation.left);
        yield return new WaitForSeconds(1f);
        sam.GetComponent<Character>().SetModelRotation(Character.ModelRotation.front);
        yield return new WaitForSeconds(0.5f);
        ZoneNecromancerFinal.dialogues[2].TriggerStartDialogue(NewTileEvent(ZoneSam.charPlayer, null));
        yield return new WaitForSeconds(0.25f);
        ZoneNecromancerFinal.otherGameObjects[8].GetComponent<Animator>().enabled = true;
        gameManager.audioManager.PlaySound("portal_jump");
        yield return new WaitForSeconds(0.5f);
        // DOTween.Play with a string plays every tween whose id is "hidePortal".
        DOTween.Play("hidePortal");
        yield return new WaitForSeconds(3f);
        // All audio stops 3.5 s after the third portal animator starts.
        gameManager.audioManager.StopAll();
        cameraController.SetTarget(ZoneNecromancerFinal.otherGameObjects[10]);
        yield return new WaitForSeconds(1f);
        
        Debug.Log("GAME COMPLETE!!!");
        // After 1 s on the camera target at index 10, the game-completed flow is triggered.
        gameScenePlayLevelManager.gameCompletedManager.TriggerGameCompleted();
        yield return null;
    }
}
