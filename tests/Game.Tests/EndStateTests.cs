/*
 * Drives scenes through EngineHost to check how play ends or halts: achievement notifications,
 * game over, pause, level completion and game completion. The achievement tests reset the host and
 * build the GameManager themselves. The rest build a level with the statically imported helpers
 * (Play, Row, Hero, Foe) and usually wait with RunUntil until the party is ready. They then
 * trigger an end state and assert on the panel, Time.timeScale, PlayerPrefs and the scene that
 * loads next.
 */
using UnityEngine;
using DG.Tweening;
using Xunit;
using UnityEngine.Events;
using UnityEngine.SceneManagement;
using static FirstScene;
using static LevelKit;

// Jobs 15 (game over), 29 (pause), 30 (level completed), 31 (game completed), 32 (notifications).
public class EndStateTests
{
	/// <summary>
	/// Builds an achievement whose icon sprite is named uid plus "-icon" and whose title reads
	/// "Logro uid" in Spanish and "Achievement uid" in English. A test can then tell from the
	/// notification's sprite and text which one was shown; for uid first that is first-icon and
	/// Logro first.
	/// </summary>
	static AchievementItem Achievement(string uid, int level)
	{
		AchievementItem item = new AchievementItem();
		item.uid = uid;
		item.levelToAchieve = level;
		item.iconCompleted = new Sprite { name = uid + "-icon" };
		item.title = new[] { Sentence(Dialogue.Locale.es, "Logro " + uid), Sentence(Dialogue.Locale.en, "Achievement " + uid) };
		return item;
	}

	// The scene's paused tweens: the panel slides in to y 0 and out to y 100, at once.
	static Transform PlaceNotificationTweens(NotificationsManager notifications)
	{
		Transform panel = notifications.panelAchievements.transform;
		panel.DOLocalMoveY(100f, 0f).SetId("hideAchNotif");
		DOTween.Rewind("hideAchNotif");
		// Both tweens are rewound, which leaves them paused at their start, and the panel is put
		// at y 100 between them so the test begins with it hidden.
		panel.localPosition = new Vector3(0f, 100f, 0f);
		panel.DOLocalMoveY(0f, 0f).SetId("showAchNotif");
		DOTween.Rewind("showAchNotif");
		return panel;
	}

	[Fact]
	public void UnlockedAchievementIsNotifiedOnceAndHidesAfterThreeAndAHalfUnscaledSeconds()
	{
		EngineHost.Reset(FirstScene.name);
		GameManager gameManager = BuildGameManager();
		gameManager.achievementsManager.availableAchievements = new[] { Achievement("first", 1) };
		EngineHost.Frame();
		gameManager.locale = Dialogue.Locale.es;
		NotificationsManager notifications = gameManager.notificationsManager;
		Transform panel = PlaceNotificationTweens(notifications);
		// With timeScale 0 scaled time stands still, so the panel can only hide on time if the
		// delay counts unscaled seconds.
		Time.timeScale = 0f;

		gameManager.achievementsManager.UnlockAchievementAndNotify("first");
		EngineHost.Frame();
		Assert.Equal(0f, panel.localPosition.y);
		Assert.Equal("first-icon", notifications.achievementIcon.sprite.name);
		Assert.Equal("Logro first", notifications.achievementTitle.text);

		// 3.4 s in, the panel is still shown; 0.2 s more passes 3.5 s and it is back at 100.
		EngineHost.Run(3.4f);
		Assert.Equal(0f, panel.localPosition.y);
		EngineHost.Run(0.2f);
		Assert.Equal(100f, panel.localPosition.y);

		// Unlocking the same uid again must not replay the show tween, so the panel stays at 100.
		gameManager.achievementsManager.UnlockAchievementAndNotify("first");
		EngineHost.Frame();
		Assert.Equal(100f, panel.localPosition.y);
	}

