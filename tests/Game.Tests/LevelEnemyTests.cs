/*
 * Builds small play levels through LevelKit and advances simulated frames to check enemies: a
 * chaser that takes the hero as leader and kills him on contact, a patroller walking its waypoints
 * and back, a fixed turret whose projectile hurts the hero, an enemy killed by a hero with its
 * kill behaviours, and the damage rules with the warnings that set-up errors log. Each test fills
 * captured locals inside the lambda given to Play, which runs while the level scene loads. It
 * reads them after Run or RunUntil, whose every step reports contacts before running a frame.
 */
using System.Collections.Generic;
using UnityEngine;
using Xunit;
using static LevelKit;

// Jobs 11-16: enemies patrol, chase, shoot and kill; characters die with their kill behaviours.
public class LevelEnemyTests
{
	/// <summary>
	/// A role that deals one point of enemy-type damage. LevelKit.Role gives one health point by
	/// default, so one contact from a Biter kills a default role, as the skeleton does to Leo and
	/// Leo does to the slime.
	/// </summary>
	static CharacterRole Biter(string name)
	{
		CharacterRole role = Role(name);
		role.damageAmount = 1;
		role.damageType = Character.HealthDecrementType.enemy;
		return role;
	}

	// Jobs 11 and 13, then 15
	[Fact]
	public void AnEnemyChasesTheHeroInRangeTileByTileAndItsCollisionKillsTheHero()
	{
		Player leo = null;
		Enemy skeleton = null;
		GroundTile[] row = null;
		Transform eyes = null;
		GameScenePlayLevelManager level = Play(() =>
		{
			// Tiles sit at x = 0, 10, 20, 30 and 40, one cell being 10 units. The hero starts on
			// cell 0 and the skeleton on cell 2, so the skeleton must cross row[1] to reach him.
			row = Row(0, 4);
			leo = Hero("PlayerLeo", row[0]);
			skeleton = Foe("Skeleton", row[2], Biter("Skeleton"));
			// The watcher stands at (-10, 0, -10) and keeps its place. From there the hero at the
			// origin lies along (+10, +10), a heading of 45 degrees, which only its eyes have to
			// follow.
			Enemy watcher = Foe("Watcher", Tile(-1, -1));
			watcher.moveToPlayersInRange = false;
			watcher.GetComponent<MovementHandler>().avatarObject.transform.rotation = Quaternion.Euler(0, 350, 0);
			eyes = FirstScene.Child(watcher.gameObject, "Eyes").transform;
			eyes.localPosition = Vector3.zero;
			watcher.faceObjectsToPlayersInRange = new[] { new Enemy.FaceObjectsToPlayersInRange { target = eyes } };
		});

		Assert.True(RunUntil(() => skeleton.GetLeader() == leo, 3f));
		// The watcher's model looks at 350 degrees, the hero lies at 45: 55 degrees apart, so its eyes turn.
		Assert.True(RunUntil(() => Mathf.Abs(eyes.eulerAngles.y - 45) < 0.1f, 3f));
		Assert.Equal(Enemy.Status.followingLeader, skeleton.status);
		Assert.Contains(skeleton, leo.FocusedByEnemies());
		// Arriving on row[1], the tile next to the hero, shows that the chase goes one tile at a
		// time before the two meet.
		Assert.True(RunUntil(() => skeleton.myMovementScript.groundTile == row[1], 3f));
		// LevelKit.Contacts sends OnCollisionEnter once the two are less than 6 units apart, that
		// is, in the same cell. The skeleton's one damage point takes the hero's single health
		// point.
		Assert.True(RunUntil(() => !leo.myCharacter.isAlive(), 5f));
		Assert.Equal(Character.HealthDecrementType.enemy, leo.myCharacter.lastHealthDecrement.type);
		Assert.True(skeleton.myCharacter.isAlive());
		Assert.False(leo.myMovementScript.alive);
		Assert.True(level.gameOverManager.IsActive());
		Assert.Equal("Leo-dead", level.gameOverManager.playerAvatar.sprite.name);

		// The planner counts a step once, and snaps an off-grid position before its arrival check.
		AutoMoveTowards plan = new AutoMoveTowards(row[3].groundPosition.position) { maxMovements = 2, normalizationMethod = skeleton.myMovementScript.adjustPosition };
		plan.DoMovementStart(new AutoMoveTowards.MovementEvent());
		Assert.True(plan.CanMove());
		plan.CalculateMovementEvent(row[3].groundPosition.position + new Vector3(0.3f, 0, 0), row[3], 10, 5, 10, true, true, true, true, false);
		Assert.True(plan.completed);
	}

