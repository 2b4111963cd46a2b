/*
 * Ends a level once every player is in the finishing tile event, shows a results panel with the
 * players' avatars and localized titles, records progress and offers buttons to continue or leave.
 * TriggerLevelCompleted compares the queue size with all players, then DisplayLevelCompleted
 * starts a coroutine that waits levelCompletedTimeOut seconds, picks the path or level panel,
 * fills the UI through Initialize, saves and reports through CompleteCurrentLevel and finally
 * reveals graphicsObject. Awake hides every panel and avatar image first, so only the slots chosen
 * later become visible. PlayNextLevel and GoBack leave through the SceneFader.
 */
using System.Collections;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.Analytics;
using UnityEngine.UI;
using LeChuckAPI;
using LeChuckAPI.Api;
using LeChuckAPI.Ad;

public class CompleteLevelManager : MonoBehaviour {
    public bool debug = false;
    public GameObject graphicsObject;
    public GameObject levelCompletedObject;
    public GameObject pathCompletedObject;
    public SceneFader sceneFader;
    /// <summary>
    /// Seconds waited before the panel appears; WaitForSeconds counts scaled time.
    /// </summary>
    public float levelCompletedTimeOut = 0.5f;
    public Image playerLeft;
    public Image playerCenter;
    public Image playerRight;
    public Image titlePath;
    public Image titleLevel;
    public TextMeshProUGUI textPath;
    public TextMeshProUGUI textLevel;
    public Dialogue.LocalizedSprite[] localizedSpritesPath;
    public Dialogue.LocalizedSprite[] localizedSpritesLevel;
    public Dialogue.LocalizedSentence[] localizedPathSentences;
    public Dialogue.LocalizedSentence[] localizedLevelSentences;

    public void Awake() {
        this.graphicsObject.SetActive(false);
        this.pathCompletedObject.SetActive(false);
        this.levelCompletedObject.SetActive(false);
        this.playerLeft.enabled = false;
        this.playerCenter.enabled = false;
        this.playerRight.enabled = false;
    }

    public void TriggerLevelCompleted(TileEvent tileEvent) {
        List<Player> playersQueue = tileEvent.playersQueue;
        Player[] allPlayers = GameManager.Instance.gameScenePlayLevelManager.allPlayers;
        // Completion needs every player in the queue; with two of three players inside, nothing
        // happens beyond the optional log.
        if (playersQueue.Count == allPlayers.Length) {
            if (debug) {
                Debug.Log("Got into the zone!! Completing level");
            }
            DisplayLevelCompleted(playersQueue);
        } else {
            if (debug) {
                Debug.Log("Got into the zone, but missing players... :(");
            }
        }
    }

    protected void Initialize(List<Player> playersQueue) {
        Time.timeScale = 0; // All game elements are stopped when the level is completed

        GameManager.Instance.gameScenePlayLevelManager.gamePlayUIManager.Hide();
        // One player fills the centre slot, two fill left and right, three fill all; for any other
        // count every slot stays hidden from Awake.
        switch (playersQueue.Count) {
            case 1:
                this.playerCenter.sprite = playersQueue[0].myCharacter.role.avatar;
                this.playerCenter.enabled = true;
                break;
            case 2:
                this.playerLeft.sprite = playersQueue[0].myCharacter.role.avatar;
                this.playerRight.sprite = playersQueue[1].myCharacter.role.avatar;
                this.playerLeft.enabled = true;
                this.playerRight.enabled = true;
                break;
            case 3:
                this.playerLeft.sprite = playersQueue[0].myCharacter.role.avatar;
                this.playerCenter.sprite = playersQueue[1].myCharacter.role.avatar;
                this.playerRight.sprite = playersQueue[2].myCharacter.role.avatar;
                this.playerLeft.enabled = true;
                this.playerRight.enabled = true;
                this.playerCenter.enabled = true;
                break;
        }

        // Dialogues
        Dialogue.Locale locale = GameManager.Instance.locale;
        Sprite pathSprite = DialogueManager.GetLocalizedSprite(locale, this.localizedSpritesPath);
        // A null result keeps the sprite already on the image.
        if (pathSprite != null) {
            this.titlePath.sprite = pathSprite;
        }
        this.textPath.text = DialogueManager.GetLocalizedSentence(locale, this.localizedPathSentences);

        Sprite levelSprite = DialogueManager.GetLocalizedSprite(locale, this.localizedSpritesLevel);
        if (levelSprite != null) {
            this.titleLevel.sprite = levelSprite;
        }
        string levelString = DialogueManager.GetLocalizedSentence(locale, this.localizedLevelSentences);
        // The number is padded to two digits, so level 7 appends " 07" to the localized sentence.
        this.textLevel.text = levelString + " " + GameManager.Instance.gameScenePlayLevelManager.currentLevel.levelNumber.ToString("00");
    }
    