	[Fact]
	public void AnUnlockedAchievementStaysUnlockedNextSessionAndAnUnknownUidShowsNothing()
	{
		EngineHost.Reset(FirstScene.name);
		GameManager first = BuildGameManager();
		first.achievementsManager.availableAchievements = new[] { Achievement("first", 1) };
		EngineHost.Frame();
		first.achievementsManager.UnlockAchievementAndNotify("unknown");
		Assert.Null(first.notificationsManager.achievementIcon.sprite);
		first.achievementsManager.UnlockAchievementAndNotify("first");
		// Destroying this GameManager and building a second one stands for a new session; the
		// unlock has to outlive the destroyed object.
		Object.Destroy(first.gameObject);
		EngineHost.Frame();

		GameManager second = BuildGameManager();
		second.achievementsManager.availableAchievements = new[] { Achievement("first", 1) };
		EngineHost.Frame();
		second.achievementsManager.UnlockAchievementAndNotify("first");
		Assert.Null(second.notificationsManager.achievementIcon.sprite);
	}

	/// <summary>
	/// Pairs a decrement type with its Spanish and English reason; the entry whose type matches the
	/// death is expected to supply the reason text.
	/// </summary>
	static DeathType Death(Character.HealthDecrementType type, string es, string en)
	{
		return new DeathType { deathType = type, localizedDeadReasons = new[] { Sentence(Dialogue.Locale.es, es), Sentence(Dialogue.Locale.en, en) } };
	}

	[Fact]
	public void AHeroKilledByAnEnemyShowsGameOverWithItsReasonAndRetryReloadsTheLevelCountingARetry()
	{
		GroundTile[] row = null;
		Enemy ghost = null;
		GameScenePlayLevelManager level = Play(() =>
		{
			// The hero starts on row[0] and the ghost on row[3], apart, so game over cannot happen
			// until Place moves the ghost onto the hero's tile.
			row = Row(0, 3);
			Hero("PlayerLeo", row[0]);
			CharacterRole hunter = Role("Ghost");
			// One point of damage of type enemy, the type of the second deathTypes entry, whose
			// Spanish reason is checked below.
			hunter.damageAmount = 1;
			hunter.damageType = Character.HealthDecrementType.enemy;
			ghost = Foe("Ghost", row[3], hunter);
		}, setup: m => m.gameOverManager.deathTypes = new[] {
			Death(Character.HealthDecrementType.timeLost, "Te quedaste atrás", "Left behind"),
			Death(Character.HealthDecrementType.enemy, "Te atrapó un fantasma", "A ghost caught you") });
		GameManager.Instance.locale = Dialogue.Locale.es;
		GameOverManager gameOver = level.gameOverManager;
		Assert.True(RunUntil(() => level.activePlayer != null, 1f));
		Assert.False(gameOver.IsActive());

		Place(ghost, row[0]);
		Run(0.1f);
		Assert.True(gameOver.IsActive());
		Assert.Equal(0f, Time.timeScale);
		Assert.False(level.gamePlayUIManager.graphicsObject.activeSelf);
		Assert.Equal("Leo-dead", gameOver.playerAvatar.sprite.name);
		// The reason comes from the enemy entry in the Spanish locale set above, not from the
		// timeLost entry listed first.
		Assert.Equal("Te atrapó un fantasma", gameOver.textReason.text);

		gameOver.Retry();
		// Retry reloads the level, so the statically imported manager becomes a new instance;
		// comparing it with the old one detects the reload.
		Assert.True(RunUntil(() => manager != level, 5f));
		Assert.Equal("Level01", SceneManager.GetActiveScene().name);
		Assert.Equal(1, manager.currentLevelRetries);
		Assert.False(manager.gameOverManager.IsActive());
		Assert.Equal(1f, Time.timeScale);
	}

	internal static string Scene()
	{
		return SceneManager.GetActiveScene().name;
	}

	/// <summary>
	/// Replaces GameManager's themes with one of this name, backed by a new child AudioSource, and
	/// starts it, so a test can see whether an end state stopped the music.
	/// </summary>
	static AudioSource PlayingTheme(string name)
	{
		AudioSource theme = Child<AudioSource>(GameManager.Instance.gameObject, name);
		GameManager.Instance.audioManager.themes = new[] { new AudioManager.NamedAudio { name = name, audioSource = theme } };
		GameManager.Instance.audioManager.PlayTheme(name);
		return theme;
	}

