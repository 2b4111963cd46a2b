/*
 * Runs a level scene. On Awake it gathers the players and enemies of the active scene, enables the
 * starting player, records the level and its retry count in the GameManager registry, and sends a
 * level-start analytics event. Player switches go through EnablePlayer, which may wait in real
 * time before DoEnablePlayer releases the current player and hands camera, audio listener and UI
 * to the named one. DoEnablePlayer then asks the other players, nearest first, to check their
 * leader connection. The class also forwards player deaths to the game-over manager and toggles
 * pause on the P key.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;
using static Dialogue;
using LeChuckAPI.Api;
using UnityEngine.Analytics;

[RequireComponent(typeof(AchievementsEventsReceiver))]
public class GameScenePlayLevelManager : GameSceneManager
{
    [Header("Manager Instances")]
    public CameraController mainCamera;
    public DialogueManager dialogueManager;
    public GameOverManager gameOverManager;
    public PauseManager pauseManager; // Accesible desde el exterior solo para muestra, no llamar directamente desde Pause.cs
    public CompleteLevelManager completeLevelManager;
    public GameCompletedManager gameCompletedManager;
    public GamePlayUIManager gamePlayUIManager;
    public SceneFader sceneFader;
    [HideInInspector]
    public Player activePlayer;
    [HideInInspector]
    public Player[] allPlayers;
    [HideInInspector]
    public Enemy[] allEnemies;

    [Header("Auto enable player")]
    public string autoEnablePlayerName = string.Empty;
    public float autoEnablePlayerTime;

    static Action<StatPut> fb;

    public Level currentLevel;
    [HideInInspector]
    public int currentLevelRetries;

    public AchievementsEventsReceiver achievementsEventsReceiver;

    protected override void Awake()
    {
        base.Awake();

        // Time scale is forced back to normal on each level load, whatever value the previous
        // scene left.
        Time.timeScale = 1;

        achievementsEventsReceiver = this.GetComponent<AchievementsEventsReceiver>();

        List<Player> allPlayersCandidates = new List<Player>();
        foreach(Player player in UnityEngine.Object.FindObjectsOfType(typeof(Player)) as Player[]) {
            // Only objects whose scene name matches the active scene are kept, so objects from
            // other loaded scenes are left out.
            if (player.gameObject.scene.name == SceneManager.GetActiveScene().name) {
                allPlayersCandidates.Add(player);
            }
        }
        allPlayers = allPlayersCandidates.ToArray();

        List<Enemy> allEnemiesCandidates = new List<Enemy>();
        foreach (Enemy enemy in UnityEngine.Object.FindObjectsOfType(typeof(Enemy)) as Enemy[])
        {
            if (enemy.gameObject.scene.name == SceneManager.GetActiveScene().name)
            {
                allEnemiesCandidates.Add(enemy);
            }
        }
        allEnemies = allEnemiesCandidates.ToArray();

        string playerName;
        // An empty autoEnablePlayerName falls back to the level's default; if both are empty, no
        // player is enabled here.
        if (autoEnablePlayerName.Length > 0) {
            playerName = autoEnablePlayerName;
        } else {
            playerName = currentLevel.defaultPlayerName;
        }

        if (playerName.Length > 0)
        {
            EnablePlayer(playerName, autoEnablePlayerTime);
        }
        gameOverManager.Inactive();

        GameManager.Instance.currentLevel = currentLevel.levelNumber;
        GameManager.Instance.PersistGameUserConfig();

        //Currents level retries
        if (GameManager.Instance.volatileIntRegistry.ContainsKey("currentLevel") && 
                GameManager.Instance.volatileIntRegistry["currentLevel"] == currentLevel.levelNumber) {
                //aumentar
                GameManager.Instance.volatileIntRegistry["currentLevelRetries"] = GameManager.Instance.volatileIntRegistry["currentLevelRetries"] + 1;
                // Retries count repeat loads of the same level. Loading level 3 fresh stores
                // currentLevel 3 and this field's retries, 0 by default; reloading level 3 finds
                // the match, raises the stored count to 1 and copies it here.
                this.currentLevelRetries = GameManager.Instance.volatileIntRegistry["currentLevelRetries"];
        } else {
                //comenzar
                GameManager.Instance.volatileIntRegistry["currentLevel"] = currentLevel.levelNumber;
                // Moving to a different level restarts the count from this field's value.
                GameManager.Instance.volatileIntRegistry["currentLevelRetries"] = currentLevelRetries;
        }

        // Displayed dialogues are cleared when they were recorded for another level.
        if (GameManager.Instance.displayedDialogues.GetLevel() != currentLevel.levelNumber) {
            GameManager.Instance.displayedDialogues.Reset();
        }

        // Both branches send the same level-start event. Without a ready API the user fields are
        // sent as false, empty or zero, and no stat is posted.
        if (GameManager.Instance.IsLechuckApiReady())
        {
            // Analytics
            string uid = "level-start";

            Dictionary<string, object> d = new Dictionary<string, object>();
            d.Add("lechuck", true);
            d.Add("internal", GameManager.Instance.lechuck.api.apiInfo.isInternal);
            d.Add("guest", GameManager.Instance.lechuck.api.currentUser.isGuest);
            d.Add("user", GameManager.Instance.lechuck.api.currentUser.uid);
            d.Add("userLevel", GameManager.Instance.lechuck.api.currentUser.level);
            d.Add("level", GameManager.Instance.currentLevel);

            Analytics.CustomEvent(uid, d);

            // Posts the level-start stat with the level number; the reply is ignored.
            GameManager.Instance.lechuck.api.putStat((StatPut put) =>
            {
            }, GameManager.Instance.statLevelStart, GameManager.Instance.currentLevel, true);
        } else {
            // Analytics
            string uid = "level-start";

            Dictionary<string, object> d = new Dictionary<string, object>();
            d.Add("lechuck", false);
            d.Add("internal", false);
            d.Add("guest", false);
            d.Add("user", string.Empty);
            d.Add("userLevel", 0);
            d.Add("level", GameManager.Instance.currentLevel);

            Analytics.CustomEvent(uid, d);
        }
    }

    public override void Start() {
        base.Start();
    }

    public void DisableActivePlayer()
    {
        if (activePlayer != null)
        {
            log("Player " + activePlayer.name + " disabled");
            activePlayer.SetUserMove(false);
            AudioListener al = activePlayer.GetComponent<AudioListener>();
            if (al != null) {
                al.enabled = false;
            }
            gamePlayUIManager.Hide();
            // The camera's listener takes over whenever the player's listener is turned off, so
            // sound keeps coming from the camera between players.
            this.mainCamera.GetComponent<AudioListener>().enabled = true;

            this.activePlayer = null;
        }
    }

    public void EnablePlayer(Player player)
    {
        EnablePlayer(player.gameObject.name);
    }

    public void EnablePlayer(string playerName)
    {
        EnablePlayer(playerName, 0);
    }

    public void EnablePlayer(Player player, float waitTime = 0)
    {
        EnablePlayer(player.gameObject.name, waitTime);
    }

    public void EnablePlayer(string playerName, float waitTime = 0)
    {
        log("Enabling Player " + playerName + " in " + waitTime + " seconds...");
        // A wait of exactly zero switches in this frame; any other value goes through the
        // coroutine.
        if (waitTime == 0) {
            DoEnablePlayer(playerName);
        } else {
            StartCoroutine(EnablePlayerCoroutine(playerName, waitTime));
        }
    }

    public Player GetPlayer(string playerName)
    {
        if (allPlayers != null)
        {
            foreach (Player player in allPlayers)
            {
                if (player.gameObject.name == playerName)
                {
                    return player;
                }
            }
        }
        return null;
    }

    IEnumerator EnablePlayerCoroutine(string playerName, float waitTime) {
        if (waitTime > 0)
        {
            // A real-time wait still elapses when Time.timeScale is 0, for example during a pause;
            // a negative wait goes straight to the switch.
            yield return new WaitForSecondsRealtime(waitTime);
        }
        DoEnablePlayer(playerName);
    }

    private void DoEnablePlayer(string playerName)
    {
        // The current player is released first, so after a failed lookup no player is under user
        // control.
        DisableActivePlayer();

        if(allPlayers != null) {
            this.activePlayer = GetPlayer(playerName);
        }
        
        // A player that is found but dead or inactive still stays in activePlayer, without user
        // movement, camera target or UI.
        if (this.activePlayer != null && this.activePlayer.gameObject.activeInHierarchy)
        {
            if (this.activePlayer.status != Player.Status.dead)
            {
                log("Player " + playerName + " enabled");
                this.activePlayer.SetUserMove(true);
                AudioListener al = this.activePlayer.GetComponent<AudioListener>();
                if (al != null) {
                    al.enabled = true;
                }
                this.mainCamera.GetComponent<AudioListener>().enabled = false;

                mainCamera.SetTarget(this.activePlayer.gameObject);

                gamePlayUIManager.Display();
            }
            else
            {
                logWarning("PLAYER " + playerName + " is dead");
            }
        }
        else
        {
            logWarning("PLAYER " + playerName + " not found or not active");
        }

        // Runs whatever the outcome; returns at once when no player of that name was found.
        CheckAllPlayersForLeaderByProximity();
    }

    /// <summary>
    /// Greedy nearest-first walk from the active player: each pass picks the closest player not yet
    /// visited and calls CheckLeaderConnection on it. With the active player at x 0 and others at
    /// 5, 2 and 9, the calls go to 2, then 5, then 9. The loop stops once every player has been
    /// visited or after 20 passes.
    /// </summary>
    private void CheckAllPlayersForLeaderByProximity()
    {
        if (this.activePlayer == null)
            return;
            
        List<Player> playersAlreadyCheked = new List<Player>();
        playersAlreadyCheked.Add(this.activePlayer);

        for(int i = 0; (playersAlreadyCheked.Count < this.allPlayers.Length && i < 20); i++) {
            float smallestDistance = float.PositiveInfinity;
            Player playerCandidate = null;

            foreach (Player player in this.allPlayers)
            {
                if (!playersAlreadyCheked.Contains(player))
                {
                    float distance =
                        Vector3.Distance(this.activePlayer.gameObject.transform.position, player.gameObject.transform.position);

                    // Because the comparison is <=, a tie goes to the player that comes later in
                    // allPlayers.
                    if (distance <= smallestDistance) {
                        smallestDistance = distance;
                        playerCandidate = player;
                    }
                }
            }

            if (playerCandidate != null) {
                playerCandidate.CheckLeaderConnection();
                playersAlreadyCheked.Add(playerCandidate);
            }
        }
    }

    public void OnCharacterHealthKill(Character character)
    {
        // Only player deaths end the game; other characters dying are ignored here.
        if (character.isPlayer())
        {
            log("Character kill " + character.uid + " / Reason: " + character.lastHealthDecrement.type);
            gameOverManager.GameOver(character);
        }
    }

    void Update()
    {
        // The P key toggles pause from anywhere in the level.
        if (Input.GetKeyDown("p"))
        {
            pauseManager.Toggle();
        }
    }

    public void UnlockAchievementInGame(AchievementItem achievementItem)
    {
        GameManager.Instance.achievementsManager.UnlockAchievementWithoutCheck(achievementItem);
    }

    public void Log(string msg)
    {
        UnityEngine.Debug.Log(msg);
    }
    
    public void AddPlayer(Player player)
    {
        // Players from another scene and inactive players are ignored; allPlayers is never null
        // after Awake, which builds it with ToArray.
        if (player.gameObject.scene.name == SceneManager.GetActiveScene().name && player.gameObject.activeInHierarchy)
        {
            // Array.Resize copies the players into an array one slot longer, and the new player
            // goes into the last slot.
            System.Array.Resize(ref allPlayers, allPlayers.Length + 1);
            allPlayers[allPlayers.Length - 1] = player;
        }
    }
}
