/*
 * Each test builds a level through the LevelKit helpers and then acts on the
 * GameScenePlayLevelManager as a player would: it sets input axes, clicks HUD buttons and slots,
 * moves heroes and runs the clock. It checks what the level, heroes, HUD and camera show. The
 * static fields are shared by all tests; Heroes rebuilds them on every call, so a test must call
 * it before reading them. xUnit runs the tests of one class one after another, so two tests never
 * share these fields at the same time.
 */
using UnityEngine;
using Xunit;
using static LevelKit;

// Jobs 6-10 and 33: a level starts, its heroes move, switch, follow, and the HUD and camera show them.
public class LevelTests
{
	static Player leo, amy, sam;
	static GroundTile[] row;
	static GroundTile far;

	/// <summary>
	/// Puts Leo on row[2], Amy on row[1] and Sam on row[0], so the two waiting heroes stand in a
	/// line to Leo's left. The level number 1 is what makes the HUD read "Level 01".
	/// </summary>
	static GameScenePlayLevelManager Heroes(string defaultPlayer = "PlayerLeo", System.Action<GameScenePlayLevelManager> setup = null)
	{
		return Play(() =>
		{
			row = Row(0, 4);
			far = Tile(-8, 0);
			leo = Hero("PlayerLeo", row[2]);
			amy = Hero("PlayerAmy", row[1]);
			sam = Hero("PlayerSam", row[0]);
		}, 1, defaultPlayer, setup);
	}

	[Fact]
	public void LevelStartCollectsTheHeroesEnablesTheDefaultOneAfterItsDelayAndCountsRetries()
	{
		// Level 7 with Amy as default; the setup sets a 0.5 s auto-enable delay, so nobody is
		// active until the 0.6 s run below.
		GameScenePlayLevelManager level = Play(() =>
		{
			Row(0, 1);
			Hero("PlayerLeo", Tile(0, 1));
			Hero("PlayerAmy", Tile(1, 1));
			Foe("Skeleton", Tile(3, 3));
		}, 7, "PlayerAmy", m => m.autoEnablePlayerTime = 0.5f);

		Assert.Equal(2, level.allPlayers.Length);
		Assert.Single(level.allEnemies);
		Assert.Null(level.activePlayer);
		Run(0.6f);
		Assert.Equal("PlayerAmy", level.activePlayer.name);
		Assert.Equal(Player.Status.leader, level.activePlayer.status);
		Assert.Equal(7, PlayerPrefs.GetInt("currentLevel"));
		Assert.Equal(0, GameManager.Instance.volatileIntRegistry["currentLevelRetries"]);
		Assert.Contains(EngineHost.log, l => l.StartsWith("Analytics: level-start") && l.Contains("level: 7"));

		// A reload counts as a retry, so the count rises from 0 to 1 and a fresh manager replaces
		// the old one.
		Reload();
		Assert.Equal(1, manager.currentLevelRetries);
		Assert.NotSame(level, manager);
	}