	[Fact]
	public void PPausesWithTheOverlayAndSoundMutedPAgainResumesAndMenuLoadsTheMap()
	{
		GameScenePlayLevelManager level = Play(() =>
		{
			GroundTile[] row = Row(0, 1);
			Hero("PlayerLeo", row[0]);
			Hero("PlayerAmy", row[1]);
		}, 7);
		AudioSource theme = PlayingTheme("woods");
		PauseManager pause = level.pauseManager;
		Assert.True(RunUntil(() => level.activePlayer != null, 1f));

		// The p key pauses: time stops, the overlay replaces the gameplay UI and the theme stops.
		// With two heroes the left and right portraits show and the centre one does not. The
		// second p undoes it all.
		EngineHost.PressKey("p");
		Run(0.1f);
		Assert.Equal(0f, Time.timeScale);
		Assert.True(pause.graphicsObject.activeSelf);
		Assert.False(level.gamePlayUIManager.graphicsObject.activeSelf);
		Assert.False(theme.isPlaying);
		Assert.Equal("Level 07", pause.textLevel.text);
		Assert.True(pause.playerLeft.enabled && pause.playerRight.enabled && !pause.playerCenter.enabled);

		EngineHost.PressKey("p");
		Run(0.1f);
		Assert.Equal(1f, Time.timeScale);
		Assert.False(pause.graphicsObject.activeSelf);
		Assert.True(level.gamePlayUIManager.graphicsObject.activeSelf);
		Assert.True(theme.isPlaying);

		pause.Pause();
		pause.Menu();
		Assert.True(RunUntil(() => Scene() == "LevelSelector", 5f));
	}

	// The tile's listener: a player entering it fires the action.
	internal static void OnPlayerEnter(GroundTile tile, UnityAction<TileEvent> action)
	{
		TileEventListener.TileEventTriggerCheck check = new TileEventListener.TileEventTriggerCheck {
			filterCondition = new TileEventListener.TileEventFilter(), triggerWithTileParam = new TileEventListener.TriggerWithTileParam() };
		check.filterCondition.playerConditions.mustBePlayer = TileEventListener.BoolFilter.yes;
		check.filterCondition.playerConditions.status = Player.Status.none;
		check.triggerWithTileParam.AddListener(action);
		tile.gameObject.AddComponent<TileEventListener>().autoTriggers = new[] { check };
	}

	[Fact]
	public void ThePartyOnTheExitTileCompletesTheLevelSavesProgressUnlocksItsAchievementAndNextLoadsTheNextLevel()
	{
		Player amy = null;
		GameScenePlayLevelManager level = Play(() =>
		{
			GroundTile[] row = Row(0, 3);
			Hero("PlayerLeo", row[1]);
			amy = Hero("PlayerAmy", row[0]);
			// The exit tile's listener calls TriggerLevelCompleted on a LevelCompletedTrigger
			// added to that same tile.
			OnPlayerEnter(row[3], row[3].gameObject.AddComponent<LevelCompletedTrigger>().TriggerLevelCompleted);
		}, 7);
		// Two achievements, for levels 6 and 7; finishing level 7 is expected to notify seven.
		GameManager.Instance.achievementsManager.availableAchievements = new[] { Achievement("six", 6), Achievement("seven", 7) };
		CompleteLevelManager complete = level.completeLevelManager;
		Assert.True(RunUntil(() => amy.status == Player.Status.followingLeader, 3f));

		// Holding the axis at 1 walks the party right until the exit tile fires; the axis is
		// released at once so nothing moves during the checks.
		EngineHost.SetAxis("Horizontal", 1);
		Assert.True(RunUntil(() => complete.IsActive(), 5f));
		EngineHost.SetAxis("Horizontal", 0);
		Assert.True(complete.levelCompletedObject.activeSelf);
		Assert.Equal(0f, Time.timeScale);
		Assert.False(level.gamePlayUIManager.graphicsObject.activeSelf);
		Assert.Equal("Level 07", complete.textLevel.text);
		// Completing level 7 raises bestLevel to 8, in GameManager and in PlayerPrefs.
		Assert.Equal(8, GameManager.Instance.bestLevel);
		Assert.Equal(8, PlayerPrefs.GetInt("bestLevel"));
		Assert.Equal("seven-icon", GameManager.Instance.notificationsManager.achievementIcon.sprite.name);

		complete.PlayNextLevel();
		Assert.True(RunUntil(() => Scene() == "Level08", 5f));
	}

