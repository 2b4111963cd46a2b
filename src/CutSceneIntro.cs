/*
 * Plays the opening cutscene as a chain of coroutines, each of which shows one CutsceneZone,
 * points the camera at that zone's first extra object, starts its dialogue and then launches the
 * next step. Initialize hides the gameplay UI and all seven zones before the chain begins. The
 * first three steps start their successor on a timer, while the Sam woods, Leo cliff and Amy
 * cemetery steps start it from the dialogue callback. The chain, or SkipIntro, ends in InitGame,
 * which stores a viewed flag in PlayerPrefs and fades to the main menu; Start reads that flag on
 * later runs.
 */
using UnityEngine.Events;
using System.Collections;
using UnityEngine;

public class CutSceneIntro : GameScenePlayLevelCutscene
{
    /// <summary>
    /// Hidden at start unless the intro was viewed before; otherwise it is turned on partway
    /// through the computer step.
    /// </summary>
    public GameObject graphics;
    public CutsceneZone ZoneVideoClub;
    public CutsceneZone ZoneViewGame;
    public CutsceneZone ZoneComputerAtHome;
    public CutsceneZone ZoneSamWoods;
    public CutsceneZone ZoneLeoCliff;
    public CutsceneZone ZoneAmyCemetery;
    public CutsceneZone NecromancerLamp;

    /// <summary>
    /// Only decides whether graphics is visible from the first frame; the cutscene itself plays
    /// either way.
    /// </summary>
    protected bool alreadyViewed = false;


    override protected void Start ()
	{
        base.Start();

        // With no stored key the flag stays false, and any stored value other than 1 also gives
        // false.
        if (PlayerPrefs.HasKey(GameManager.Instance.viewedIntroKey))
        {
            alreadyViewed = (PlayerPrefs.GetInt(GameManager.Instance.viewedIntroKey) == 1 ? true : false);
        }

        // Runs after the flag is read so that Initialize sees it.
        Initialize();        
    }

    void Awake()
    {
    }

    protected void Initialize()
    {
        graphics.SetActive(false);

        if (alreadyViewed)
        {            
            graphics.SetActive(true);
        }

        gameScenePlayLevelManager.gamePlayUIManager.Hide();

        // Each step activates its own zone, and a later step deactivates it.
        ZoneVideoClub.gameObject.SetActive(false);
        ZoneViewGame.gameObject.SetActive(false);
        ZoneComputerAtHome.gameObject.SetActive(false);
        ZoneSamWoods.gameObject.SetActive(false);
        ZoneLeoCliff.gameObject.SetActive(false);
        ZoneAmyCemetery.gameObject.SetActive(false);
        NecromancerLamp.gameObject.SetActive(false);
        StartCoroutine(ShowIntroCoroutine());
    }
    /// <summary>
    /// WaitForSecondsRealtime ignores Time.timeScale while WaitForSeconds follows it, so with a
    /// zero time scale only the realtime waits elapse.
    /// </summary>
    IEnumerator ShowIntroCoroutine()
	{
        ZoneVideoClub.gameObject.SetActive(true);
        // The callback is empty because the next step is started on a timer below.
        ZoneVideoClub.dialogues[0].TriggerStartDialogue(NewTileEvent(ZoneVideoClub.charPlayer), () => {
        });

        yield return new WaitForSecondsRealtime(1f);
        // otherGameObjects[1] carries the Animator for the opening camera move: CameraStart runs
        // for 4.2 s, then the animator is set to None and disabled before cameraController takes
        // over with otherGameObjects[0].
        ZoneVideoClub.otherGameObjects[1].GetComponent<Animator>().Play("CameraStart");

        yield return new WaitForSecondsRealtime(4.2f);
        cameraController.SetTarget(ZoneVideoClub.otherGameObjects[0], false);
        ZoneVideoClub.otherGameObjects[1].GetComponent<Animator>().Play("None");
        ZoneVideoClub.otherGameObjects[1].GetComponent<Animator>().enabled = false;

        yield return new WaitForSeconds(0.1f);
        // The next step is started rather than yielded to, so this coroutine simply ends.
        StartCoroutine(ShowViewGameCoroutine());
        yield return null;
    }