	[Fact]
	public void AnEnemyPatrolsItsWaypointsThereAndBack()
	{
		Enemy guard = null;
		GroundTile[] path = null;
		int reached = 0;
		Play(() =>
		{
			Hero("PlayerLeo", Tile(0, 0));
			path = Row(0, 3, 6);
			guard = Foe("Guard", path[1]);
			guard.GetComponent<Character>().role = null;
			EnemyPatrol patrol = guard.gameObject.AddComponent<EnemyPatrol>();
			// Waypoints in order: first path[3] at x = 30, then path[0] at x = 0, with a 0.5
			// second wait there.
			patrol.groundTileWaypoints.Add(new EnemyPatrol.Waypoint { groundTile = path[3] });
			patrol.groundTileWaypoints.Add(new EnemyPatrol.Waypoint { groundTile = path[0], waitTime = 0.5f });
			patrol.OnWaypointReachedEvents.AddListener(() => reached++);
		});

		Assert.True(RunUntil(() => guard.status == Enemy.Status.patrolling, 3f));
		Assert.True(RunUntil(() => path[3].currentCharacter == guard.myCharacter, 5f));
		Assert.True(RunUntil(() => path[0].currentCharacter == guard.myCharacter, 5f));
		Assert.Equal(2, reached);
		// One more second passes the 0.5 second wait at x = 0, so the guard is heading back and
		// its x is above 0 again.
		Run(1f);
		Assert.True(guard.transform.position.x > 0);
	}

	[Fact]
	public void ATurretStaysPutFiresPooledProjectilesAndOneHittingTheHeroHurtsIt()
	{
		Player leo = null;
		EnemyShootProjectiles gun = null;
		Play(() =>
		{
			GroundTile[] row = Row(0, 4);
			leo = Hero("PlayerLeo", row[0], Role("Leo", 2));
			Enemy turret = Foe("Turret", row[4]);
			turret.gameObject.AddComponent<Rigidbody>();
			gun = turret.gameObject.AddComponent<EnemyShootProjectiles>();
			gun.shootPoint = FirstScene.Child(turret.gameObject, "ShootPoint").transform;
			// Turned -90 degrees about y, the shoot point faces -x, from the turret at x = 40
			// towards the hero at x = 0; the expected velocity x of -50 points the same way.
			gun.shootPoint.rotation = Quaternion.Euler(0, -90, 0);
			gun.prefabProjectileObject = EngineHost.Prefab(new GameObject("Bullet")).AddComponent<Projectile>();
			gun.autoShootRate = 1;
		});

		Assert.False(gun.GetComponent<MovementHandler>().canAutoMove);
		Assert.True(gun.GetComponent<Rigidbody>().isKinematic);
		Projectile shot = null;
		Assert.True(RunUntil(() => (shot = System.Array.Find(Object.FindObjectsOfType(typeof(Projectile)) as Projectile[], p => true)) != null, 2f));
		Assert.Equal(-50, shot.GetComponent<Rigidbody>().velocity.x, 3);
		Assert.Single(Object.FindObjectsOfType(typeof(Projectile)));

		// The hit is delivered by hand, because LevelKit.Contacts only makes collisions between
		// objects with a MovementHandler.
		shot.SendMessage("OnCollisionEnter", new Collision(leo.gameObject));
		Assert.Equal(1, leo.myCharacter.health);
		Assert.Equal(Character.HealthDecrementType.hit, leo.myCharacter.lastHealthDecrement.type);
		Assert.False(shot.gameObject.activeSelf);
	}

