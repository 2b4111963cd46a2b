/*
 * Covers the EventNode invoker, dialogue triggers and the dialogue manager, and the scripted
 * cut-scenes for the intro and levels 23 and 25. Each scene is built in code through the
 * FirstScene and LevelKit helpers, then driven by simulated axes and space key-ups until a
 * condition holds or time runs out. Line, Talk and Zone assemble dialogue data and cut-scene
 * zones. ReadUntil advances whatever dialogue is open. The assertions check pausing through
 * timeScale, HUD visibility, control passing between players, and the PlayerPrefs written at the
 * end.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;
using static FirstScene;
using static LevelKit;

// Jobs 25 (dialogues), 26-28 (cut-scenes) and the EventNode invoker.
public class NarrativeTests
{
	/// <summary>
	/// The type is passed as a full .NET type name such as "System.Int32", and the value as text.
	/// </summary>
	static MethodArgument Argument(string type, string value)
	{
		return new MethodArgument { type = type, value = value };
	}

	[Fact]
	public void EventNodeCallsTheNamedMethodOnceAndFiresTheTweenerEventWithItsUid()
	{
		EngineHost.Reset(FirstScene.name);
		GameManager gameManager = BuildGameManager();
		AudioSource theme = Child<AudioSource>(gameManager.gameObject, "ThemeLow");
		gameManager.audioManager.themes = new[] { new AudioManager.NamedAudio { name = "theme_low", audioSource = theme } };
		EngineHost.Frame();

		// Names AudioManager.PlayThemeInChannel with the arguments "theme_low" and 0, the theme
		// registered on the line above.
		EventNode node = new EventNode { method = "PlayThemeInChannel", SerializedType = typeof(AudioManager),
			arguments = new List<MethodArgument> { Argument("System.String", "theme_low"), Argument("System.Int32", "0") } };
		node.Invoke(gameManager.gameObject);
		Assert.True(theme.isPlaying);
		theme.Stop();
		// The theme was stopped by hand, so it stays silent only if this second Invoke does not
		// call the method again.
		node.Invoke(gameManager.gameObject);
		Assert.False(theme.isPlaying);

		Tweener tweener = gameManager.gameObject.AddComponent<Tweener>();
		int opened = 0, closed = 0, nodeEvents = 0;
		// "close" is listed first, so an event looked up by position instead of by uid would raise
		// closed instead of opened.
		tweener.unityEvents.Add(new Tweener.NamedUnityEvent { uid = "close" });
		tweener.unityEvents.Add(new Tweener.NamedUnityEvent { uid = "open" });
		tweener.unityEvents[0].unityEvent.AddListener(() => closed++);
		tweener.unityEvents[1].unityEvent.AddListener(() => opened++);
		EventNode eventNode = new EventNode { isUnityEvent = true, unityEventUid = "open" };
		eventNode.unityEvents.AddListener(() => nodeEvents++);
		eventNode.Invoke(gameManager.gameObject);
		eventNode.Invoke(gameManager.gameObject);
		// Two invokes give one call each to the node's own listeners and to "open", and none to
		// "close".
		Assert.Equal((1, 1, 0), (nodeEvents, opened, closed));
	}

	/// <summary>
	/// Sentences are given in es-then-en order. Each line gets an empty completion trigger so tests
	/// can add listeners to it.
	/// </summary>
	static Dialogue.Line Line(string roleUid, string es, string en)
	{
		return new Dialogue.Line { roleUid = roleUid, localizedSentences = new[] { Sentence(Dialogue.Locale.es, es), Sentence(Dialogue.Locale.en, en) },
			onCompleteTrigger = new Dialogue.TriggerWithTileParam() };
	}

	// A dialogue trigger object named as in the scene, with its lines.
	static DialogueTrigger Talk(string name, params Dialogue.Line[] lines)
	{
		// The object name matters: the retry test finds triggers again by name after Reload.
		DialogueTrigger trigger = new GameObject(name).AddComponent<DialogueTrigger>();
		trigger.dialogue = new Dialogue { lines = lines, onCompleteTrigger = new Dialogue.TriggerWithTileParam() };
		return trigger;
	}

	static void TypeAll(DialogueManager dialogues, string text)
	{
		// Text is typed out over frames, so this waits up to 2 seconds for the full string to
		// appear.
		Assert.True(EngineHost.RunUntil(() => dialogues.dialogueText.text == text, 2f));
	}

	[Fact]
	public void ASignShowsItsLinesOneByOneWhileTheGamePausesAndEndsWithItsCallbackOnlyOnce()
	{
		GroundTile[] row = null;
		DialogueTrigger sign = null;
		GameScenePlayLevelManager level = Play(() =>
		{
			row = Row(0, 2);
			Hero("PlayerLeo", row[0]);
			// The test expects "$player_name" to show as "Leo" when the hero is PlayerLeo.
			sign = Talk("Sign", Line("player", "Soy $player_name", "I am $player_name"), Line("player1", "Adelante", "Go on"));
			EndStateTests.OnPlayerEnter(row[1], sign.TriggerStartDialogue);
		});
		DialogueManager dialogues = level.dialogueManager;
		int ended = 0;
		sign.dialogue.onCompleteTrigger.AddListener(e => ended++);
		Assert.True(RunUntil(() => level.activePlayer != null, 1f));

		// Holding right walks Leo from row[0] onto row[1], which starts the sign's dialogue.
		EngineHost.SetAxis("Horizontal", 1);
		Assert.True(RunUntil(() => dialogues.IsDialogueEnabled(), 3f));
		EngineHost.SetAxis("Horizontal", 0);
		// While a dialogue is shown, time is paused and the gameplay HUD is hidden.
		Assert.Equal(0f, Time.timeScale);
		Assert.False(level.gamePlayUIManager.graphicsObject.activeSelf);
		TypeAll(dialogues, "I am Leo");
		Assert.Equal("Leo-avatar", dialogues.speakerIcon.sprite.name);

		// A space key-up moves to the second line. One frame later the line is still typing, so
		// its text is not yet complete.
		EngineHost.KeyUp(KeyCode.Space);
		EngineHost.Frame();
		Assert.NotEqual("Go on", dialogues.dialogueText.text);
		TypeAll(dialogues, "Go on");
		Assert.Equal(0, ended);
		// Advancing past the last line closes the canvas, restores timeScale to 1, shows the HUD
		// and fires the completion callback exactly once.
		dialogues.DisplayNextSentence();
		Assert.False(dialogues.dialogCanvas.activeSelf);
		Assert.Equal(1f, Time.timeScale);
		Assert.True(level.gamePlayUIManager.graphicsObject.activeSelf);
		Assert.Equal(1, ended);

		// Walking off and back onto row[1] must not reopen the sign, because its dialogue does not
		// allow repetition.
		MovementHandler leo = level.activePlayer.myMovementScript;
		EngineHost.SetAxis("Horizontal", -1);
		Assert.True(RunUntil(() => leo.groundTile == row[0], 3f));
		EngineHost.SetAxis("Horizontal", 1);
		Assert.True(RunUntil(() => leo.groundTile == row[1], 3f));
		EngineHost.SetAxis("Horizontal", 0);
		Run(0.5f);
		Assert.False(dialogues.IsDialogueEnabled());
	}

	// Key-ups through every dialogue shown until done().
	static bool ReadUntil(DialogueManager dialogues, System.Func<bool> done, float maxSeconds)
	{
		// Only frames with a dialogue shown advance the counter. A key-up is sent on the first,
		// third, fifth and later such frames, so there is always a frame between presses.
		int frame = 0;
		return RunUntil(() =>
		{
			if (dialogues.IsDialogueEnabled() && frame++ % 2 == 0) EngineHost.KeyUp(KeyCode.Space);
			return done();
		}, maxSeconds);
	}

	/// <summary>
	/// Each of the talks triggers holds one line. The others become otherGameObjects in the given
	/// order, and the tests read that array by index.
	/// </summary>
	static GameScenePlayLevelCutscene.CutsceneZone Zone(string name, Character player, int talks, params GameObject[] others)
	{
		GameScenePlayLevelCutscene.CutsceneZone zone = new GameScenePlayLevelCutscene.CutsceneZone {
			gameObject = new GameObject(name), charPlayer = player, otherGameObjects = others, dialogues = new DialogueTrigger[talks] };
		for (int i = 0; i < talks; i++) zone.dialogues[i] = Talk(name + "Talk" + i, Line("character", "...", "..."));
		return zone;
	}

	[Fact]
	public void Level23ButtonHandsControlToSamAndSendsAmyAndLeoToThePads()
	{
		Player leo = null, amy = null, sam = null;
		GroundTile[] pads = null;
		CutSceneLevel23 cut = null;
		GameScenePlayLevelManager level = Play(() =>
		{
			GroundTile[] row = Row(0, 2);
			pads = Row(1, 2, 1);
			sam = Hero("PlayerSam", row[0]);
			leo = Hero("PlayerLeo", row[1]);
			amy = Hero("PlayerAmy", row[2]);
			cut = new GameObject("CutScene").AddComponent<CutSceneLevel23>();
			// The pads are listed with pads[1] first. The test later expects Amy on pads[1] and
			// Leo on pads[0].
			cut.Zone2 = Zone("Zone2", null, 1, pads[1].gameObject, pads[0].gameObject);
		}, 23);
		Assert.True(RunUntil(() => level.activePlayer == leo, 1f));

		// The first call opens a dialogue. Reading it through hands control to Sam and puts Amy
		// and Leo under automatic movement toward the pads.
		cut.TriggerSamButtonEnigmaOn();
		Assert.True(level.dialogueManager.IsDialogueEnabled());
		Assert.True(ReadUntil(level.dialogueManager, () => level.activePlayer == sam, 3f));
		Assert.Equal((Player.Status.auto, Player.Status.auto), (amy.status, leo.status));
		Assert.True(RunUntil(() => amy.myMovementScript.groundTile == pads[1] && leo.myMovementScript.groundTile == pads[0], 5f));

		// Calling On again and then Off leaves Amy and Leo waiting.
		cut.TriggerSamButtonEnigmaOn();
		cut.TriggerSamButtonEnigmaOff();
		Assert.Equal((Player.Status.waiting, Player.Status.waiting), (amy.status, leo.status));
	}

	/// <summary>
	/// Builds the intro scene. The intro component is created inside the builder lambda, so it is
	/// found again by type after Play returns.
	/// </summary>
	static CutSceneIntro Intro()
	{
		Play(() =>
		{
			GroundTile[] row = Row(0, 2);
			GameObject Animated(string name) => Child<Animator>(new GameObject(name), "Animator").gameObject;
			Character Actor(string name, GroundTile tile) => Hero(name, tile).GetComponent<Character>();
			var videoClub = Zone("VideoClub", null, 1, new GameObject("Shop"), Animated("Camera"));
			var viewGame = Zone("ViewGame", null, 1, new GameObject("Screen"));
			// ComputerAtHome gets two dialogue triggers and NecromancerLamp gets three. The intro
			// test checks that the lamp's third one completes.
			var computer = Zone("ComputerAtHome", null, 2, new GameObject("Computer"));
			computer.gameObject.AddComponent<Animator>();
			var woods = Zone("SamWoods", Actor("PlayerSam", row[0]), 1, new GameObject("Woods"));
			var cliff = Zone("LeoCliff", Actor("PlayerLeo", row[1]), 1, new GameObject("Cliff"));
			var cemetery = Zone("AmyCemetery", Actor("PlayerAmy", row[2]), 1, new GameObject("Cemetery"));
			var lamp = Zone("NecromancerLamp", null, 3, new GameObject("Lamp"));
			lamp.gameObject.AddComponent<Animator>();
			lamp.charEnemy = new GameObject("Necromancer").AddComponent<Character>();
			// Made after its zones, so the dialogue triggers have started when the intro starts.
			CutSceneIntro intro = new GameObject("CutSceneIntro").AddComponent<CutSceneIntro>();
			intro.graphics = Child(intro.gameObject, "Graphics");
			(intro.ZoneVideoClub, intro.ZoneViewGame, intro.ZoneComputerAtHome) = (videoClub, viewGame, computer);
			(intro.ZoneSamWoods, intro.ZoneLeoCliff, intro.ZoneAmyCemetery, intro.NecromancerLamp) = (woods, cliff, cemetery, lamp);
		}, 0, string.Empty);
		return (CutSceneIntro)Object.FindObjectsOfType(typeof(CutSceneIntro))[0];
	}

	[Fact]
	public void TheIntroPlaysThroughItsDialoguesToTheMainMenuAndStoresThatItWasViewed()
	{
		CutSceneIntro intro = Intro();
		// The gameplay HUD stays hidden while the intro plays.
		Assert.False(manager.gamePlayUIManager.graphicsObject.activeSelf);
		// Reading until Amy becomes the active player also requires Leo's cliff dialogue to have
		// completed on the way.
		Assert.True(ReadUntil(manager.dialogueManager, () => manager.activePlayer != null && manager.activePlayer.name == "PlayerAmy", 60f));
		Assert.True(intro.ZoneLeoCliff.dialogues[0].dialogue.completed);
		// Reading on reaches MainMenu, stores viewedIntro as 1 and completes the last lamp
		// dialogue.
		Assert.True(ReadUntil(manager.dialogueManager, () => SceneManager.GetActiveScene().name == "MainMenu", 60f));
		Assert.Equal(1, PlayerPrefs.GetInt("viewedIntro"));
		Assert.True(intro.NecromancerLamp.dialogues[2].dialogue.completed);
	}

	[Fact]
	public void Level25TotemsPassControlLeoAmySamAndTheEndingShowsTheGameCompletedScreen()
	{
		CutSceneLevel25 cut = null;
		Player leo = null, amy = null, sam = null;
		GameScenePlayLevelManager level = Play(() =>
		{
			GroundTile[] row = Row(0, 5);
			leo = Hero("PlayerLeo", row[0]);
			amy = Hero("PlayerAmy", row[1]);
			sam = Hero("PlayerSam", row[2]);
			GameObject Totem(string name) => new GameObject(name).AddComponent<SwitchOnOffHandler>().gameObject;
			GameObject Mark(string name, GroundTile tile, float below)
			{
				GameObject mark = new GameObject(name);
				mark.transform.position = tile.groundPosition.position + Vector3.down * below;
				return mark;
			}
			Enemy Flier(string name, GroundTile tile, GameScenePlayLevelCutscene.CutsceneZone zone)
			{
				Enemy foe = Foe(name, tile);
				foe.gameObject.AddComponent<Rigidbody>();
				foe.transform.parent = zone.gameObject.transform;
				return foe;
			}
			// The first three objects are the Blue, Pink and Green totems, read back as indices 0
			// to 2 below. The hover zone has five dialogue triggers.
			var hover = Zone("NecromancerHover", null, 5, Totem("Blue"), Totem("Pink"), Totem("Green"), new GameObject("Focus"));
			hover.charEnemy = new GameObject("Necromancer").AddComponent<Character>();
			hover.charEnemy.role = Role("Necromancer");
			var zoneLeo = Zone("ZoneLeo", leo.GetComponent<Character>(), 0, new GameObject("BlueTotem"), new GameObject("View"));
			zoneLeo.charEnemy = Flier("Shooter", row[3], zoneLeo).GetComponent<Character>();
			zoneLeo.charEnemy.gameObject.AddComponent<EnemyShootProjectiles>();
			var zoneAmy = Zone("ZoneAmy", amy.GetComponent<Character>(), 0, new GameObject("View"), new GameObject("Gate"), new GameObject("PinkTotem"));
			zoneAmy.charEnemy = Flier("Walker", row[4], zoneAmy).GetComponent<Character>();
			var zoneSam = Zone("ZoneSam", sam.GetComponent<Character>(), 0);
			// finals holds 11 entries. Entries 0-2 are pedestals 14 units below the first three
			// tiles, 3-5 are marks at those tiles, 6-8 are portal animators, and 9 and 10 are the
			// same Sky object.
			GameObject[] finals = new GameObject[11];
			for (int i = 0; i < 3; i++)
			{
				finals[i] = Mark("Pedestal" + i, row[i], 14);
				finals[3 + i] = Mark("Mark" + i, row[i], 0);
				finals[6 + i] = Child<Animator>(new GameObject("Portal" + i), "Portal").gameObject;
			}
			finals[9] = finals[10] = new GameObject("Sky");
			var final = Zone("NecromancerFinal", null, 3, finals);
			cut = new GameObject("CutScene").AddComponent<CutSceneLevel25>();
			(cut.ZoneNecromancerHover, cut.ZoneNecromancerFinal, cut.ZoneLeo, cut.ZoneAmy, cut.ZoneSam) = (hover, final, zoneLeo, zoneAmy, zoneSam);
		}, 25, string.Empty);
		DialogueManager dialogues = level.dialogueManager;
		SwitchOnOffHandler[] totems = System.Array.ConvertAll(new[] { 0, 1, 2 }, i => cut.ZoneNecromancerHover.otherGameObjects[i].GetComponent<SwitchOnOffHandler>());

		// Reading the opening dialogues hands control to Leo, with all three totems on.
		Assert.True(ReadUntil(dialogues, () => level.activePlayer == leo, 20f));
		Assert.True(System.Array.TrueForAll(totems, t => t.isOn));
		cut.TriggerDestroyBlueTotem();
		Assert.True(ReadUntil(dialogues, () => level.activePlayer == amy, 20f));
		cut.TriggerDestroyPinkTotem();
		Assert.True(ReadUntil(dialogues, () => level.activePlayer == sam, 20f));
		Assert.Equal((false, true, false), (totems[0].isOn, totems[1].isOn, totems[2].isOn));
		cut.TriggerDestroyGreenTotem();
		Assert.True(ReadUntil(dialogues, () => cut.ZoneNecromancerFinal.gameObject.activeSelf && level.activePlayer == sam, 20f));
		Assert.False(totems[1].isOn);
		Assert.False(cut.ZoneNecromancerHover.charEnemy.isAlive());

		cut.TriggerEnding();
		Assert.True(ReadUntil(dialogues, () => level.gameCompletedManager.IsActive(), 30f));
		// After the ending, Leo stands on finals[3], the mark at row[0].
		Assert.Equal(leo.transform.position, cut.ZoneNecromancerFinal.otherGameObjects[3].transform.position);
		// Completing level 25 records 26 as the best level.
		Assert.Equal(26, GameManager.Instance.bestLevel);
	}

	[Fact]
	public void SkipIntroGoesStraightToTheMainMenuAndStoresThatItWasViewed()
	{
		CutSceneIntro intro = Intro();
		// Skipping goes to MainMenu within 2 seconds and still stores viewedIntro.
		intro.SkipIntro();
		Assert.True(RunUntil(() => SceneManager.GetActiveScene().name == "MainMenu", 2f));
		Assert.Equal(1, PlayerPrefs.GetInt("viewedIntro"));
	}

	[Fact]
	public void RepeatableDialoguesShowAgainSkippedOnesRunTheirLinesAndGameplayOnesAreNotShownAfterARetry()
	{
		DialogueTrigger repeat = null, once = null;
		AchievementItem talker = new AchievementItem { uid = "talker", iconCompleted = new Sprite { name = "talker-icon" }, title = new Dialogue.LocalizedSentence[0] };
		// The setup callback runs after the builder, since it finds "Once" by name. It ties that
		// trigger to the talker achievement on the manager's AchievementsEventsReceiver.
		GameScenePlayLevelManager level = Play(() =>
		{
			Hero("PlayerLeo", Tile(0, 0));
			repeat = Talk("Repeat", Line("player", "Otra vez", "Again"));
			repeat.dialogue.allowRepetition = true;
			once = Talk("Once", Line("player", "Uno", "One"), Line("player", "Dos", "Two"));
			once.dialogue.skipInGameplay = true;
		}, setup: m => m.GetComponent<AchievementsEventsReceiver>().dialogueAchievements = new[] {
			new AchievementsEventsReceiver.DialogueAchievement { dialogueTrigger = GameObject.Find("Once").GetComponent<DialogueTrigger>(), achievementItem = talker } });
		GameManager.Instance.achievementsManager.availableAchievements = new[] { talker };
		Assert.True(RunUntil(() => level.activePlayer != null, 1f));
		// An enter event carrying the active player lets the test fire triggers directly without
		// walking onto a tile.
		TileEvent step = new TileEvent(null, TileEvent.Type.enter, null, level.activePlayer.gameObject);
		DialogueManager dialogues = level.dialogueManager;

		// Repeat allows repetition, so skipping it and triggering again shows it once more.
		repeat.TriggerStartDialogue(step);
		dialogues.SkipDialogue();
		repeat.TriggerStartDialogue(step);
		Assert.True(dialogues.IsDialogueEnabled());
		dialogues.SkipDialogue();
		// A dialogue started from the callback stays shown, paused, with the HUD hidden.
		repeat.TriggerStartDialogue(step, () => repeat.TriggerStartDialogue(step));
		dialogues.SkipDialogue();
		// The dialogue started from the completion callback becomes current. Time stays paused and
		// the HUD stays hidden until it is skipped too.
		Assert.Same(repeat.dialogue, dialogues.currentDialogue);
		Assert.Equal((true, 0f, false), (dialogues.IsDialogueEnabled(), Time.timeScale, level.gamePlayUIManager.graphicsObject.activeSelf));
		dialogues.SkipDialogue();
		Assert.Equal(1f, Time.timeScale);

		int lines = 0;
		once.dialogue.lines[1].onCompleteTrigger.AddListener(e => lines++);
		// Skipping Once still fires its second line's callback once and shows the talker
		// achievement's icon.
		once.TriggerStartDialogue(step);
		dialogues.SkipDialogue();
		Assert.Equal(1, lines);
		Assert.Equal("talker-icon", GameManager.Instance.notificationsManager.achievementIcon.sprite.name);

		// After a reload, the skipInGameplay dialogue is not shown again, while the repeatable one
		// is. Both triggers are found again by name.
		Reload();
		Assert.True(RunUntil(() => manager.activePlayer != null, 1f));
		once = GameObject.Find("Once").GetComponent<DialogueTrigger>();
		once.TriggerStartDialogue(new TileEvent(null, TileEvent.Type.enter, null, manager.activePlayer.gameObject));
		Assert.False(manager.dialogueManager.IsDialogueEnabled());
		GameObject.Find("Repeat").GetComponent<DialogueTrigger>().TriggerStartDialogue(new TileEvent(null, TileEvent.Type.enter, null, manager.activePlayer.gameObject));
		Assert.True(manager.dialogueManager.IsDialogueEnabled());
	}
}