	[Fact]
	public void TheGameCompletedScreenShowsMarksTheLevelCompletedAndGoForwardLoadsTheCredits()
	{
		LevelCompletedTrigger trigger = null;
		GameScenePlayLevelManager level = Play(() =>
		{
			Hero("PlayerSam", Tile(0, 0));
			// The Ending trigger sits on a bare GameObject tied to no tile, so the test calls
			// TriggerGameCompleted on it directly.
			trigger = new GameObject("Ending").AddComponent<LevelCompletedTrigger>();
		}, 25, "PlayerSam");
		AudioSource theme = PlayingTheme("theme_low");
		GameCompletedManager completed = level.gameCompletedManager;

		trigger.TriggerGameCompleted();
		Assert.True(RunUntil(() => completed.IsActive(), 3f));
		Assert.Equal(0f, Time.timeScale);
		Assert.False(level.gamePlayUIManager.graphicsObject.activeSelf);
		Assert.Equal("game-completed", completed.title.sprite.name);
		Assert.False(theme.isPlaying);
		// As with a level, finishing level 25 stores bestLevel 26, one past it, and the theme has
		// stopped.
		Assert.Equal(26, PlayerPrefs.GetInt("bestLevel"));

		completed.GoForward();
		Assert.True(RunUntil(() => Scene() == "Credits", 5f));
	}

	[Fact]
	public void PauseIsRefusedOverADialogueGameOverOrLevelCompletedAndRetryReloadsCountingARetry()
	{
		GameScenePlayLevelManager level = Play(() => Hero("PlayerLeo", Tile(0, 0)));
		Assert.True(RunUntil(() => level.activePlayer != null, 1f));
		PauseManager pause = level.pauseManager;
		DialogueTrigger talk = new GameObject("Talk").AddComponent<DialogueTrigger>();
		talk.dialogue = new Dialogue { lines = new[] { new Dialogue.Line { roleUid = "player", localizedSentences = new Dialogue.LocalizedSentence[0] } } };
		Run(0.1f);

		talk.TriggerStartDialogue(new TileEvent(null, TileEvent.Type.enter, null, level.activePlayer.gameObject));
		// Pause is refused in three cases in turn: during the dialogue, with the level completed
		// panel shown, and after a lost-time death opens game over.
		pause.Toggle();
		Assert.False(pause.graphicsObject.activeSelf);
		level.dialogueManager.SkipDialogue();
		level.completeLevelManager.graphicsObject.SetActive(true);
		pause.Toggle();
		Assert.False(pause.graphicsObject.activeSelf);
		level.completeLevelManager.graphicsObject.SetActive(false);
		level.activePlayer.HealthDecrementByLostTime();
		pause.Toggle();
		Assert.False(pause.graphicsObject.activeSelf);

		// Only once the game over panel is hidden by hand does Toggle open the pause panel; Retry
		// from there reloads and counts one retry.
		level.gameOverManager.graphicsObject.SetActive(false);
		pause.Toggle();
		Assert.True(pause.graphicsObject.activeSelf);
		pause.Retry();
		Assert.True(RunUntil(() => manager != level, 5f));
		Assert.Equal(1, manager.currentLevelRetries);
	}

	[Fact]
	public void AnEnemyDeathShowsNoGameOverADeathWithoutItsTypeShowsNoReasonAndMenuLoadsTheMap()
	{
		Enemy ghost = null;
		GameScenePlayLevelManager level = Play(() =>
		{
			GroundTile[] row = Row(0, 2);
			Hero("PlayerLeo", row[0]);
			ghost = Foe("Ghost", row[2]);
		}, setup: m => m.gameOverManager.deathTypes = new[] { Death(Character.HealthDecrementType.enemy, "Fantasma", "Ghost") });
		Assert.True(RunUntil(() => level.activePlayer != null, 1f));
		GameOverManager gameOver = level.gameOverManager;
		// Presetting the reason to old lets the later check prove it was cleared, not just never
		// set.
		gameOver.textReason.text = "old";

		ghost.myCharacter.HealthKill();
		Run(0.1f);
		Assert.False(gameOver.IsActive());
		level.activePlayer.HealthDecrementByLostTime();
		Assert.True(gameOver.IsActive());
		// deathTypes holds only an enemy entry, so the lost-time death finds no reason and the
		// text is empty.
		Assert.Equal(string.Empty, gameOver.textReason.text);

		gameOver.Menu();
		Assert.True(RunUntil(() => Scene() == "LevelSelector", 5f));
	}
}