    IEnumerator ShowViewGameCoroutine()
    {        
        yield return new WaitForSeconds(0.5f);
        ZoneViewGame.gameObject.SetActive(true);
        cameraController.SetTarget(ZoneViewGame.otherGameObjects[0], 100f, true);        
        
        yield return new WaitForSeconds(2f);
        // The previous zone is hidden only now, 2 s after the new one appears, so both are active
        // during the camera move.
        ZoneVideoClub.gameObject.SetActive(false);
        ZoneViewGame.dialogues[0].TriggerStartDialogue(NewTileEvent(ZoneViewGame.charPlayer));

        yield return new WaitForSeconds(0.1f);
        // The next step starts 0.1 s after this dialogue while this coroutine keeps running; this
        // zone is hidden 2 s realtime later, overlapping the computer step.
        StartCoroutine(ShowComputerCoroutine());

        yield return new WaitForSecondsRealtime(2f);
        ZoneViewGame.gameObject.SetActive(false);
    }
    IEnumerator ShowComputerCoroutine()
    {
        yield return new WaitForSeconds(0.5f);
        ZoneComputerAtHome.gameObject.SetActive(true);
        cameraController.SetTarget(ZoneComputerAtHome.otherGameObjects[0], true);

        yield return new WaitForSecondsRealtime(2f);
        ZoneComputerAtHome.dialogues[0].TriggerStartDialogue(NewTileEvent(ZoneComputerAtHome.charPlayer));

        yield return new WaitForSeconds(0.1f);
        // The zone's own Animator plays Vortice; 1.5 s later graphics is turned on, which is where
        // a first-time viewer first sees it.
        ZoneComputerAtHome.gameObject.GetComponent<Animator>().Play("Vortice");

        yield return new WaitForSeconds(1.5f);
        graphics.SetActive(true);
        ZoneComputerAtHome.dialogues[1].TriggerStartDialogue(NewTileEvent(ZoneComputerAtHome.charPlayer));

        yield return new WaitForSeconds(0.1f);        
        StartCoroutine(ShowSamWoodsCoroutine());

        yield return new WaitForSecondsRealtime(2f);
        ZoneComputerAtHome.gameObject.SetActive(false);
    }
    IEnumerator ShowSamWoodsCoroutine()
    {
        ZoneSamWoods.gameObject.SetActive(true);
        gameScenePlayLevelManager.EnablePlayer(ZoneSamWoods.charPlayer.player);
        // The multiplier is 4 for 0.75 s realtime and then back to 1, so it applies only to the
        // approach to the woods.
        cameraController.smoothTimeMultiplier = 4f;
        cameraController.SetTarget(ZoneSamWoods.otherGameObjects[0], true);

        yield return new WaitForSecondsRealtime(0.75f);
        cameraController.smoothTimeMultiplier = 1f;

        yield return new WaitForSecondsRealtime(0.75f);
        // From here on the next step starts inside the dialogue callback, so the chain advances
        // only when that callback runs.
        ZoneSamWoods.dialogues[0].TriggerStartDialogue(NewTileEvent(ZoneSamWoods.charPlayer), () => {
            StartCoroutine(ShowLeoCliffsCoroutine());
        });

        yield return new WaitForSecondsRealtime(2f);
    }
    IEnumerator ShowLeoCliffsCoroutine()
    {
        yield return new WaitForSeconds(0.5f);
        ZoneLeoCliff.gameObject.SetActive(true);
        gameScenePlayLevelManager.EnablePlayer(ZoneLeoCliff.charPlayer.player);
        cameraController.SetTarget(ZoneLeoCliff.otherGameObjects[0], true);

        yield return new WaitForSecondsRealtime(2f);
        // Sam's zone is hidden 2 s after Leo's appears, the same overlap as the earlier steps.
        ZoneSamWoods.gameObject.SetActive(false);
        ZoneLeoCliff.dialogues[0].TriggerStartDialogue(NewTileEvent(ZoneLeoCliff.charPlayer), () => {
            StartCoroutine(ShowAmyCemeteryCoroutine());
        });

        yield return new WaitForSecondsRealtime(2f);
    }
    IEnumerator ShowAmyCemeteryCoroutine()
    {
        yield return new WaitForSeconds(0.5f);
        ZoneAmyCemetery.gameObject.SetActive(true);
        gameScenePlayLevelManager.EnablePlayer(ZoneAmyCemetery.charPlayer.player);
        cameraController.SetTarget(ZoneAmyCemetery.otherGameObjects[0], true);
        
        yield return new WaitForSecondsRealtime(2f);
        ZoneLeoCliff.gameObject.SetActive(false);
        ZoneAmyCemetery.dialogues[0].TriggerStartDialogue(NewTileEvent(ZoneAmyCemetery.charPlayer), () => {
            StartCoroutine(ShowNecromancerLampCoroutine());
        });

        yield return new WaitForSecondsRealtime(2f);
    }
    IEnumerator ShowNecromancerLampCoroutine()
    {
        yield return new WaitForSeconds(0.5f);
        NecromancerLamp.gameObject.SetActive(true);
        cameraController.SetTarget(NecromancerLamp.otherGameObjects[0], true);

        yield return new WaitForSeconds(2f);
        ZoneAmyCemetery.gameObject.SetActive(false);
        NecromancerLamp.dialogues[0].TriggerStartDialogue(NewTileEvent(NecromancerLamp.charPlayer), () => {            
        });

        yield return new WaitForSeconds(0.1f);
        // The lamp sequence plays audio, animation and two more dialogues at 0.1 s and 1 s gaps,
        // then ends the intro without waiting on any callback.
        NecromancerLamp.charEnemy.PlayAudioDie();
        NecromancerLamp.gameObject.GetComponent<Animator>().Play("FallLamp");

        yield return new WaitForSeconds(1f);
        NecromancerLamp.dialogues[1].TriggerStartDialogue(NewTileEvent(NecromancerLamp.charPlayer), () => {
        });

        yield return new WaitForSeconds(0.1f);
        NecromancerLamp.charEnemy.PlayAudioAliveRandom1();
        NecromancerLamp.dialogues[2].TriggerStartDialogue(NewTileEvent(NecromancerLamp.charPlayer), () => {
        });

        yield return new WaitForSeconds(0.1f);
        StartCoroutine(InitGame());
    }
    IEnumerator InitGame()
	{
        // The flag is stored before the fade so that the next launch sees alreadyViewed as true.
        PersistViewedIntro();        
        gameScenePlayLevelManager.sceneFader.FadeTo(GameManager.Instance.GetMainMenuSceneName());        

        yield return null;
    }

    public void SkipIntro()
    {
        // Stops the step coroutines this component is running, then takes the same ending path as
        // a full playthrough, so skipping also marks the intro as viewed.
        StopAllCoroutines();
        StartCoroutine(InitGame());
    }

    protected void PersistViewedIntro()
    {        
        // 1 is the only value Start treats as viewed.
        PlayerPrefs.SetInt(GameManager.Instance.viewedIntroKey, 1);
    }
}