	[Fact]
	public void TheActivePlayerHopsOneTileRightByAxisOrPadAndAWallBlocksIt()
	{
		// The positions assert that each tile is 10 units wide: Leo starts on row[2] at x 20.
		GameScenePlayLevelManager level = Heroes();
		Run(0.2f);
		Assert.Same(row[2], leo.myMovementScript.groundTile);

		// The axis is released as soon as the hop starts, so only one tile is crossed, from x 20
		// to x 30.
		EngineHost.SetAxis("Horizontal", 1);
		Assert.True(RunUntil(() => leo.myMovementScript.isMoving));
		EngineHost.SetAxis("Horizontal", 0);
		Assert.Contains("jump", leo.myMovementScript.avatarContainerAnimator.triggers);
		Assert.True(RunUntil(() => leo.myMovementScript.groundTile == row[3] && !leo.myMovementScript.isMoving));
		Assert.Equal(new Vector3(30, 0, 0), leo.transform.position);
		Assert.Equal(90, leo.myMovementScript.avatarObject.transform.localEulerAngles.y, 2);

		// The pad path needs hover and press together; a press alone does not name a direction.
		level.gamePlayUIManager.SetRightHover();
		level.gamePlayUIManager.SetPressed();
		Assert.True(RunUntil(() => leo.myMovementScript.isMoving));
		level.gamePlayUIManager.UnSetPressed();
		Assert.Contains("Pressed", level.gamePlayUIManager.buttonRight.GetComponent<Animator>().triggers);
		Assert.True(RunUntil(() => leo.myMovementScript.groundTile == row[4] && !leo.myMovementScript.isMoving));
		Assert.Equal(40, leo.transform.position.x);

		// A wall now stands to the left of row[4], so holding left for 0.5 s only sets
		// collisionLeft and Leo stays at x 40.
		Wall(3, 0);
		EngineHost.SetAxis("Horizontal", -1);
		Run(0.5f);
		Assert.True(leo.myMovementScript.collisionLeft);
		Assert.Equal(40, leo.transform.position.x);
		Assert.Same(row[4], leo.myMovementScript.groundTile);

		// Hidden before its landing was handed on, then shown again there: the tile is handed on.
		EngineHost.SetAxis("Horizontal", 0);
		leo.transform.position = far.groundPosition.position;
		Contacts();
		leo.gameObject.SetActive(false);
		Run(0.1f);
		leo.gameObject.SetActive(true);
		Run(0.2f);
		Assert.Same(far, leo.myMovementScript.groundTile);

		// Off the tile and about to step on again within two seconds: its floor checks stay on.
		far.TriggerCharacterExit(leo.myCharacter);
		// Worked times: exit at t, pre-enter at t+1 s, which is inside the two seconds, then the
		// check at t+2.5 s still finds the floor checks on.
		Run(1f);
		far.TriggerCharacterPreEnter(leo.myCharacter);
		Run(1.5f);
		Assert.True(far.surroundingTilesCheck.activeSelf);

		// Landed, then lifted off before the landing is handed on: the lift-off stands.
		leo.transform.position = row[0].groundPosition.position;
		Contacts();
		// Both contacts are registered before any run, so the lift-off is the last event when the
		// landing would be handed on.
		leo.transform.position = new Vector3(-200, 50, 0);
		Contacts();
		Run(0.2f);
		Assert.Null(leo.myMovementScript.groundTile);
	}

	[Fact]
	public void EnablingAnotherHeroMakesItLeaderWithCameraAndListenerAndAnUnknownNameLeavesNone()
	{
		GameScenePlayLevelManager level = Heroes();
		Run(0.2f);
		level.EnablePlayer("PlayerSam");
		Assert.Same(sam, level.activePlayer);
		Assert.Equal(Player.Status.leader, sam.status);
		Assert.True(sam.myMovementScript.canUserMove);
		Assert.False(leo.myMovementScript.canUserMove);
		Assert.Same(sam.gameObject, level.mainCamera.target);
		Assert.True(sam.myCharacter.isCameraTarget);
		Assert.False(leo.myCharacter.isCameraTarget);
		Assert.True(sam.GetComponent<AudioListener>().enabled);
		Assert.False(level.mainCamera.GetComponent<AudioListener>().enabled);

		// An unknown name still disables the old leader, and the camera takes the audio listener
		// back.
		level.EnablePlayer("PlayerBob");
		Assert.Null(level.activePlayer);
		Assert.False(sam.myMovementScript.canUserMove);
		Assert.True(level.mainCamera.GetComponent<AudioListener>().enabled);
		Assert.Contains("Warning: PLAYER PlayerBob not found or not active", EngineHost.log);
	}

	// Jobs 8 and 9: the waiting heroes join the leader's queue; clicking a follower's slot makes it lead.
	[Fact]
	public void WaitingHeroesQueueBehindTheLeaderFollowItTileByTileAndASlotClickSwitchesToOne()
	{
		GameScenePlayLevelManager level = Heroes();
		// The queue forms as a chain: Amy follows Leo and Sam follows Amy, not Leo.
		Assert.True(RunUntil(() => amy.status == Player.Status.followingLeader && sam.status == Player.Status.followingLeader, 3f));
		Assert.Same(leo, amy.GetLeader());
		Assert.Same(amy, sam.GetLeader());

		// Following switched off while a follow step waits for the physics: the step is dropped.
		Place(leo, row[4]);
		amy.FollowTheLeader();
		amy.DisableFollowLeaders();
		Run(0.1f);
		Assert.Null(amy.myMovementScript.GetAutoMoveTowards());
		// Leo goes back to row[2] and following comes back on, so the rest starts from the Heroes
		// layout.
		Place(leo, row[2]);
		amy.EnableFollowLeaders();

		// The axis is held until Leo reaches row[4] at x 40, two hops. Each follower then moves up
		// the same two tiles: Amy from x 10 to 30 and Sam from 0 to 20.
		EngineHost.SetAxis("Horizontal", 1);
		Assert.True(RunUntil(() => leo.transform.position.x == 40));
		EngineHost.SetAxis("Horizontal", 0);
		Assert.True(RunUntil(() => amy.myMovementScript.groundTile == row[3] && sam.myMovementScript.groundTile == row[2]
			&& !amy.myMovementScript.isMoving && !sam.myMovementScript.isMoving, 5f));
		Assert.Equal(30, amy.transform.position.x);
		Assert.Equal(20, sam.transform.position.x);

		PlayerSlot amySlot = level.gamePlayUIManager.playerSlots.Find(s => s.player == amy);
		// The click waits until the slot has stopped moving and is shown.
		Assert.True(RunUntil(() => !amySlot.doingReposition && amySlot.container.activeSelf));
		amySlot.OnPlayerClick();
		Assert.Same(amy, level.activePlayer);
		Assert.True(amy.myMovementScript.canUserMove);
		Assert.False(leo.myMovementScript.canUserMove);
		Assert.True(RunUntil(() => leo.getFirstLeader() == amy && sam.getFirstLeader() == amy, 2f));

		// A follower given control leads, and the old first leader follows it.
		Assert.True(sam.SetUserMove(true));
		Assert.Equal(Player.Status.leader, sam.status);
		Assert.Same(sam, amy.GetLeader());
	}