    public void CompleteCurrentLevel() {
        GameManager.Instance.audioManager.PlayTheme("success");
        Level currentSceneLevel = GameManager.Instance.gameScenePlayLevelManager.currentLevel;
        // We save the NEXT level, otherwise when he starts the previous was already done by another
        int nextLevelToBeDone = currentSceneLevel.levelNumber + 1;
        // bestLevel only ever rises: finishing level 3 with a best of 10 leaves 10, while a best
        // of 3 becomes 4.
        if (nextLevelToBeDone > GameManager.Instance.bestLevel) {
            GameManager.Instance.bestLevel = nextLevelToBeDone;
        }
        // Saved after the update so the stored config holds the new best level.
        GameManager.Instance.PersistGameUserConfig();

        if (debug) {
            Debug.Log("LEVEL COMPLETED! " + currentSceneLevel.levelNumber);
        }

        // ==============================================================
        //  🏆 Check achievements
        // ==============================================================
        AchievementsManager achievementsManager = GameManager.Instance.achievementsManager;
        // Array.Find returns the first achievement tied to this level, or null, so at most one is
        // unlocked per completion.
        AchievementItem achievementItemUnlocked = System.Array.Find(
          achievementsManager.availableAchievements,
          achievementItem => achievementItem.levelToAchieve == currentSceneLevel.levelNumber
        );
        if (achievementItemUnlocked != null) {
            achievementsManager.UnlockAchievementAndNotify(achievementItemUnlocked.uid);
        }

        // ==============================================================
        //  LeChuck Server Actions
        //  This code is only executed if we have a instance of the
        //  LeChuck API and it´s ready (an user is logged)
        // ==============================================================
        if (GameManager.Instance.IsLechuckApiReady()) {
            // Level completed stat
            #pragma warning disable CS0618 // Type or member is obsolete
            GameManager.Instance.lechuck.api.putStat((StatPut put) => { }, GameManager.Instance.statLevelCompleted, currentSceneLevel.levelNumber, true);
            #pragma warning restore CS0618 // Type or member is obsolete
        }
        // --------------------------------------------------------------

        // ==============================================================
        //  Internal stats and analytics
        // ==============================================================
        if (GameManager.Instance.IsLechuckApiReady()) {
            Analytics.CustomEvent("level-completed", new Dictionary<string, object> {
                { "lechuck", true },
                { "internal", GameManager.Instance.lechuck.api.apiInfo.isInternal },
                { "guest", GameManager.Instance.lechuck.api.currentUser.isGuest },
                { "user", GameManager.Instance.lechuck.api.currentUser.uid },
                { "userLevel", GameManager.Instance.lechuck.api.currentUser.level },
                { "level", currentSceneLevel.levelNumber }
            });
        } else {
            // The same keys are sent with placeholder values so both versions of the event share
            // one shape.
            Analytics.CustomEvent("level-completed", new Dictionary<string, object> {
                { "lechuck", false },
                { "internal", false },
                { "guest", false },
                { "user", string.Empty },
                { "userLevel", 0 },
                { "level", currentSceneLevel.levelNumber }
            });
        }
        // Sent on every completion, whether or not the API is ready.
        GameManager.Instance.adManager.FBLogLevelCompletedEvent(currentSceneLevel.levelNumber);
        // --------------------------------------------------------------
    }

    public void DisplayLevelCompleted(List<Player> playersQueue) {
        // StartCoroutine needs this component's GameObject to be active.
        StartCoroutine(this.TriggerDisplayLevelCompletedCoroutine(playersQueue, this.levelCompletedTimeOut));
    }
    
    protected IEnumerator TriggerDisplayLevelCompletedCoroutine(List<Player> playersQueue, float delayTime) {
        yield return new WaitForSeconds(delayTime);
        Level currentSceneLevel = GameManager.Instance.gameScenePlayLevelManager.currentLevel;
        // Only one of the two panels is switched on, chosen by the level's endPath flag.
        if (currentSceneLevel.endPath) {
            this.pathCompletedObject.SetActive(true);
        } else {
            this.levelCompletedObject.SetActive(true);
        }
        // Initialize sets Time.timeScale to 0 and fills the UI before the save and reports run;
        // graphicsObject is switched on last so the panel appears already filled.
        this.Initialize(playersQueue);
        this.CompleteCurrentLevel();
        this.graphicsObject.SetActive(true);
    }

    public void PlayNextLevel() {
        Level currentSceneLevel = GameManager.Instance.gameScenePlayLevelManager.currentLevel;
        int nextLevelToBeDone = currentSceneLevel.levelNumber + 1;
        // Level 4 gives the scene name "Level05"; a scene by that name has to be loadable.
        string nextScene = "Level" + nextLevelToBeDone.ToString("00");
        this.sceneFader.FadeTo(nextScene);
    }

    public void GoBack() {
        this.sceneFader.FadeTo(GameManager.Instance.GetLevelManagerName());
    }

    public bool IsActive() {
        // Also false when a parent of graphicsObject is inactive.
        return this.graphicsObject.activeInHierarchy;
    }
}