	// Jobs 15 and 16
	[Fact]
	public void AnEnemyKilledByAHeroStopsFiresItsDieEventsRunsItsKillBehavioursAndIsRemoved()
	{
		Player leo = null;
		Enemy slime = null;
		OnCharacterKillDeactivate vanish = null;
		OnCharacterKillShrink shrink = null;
		int died = 0, killStarted = 0;
		GameScenePlayLevelManager level = Play(() =>
		{
			GroundTile[] row = Row(0, 4);
			leo = Hero("PlayerLeo", row[0], Biter("Leo"));
			slime = Foe("Slime", row[4]);
			slime.OnDieEvents.AddListener(() => died++);
			// The asserts expect Vanish to stay active right after the kill and to be inactive 0.6
			// seconds later, past its 0.5 second time. They also expect the slime to be destroyed
			// once deleteOnCompleteTime has passed.
			vanish = FirstScene.Child<OnCharacterKillDeactivate>(slime.GetComponent<MovementHandler>().avatarObject, "Vanish");
			vanish.time = 0.5f;
			vanish.deleteOnCompleteTime = 1f;
			FirstScene.Child<OnCharacterKillEvents>(slime.gameObject, "Events").OnKillStartEvents.AddListener(() => killStarted++);
			shrink = FirstScene.Child<OnCharacterKillShrink>(slime.gameObject, "Shrink");
			shrink.targetScaleX = shrink.targetScaleY = 0.5f;
			shrink.targetScaleZ = 0;
			shrink.shrinkTime = 0.1f;
			// The 2-unit box is expected to be 4 high after the shrink, that is, 2 divided by the
			// 0.5 y scale.
			shrink.gameObject.AddComponent<BoxCollider>().size = new Vector3(2, 2, 2);
		});
		Run(0.5f);

		slime.SendMessage("OnCollisionEnter", new Collision(leo.gameObject));
		Assert.False(slime.myCharacter.isAlive());
		Assert.Equal(Enemy.Status.dead, slime.status);
		Assert.False(slime.myMovementScript.alive);
		Assert.Equal(1, died);
		Assert.Equal(1, killStarted);
		Assert.True(leo.myCharacter.isAlive());
		Assert.False(level.gameOverManager.IsActive());
		Assert.True(vanish.gameObject.activeSelf);
		Run(0.6f);
		Assert.False(vanish.gameObject.activeSelf);
		// Compares printed vectors, so float noise below the printed precision does not fail the
		// check.
		Assert.Equal(new Vector3(0.5f, 0.5f, 0).ToString(), shrink.transform.localScale.ToString());
		Assert.Equal(4, shrink.GetComponent<BoxCollider>().size.y, 1);
		// A destroyed Unity object compares equal to null, and that is what slime == null checks
		// after the delete time.
		Run(1f);
		Assert.True(slime == null);
	}

	// The rules the damage jobs rest on, and the set-up errors the level reports.
	[Fact]
	public void InvulnerableOrDeadCharactersTakeNoDamageAndMisconfiguredPiecesSayWhy()
	{
		Player leo = null;
		EnemyShootProjectiles noPrefab = null, noPoint = null;
		Play(() =>
		{
			leo = Hero("PlayerLeo", Tile(0, 0), Role("Leo", 3));
			new GameObject("Bare").AddComponent<GroundTile>();
			noPrefab = Foe("Jammed", Tile(5, 5)).gameObject.AddComponent<EnemyShootProjectiles>();
			// This shooter has a prefab but no shoot point, and a projectileLife of 0 that the
			// asserts expect to be replaced by 5.
			noPoint = Foe("Blind", Tile(7, 7)).gameObject.AddComponent<EnemyShootProjectiles>();
			noPoint.prefabProjectileObject = EngineHost.Prefab(new GameObject("Bullet")).AddComponent<Projectile>();
			noPoint.projectileLife = 0;
		});
		Character hero = leo.myCharacter;
		Character.HealthDecrementOperation hit = new Character.HealthDecrementOperation(1, Character.HealthDecrementType.hit);

		hero.invulnerable = true;
		Assert.False(hero.HealthDecrement(hit));
		hero.invulnerable = false;
		Assert.True(hero.HealthDecrement(hit));
		Assert.Equal(2, hero.health);
		Assert.False(leo.myMovementScript.moveTo(leo.transform.position + new Vector3(2, 0, 0), MovementHandler.Movement.right));
		// HealthKill kills at once and sets the last decrement type to none. After that, the dead
		// character refuses any further damage.
		hero.HealthKill();
		Assert.False(hero.isAlive());
		Assert.Equal(Character.HealthDecrementType.none, hero.lastHealthDecrement.type);
		Assert.False(hero.HealthDecrement(hit));
		Assert.False(leo.myMovementScript.alive);

		Assert.Contains("Warning: PrefabFloorChecks not set. Required for Bare", EngineHost.log);
		Assert.Contains("Warning: Projectile object not set", EngineHost.log);
		Assert.False(noPrefab.enabled);
		Assert.Contains("Warning: Shooting point not set", EngineHost.log);
		Assert.Equal(5, noPoint.projectileLife);
	}
}