	// The HUD shows the level and the heroes; a hero left behind dies when its slot counts down.
	[Fact]
	public void TheHudShowsTheHeroesAndAHeroLeftBehindDiesWhenItsCountdownEnds()
	{
		GameScenePlayLevelManager level = Heroes();
		GamePlayUIManager ui = level.gamePlayUIManager;
		Assert.Equal("Level 01: The woods", ui.textLevel.text);
		// Slots follow the hero order Leo, Amy, Sam, each showing its avatar sprite.
		Assert.Equal(new[] { "Leo-avatar", "Amy-avatar", "Sam-avatar" }, ui.playerSlots.ConvertAll(s => s.image.sprite.name));
		Assert.True(RunUntil(() => sam.status == Player.Status.followingLeader, 3f));
		Assert.True(ui.graphicsObject.activeSelf);

		Place(sam, far);
		Assert.True(RunUntil(() => sam.status == Player.Status.lost, 1f));
		PlayerSlot samSlot = ui.playerSlots.Find(s => s.player == sam);
		// After 1.1 s the countdown has left its start, so its text parses below 9.
		Run(1.1f);
		Assert.Equal("PlayerLost", samSlot.animator.state);
		Assert.True(int.Parse(samSlot.text.text) < 9);
		Assert.True(RunUntil(() => !sam.myCharacter.isAlive(), 10f));
		Assert.Equal(Character.HealthDecrementType.timeLost, sam.myCharacter.lastHealthDecrement.type);
		Assert.Equal("Sam-dead", samSlot.image.sprite.name);
		// The death ends the game: the game-over screen shows and timeScale 0 stops scaled time.
		Assert.True(level.gameOverManager.IsActive());
		Assert.Equal(0, Time.timeScale);
	}

	[Fact]
	public void TheCameraGlidesBehindItsTargetFollowsTheNewLeaderAndStopsWhileTheTargetIsDead()
	{
		GameScenePlayLevelManager level = Heroes();
		Transform camera = level.mainCamera.transform;
		Run(3f);
		// The camera settles 600 units behind its target: Leo on row[2] gives (20, 0, -600).
		Assert.True(Vector3.Distance(new Vector3(20, 0, -600), camera.position) < 0.1f);

		level.EnablePlayer("PlayerSam");
		Run(0.1f);
		// After 0.1 s the camera lies between Leo's x and Sam's, so it glides to the new leader
		// instead of jumping.
		Assert.True(camera.position.x < 20 && camera.position.x > 0);
		Run(3f);
		Vector3 behindSam = camera.position;
		// Sam may have stepped while it followed Leo; the camera is behind wherever it stands.
		Assert.True(Vector3.Distance(new Vector3(sam.transform.position.x, 0, -600), behindSam) < 0.1f);

		// Sam is killed before being moved, so the camera does not follow the move and stays where
		// it was.
		sam.myCharacter.HealthKill();
		Place(sam, row[4]);
		Run(1f);
		Assert.Equal(behindSam, camera.position);

		// A fixed point set after the dead Sam: the camera glides there and Sam loses the flag.
		level.mainCamera.SetTargetPosition(far.transform.position);
		Run(3f);
		Assert.False(sam.myCharacter.isCameraTarget);
		Assert.True(Vector3.Distance(far.transform.position + new Vector3(0, 0, -600), camera.position) < 0.1f);
	}
}
