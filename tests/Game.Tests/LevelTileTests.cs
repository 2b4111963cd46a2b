/*
 * Checks tiles and other level pieces: filtered tile and zone events, damage tiles and a sinking
 * trap, a moving tile, a switch driving a door and a lock, a zone switcher with proximity sensors,
 * and decorations. Level builds a five-tile row with Leo on its middle cell at x = 20 before the
 * test's own build, and stores both in static fields that each call replaces. Hop pushes the
 * Horizontal axis until Leo starts moving, then releases it. Trigger and Foes build listener
 * filters whose events land in lists, and Ear collects what a proximity sensor reports.
 */
using System.Collections.Generic;
using UnityEngine;
using Xunit;
using static LevelKit;

// Jobs 17-24 and 36: tiles, traps, moving tiles, switches, doors, zones, sensors and decorations.
public class LevelTileTests
{
	/// <summary>
	/// Shared by every test in the class and overwritten by each Level call, so a test reads them
	/// only after its own Level.
	/// </summary>
	static Player leo;
	static GroundTile[] row;

	static GameScenePlayLevelManager Level(System.Action build = null, int health = 1)
	{
		return Play(() =>
		{
			row = Row(0, 4);
			leo = Hero("PlayerLeo", row[2], Role("Leo", health));
			build?.Invoke();
		});
	}

	static TileEventListener.TileEventTriggerCheck Trigger(TileEvent.Type type, List<TileEvent> events)
	{
		TileEventListener.TileEventTriggerCheck check = new TileEventListener.TileEventTriggerCheck { filterCondition = new TileEventListener.TileEventFilter { eventType = type },
			triggerWithTileParam = new TileEventListener.TriggerWithTileParam() };
		check.filterCondition.playerConditions.mustBePlayer = TileEventListener.BoolFilter.yes;
		check.filterCondition.playerConditions.status = Player.Status.none;
		check.triggerWithTileParam.AddListener(events.Add);
		return check;
	}

	static void Hop(float axis, GroundTile to)
	{
		EngineHost.SetAxis("Horizontal", axis);
		// Releasing the axis as soon as movement starts keeps the hop to one cell. An axis of +1
		// moves towards higher x, for example from row[2] to row[3].
		Assert.True(RunUntil(() => leo.myMovementScript.isMoving));
		EngineHost.SetAxis("Horizontal", 0);
		Assert.True(RunUntil(() => leo.myMovementScript.groundTile == to && !leo.myMovementScript.isMoving));
	}

	static TileEventListener.TileEventTriggerCheck Foes(List<TileEvent> events, TileEventListener.BoolFilter mustBeEnemy, Character enemyOject = null)
	{
		TileEventListener.TileEventTriggerCheck check = Trigger(TileEvent.Type.enter, events);
		check.filterCondition.playerConditions.mustBePlayer = TileEventListener.BoolFilter.any;
		check.filterCondition.enemyConditions.mustBeEnemy = mustBeEnemy;
		check.filterCondition.enemyConditions.enemyOject = enemyOject;
		return check;
	}

	[Fact]
	public void SteppingOnAndOffATileAndIntoAZoneFiresTheirFilteredEventsAfterTheDelay()
	{
		List<TileEvent> entered = new List<TileEvent>(), exited = new List<TileEvent>(), zoned = new List<TileEvent>();
		List<TileEvent> foes = new List<TileEvent>(), notFoes = new List<TileEvent>(), named = new List<TileEvent>();
		ZoneTile zone = null;
		Enemy slime = null;
		Level(() =>
		{
			// The den is at cell (0, 10), world z = 100, with the slime on it from the start, so
			// its enter arrives with the first contacts.
			GroundTile den = Tile(0, 10);
			slime = Foe("Slime", den);
			// On the den, the yes filter takes the slime and the no filter refuses it. The named
			// filter wants Leo's Character, which is no enemy, so it stays empty. On row[3] only
			// Leo enters, and he passes the no filter.
			den.gameObject.AddComponent<TileEventListener>().autoTriggers = new[] { Foes(foes, TileEventListener.BoolFilter.yes),
				Foes(notFoes, TileEventListener.BoolFilter.no), Foes(named, TileEventListener.BoolFilter.yes, leo.GetComponent<Character>()) };
			row[3].gameObject.AddComponent<TileEventListener>().autoTriggers = new[] { Trigger(TileEvent.Type.enter, entered), Trigger(TileEvent.Type.exit, exited),
				Foes(foes, TileEventListener.BoolFilter.yes), Foes(notFoes, TileEventListener.BoolFilter.no) };
			zone = new GameObject("Zone").AddComponent<ZoneTile>();
			// Mask 1 means layer 0, where Leo's objects stay.
			zone.collisionLayers = 1;
			zone.gameObject.AddComponent<TileEventListener>().autoTriggers = new[] { Trigger(TileEvent.Type.any, zoned) };
		});
		// Waits past the manager's 0.1 second autoEnablePlayerTime, so the hero takes input.
		Run(0.3f);

		Hop(1, row[3]);
		Assert.True(RunUntil(() => entered.Count == 1, 1f));
		Assert.Same(leo, entered[0].player);
		Assert.Same(row[3], entered[0].groundTile);
		Assert.Same(row[3], leo.myMovementScript.groundTile.surroundingTiles.left.surroundingTiles.right);
		Assert.Empty(exited);
		// The enemy group: yes passes only an enemy, and only the one named; no refuses one.
		Assert.Same(slime, Assert.Single(foes).enemy);
		Assert.Same(leo, Assert.Single(notFoes).player);
		Assert.Empty(named);
		Hop(-1, row[2]);
		Assert.True(RunUntil(() => exited.Count == 1, 1f));
		Assert.Single(entered);
		// Right after Leo leaves, row[3]'s neighbour check is still on. 2.1 seconds later it is
		// off and its left link is cleared.
		Assert.True(row[3].surroundingTilesCheck.activeSelf);
		Run(2.1f);
		Assert.False(row[3].surroundingTilesCheck.activeSelf);
		Assert.Null(row[3].surroundingTiles.left);

		// The zone gets the enter at once, but its event is expected between 0.1 and 0.2 seconds
		// later.
		zone.SendMessage("OnTriggerEnter", leo.gameObject.AddComponent<BoxCollider>());
		Run(0.1f);
		Assert.Empty(zoned);
		Run(0.1f);
		Assert.Same(leo.myCharacter, Assert.Single(zoned).character);
	}

	[Fact]
	public void ASpikeTileArmsWhenAHeroStepsOnItHitsItAfterTheCountdownAndATrapSinksItsTile()
	{
		TileDamage spikes = null;
		Trap trap = null;
		Animator spikesAnimator = null;
		int armed = 0;
		Level(() =>
		{
			// Arms on any event the default filter passes, disarms on exit and hits on the default
			// filter 0.3 seconds after arming, for one damage point: Leo's 2 health points become
			// 1.
			spikes = row[3].gameObject.AddComponent<TileDamage>();
			spikes.activationCountdownTime = 0.3f;
			spikes.activationCondition.Add(new TileDamage.TileDamageEventFilter());
			spikes.deactivationCondition.Add(new TileDamage.TileDamageEventFilter { eventType = TileEvent.Type.exit });
			spikes.hitCondition.Add(new TileDamage.TileDamageEventFilter());
			spikes.damageType = Character.HealthDecrementType.hit;
			spikes.damageAmount = 1;
			spikesAnimator = FirstScene.Child<Animator>(row[3].gameObject, "Spikes");
			spikesAnimator.parameterNames.Add("TileDamageChange");
			trap = FirstScene.Child<Trap>(row[4].gameObject, "Trap");
			row[4].gameObject.AddComponent<TileDamage>().status = TileDamage.Status.disabled;
			TileDamage cycle = row[1].gameObject.AddComponent<TileDamage>();
			cycle.autoActivationSequence = new TileDamage.AutoActivationSequence { offsetTime = 3, activateTime = 5, deactivateTime = 0.2f };
			cycle.activationCountdownTime = 0.3f;
			cycle.activationCondition.Add(new TileDamage.TileDamageEventFilter());
			cycle.eventListeners.OnStatusActivating.AddListener(c => armed++);
		}, 2);
		Run(0.3f);
		Assert.Equal(TileDamage.Status.waitingActivation, spikes.status);

		Hop(1, row[3]);
		Assert.Equal(TileDamage.Status.activating, spikes.status);
		Assert.True(leo.myCharacter.isAlive());
		Assert.True(RunUntil(() => spikes.status == TileDamage.Status.completed, 1f));
		Assert.Equal(1, leo.myCharacter.health);
		Assert.Equal(Character.HealthDecrementType.hit, leo.myCharacter.lastHealthDecrement.type);
		Assert.Equal((int)TileDamage.Status.completed, spikesAnimator.ints["TileDamageStatus"]);

		// Collisions stop at once, so Contacts no longer counts the tile, yet it stays visible
		// through the 1 second; after that it is hidden at y = -150.
		trap.MakeGroundTileDissapear(1f);
		Assert.False(row[4].GetComponent<Rigidbody>().detectCollisions);
		Assert.True(row[4].isVisible());
		Run(1.1f);
		Assert.False(row[4].isVisible());
		Assert.Equal(-150, row[4].transform.position.y, 1);

		// Off, on and off a completed tile again: it stays completed.
		Hop(-1, row[2]);
		Hop(1, row[3]);
		Hop(-1, row[2]);
		Assert.Equal(TileDamage.Status.completed, spikes.status);

		// A hero arms a self-timed tile early; its first timer, now stale, does not arm it again.
		Hop(-1, row[1]);
		Assert.Equal(1, armed);
		Assert.True(RunUntil(() => row[1].damage.status == TileDamage.Status.waitingActivation, 1f));
		Run(4.8f);
		Assert.Equal(1, armed);
	}

	[Fact]
	public void AMovingTileCarriesTheHeroStandingOnItAndThenTurnsBack()
	{
		TileSingleMovement lift = null;
		int arrived = 0;
		Level(() =>
		{
			lift = row[3].gameObject.AddComponent<TileSingleMovement>();
			// The positive destination is 20 units along z from the tile at x = 30, so the hero
			// standing on it is carried to (30, 0, 20).
			lift.positiveDisplacement = new Vector3(0, 0, 20);
			lift.OnDestinationPositiveReachedEvents.AddListener(() => arrived++);
		});
		Run(0.3f);
		Hop(1, row[3]);

		lift.MoveToDestination();
		Assert.True(row[3].isMoving);
		Run(0.5f);
		Assert.True(leo.transform.position.z > 0 && leo.transform.position.z < 20);
		Assert.True(RunUntil(() => arrived == 1, 1f));
		Assert.Equal(new Vector3(30, 0, 20), leo.transform.position);
		Assert.False(row[3].isMoving);

		// The tile is already at the positive end, so MoveToPositive leaves it at z = 20.
		// MoveToOrigin then brings both tile and hero back to 0.
		lift.MoveToPositive();
		Run(1.1f);
		Assert.Equal(20, row[3].transform.position.z);
		lift.MoveToOrigin();
		Assert.True(RunUntil(() => row[3].transform.position.z == 0, 1.1f));
		Assert.Equal(0, leo.transform.position.z);
	}

	// Jobs 20, 21 and 22: a switch opens a door and unlocks a tile; an invisible tile cannot stay locked.
	[Fact]
	public void ASwitchOpensADoorAndUnlocksATileAndHidingALockedTileUnlocksIt()
	{
		SwitchOnOffHandler lever = null;
		DoorHandler door = null;
		Transform blade = null;
		GameObject lockObject = null;
		List<string> said = new List<string>();
		Level(() =>
		{
			door = new GameObject("Door").AddComponent<DoorHandler>();
			blade = FirstScene.Child(door.gameObject, "Blade").transform;
			blade.localPosition = new Vector3(5, 0, 0);
			// Opening adds 10 on y and closing takes 10 off, while x stays at 5, so an open
			// followed by a close leaves y at 0.
			door.blades = new[] { new DoorHandler.Blade { target = blade, openTranslate = new Vector3(0, 10, 0), closeTranslate = new Vector3(0, -10, 0) } };
			door.OnOpenAudio = "door";
			door.OnOpenComplete.AddListener(() => said.Add("opened"));
			door.OnCloseComplete.AddListener(() => said.Add("closed"));
			lever = new GameObject("Lever").AddComponent<SwitchOnOffHandler>();
			lever.OnSwitchOnEvents.AddListener(door.Open);
			lever.OnSwitchOnEvents.AddListener(row[3].Unlock);
			lever.OnSwitchOffEvents.AddListener(door.Close);
			lockObject = FirstScene.Child(row[3].gameObject, "Lock");
			// lockCollisionObject is not public, so reflection sets it. The asserts expect Lock to
			// show it and Unlock to hide it.
			typeof(GroundTile).GetField("lockCollisionObject", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).SetValue(row[3], lockObject);
			row[3].Lock();
		});
		// The "door" sound is registered after the load under the name that OnOpenAudio uses, so
		// opening plays it.
		AudioSource doorSound = GameManager.Instance.audioManager.gameObject.AddComponent<AudioSource>();
		GameManager.Instance.audioManager.sounds = new[] { new AudioManager.NamedAudio { name = "door", audioSource = doorSound } };
		Run(0.3f);
		Assert.True(lockObject.activeSelf);
		Assert.True(row[3].isLocked());

		lever.Toggle();
		Assert.True(lever.isOn);
		Assert.False(row[3].isLocked());
		Assert.False(lockObject.activeSelf);
		Assert.True(doorSound.isPlaying);
		// A second Open while the door is opening still yields a single "opened" event, and the
		// blade ends at exactly 10.
		door.Open();
		Run(0.5f);
		Assert.True(blade.localPosition.y > 0 && blade.localPosition.y < 10);
		Assert.Equal(5, blade.localPosition.x, 3);
		Assert.True(RunUntil(() => said.Count == 1, 1f));
		Assert.Equal(DoorHandler.Status.opened, door.status);
		Assert.Equal(10, blade.localPosition.y, 3);

		lever.Toggle();
		Assert.True(RunUntil(() => said.Count == 2, 1.5f));
		Assert.Equal(new[] { "opened", "closed" }, said);
		Assert.Equal(0, blade.localPosition.y, 3);

		row[3].Lock();
		// Hiding a locked tile is expected to unlock it, turn its collisions off and log a warning
		// naming the tile.
		row[3].SetInvisible();
		Assert.False(row[3].isLocked());
		Assert.False(row[3].GetComponent<Rigidbody>().detectCollisions);
		Assert.Contains(EngineHost.log, l => l.StartsWith("Warning: Tile Tile3_0 is locked and set to invisible"));
	}

	// Jobs 23 and 24: a zone tile hands the hero to its zone; sensors report who comes near.
	[Fact]
	public void AZoneSwitcherAdoptsTheHeroAndSensorsReportTheLeadersProximity()
	{
		ZoneSwitcher switcher = null;
		PlayerProximitySensor lamp = null, beacon = null;
		ProximitySensor sensor = null;
		List<string> heard = new List<string>(), beaconHeard = new List<string>();
		Level(() =>
		{
			switcher = new GameObject("ZoneSwitcher").AddComponent<ZoneSwitcher>();
			switcher.BackArrow = FirstScene.Child(switcher.gameObject, "BackArrow");
			switcher.FrontArrow = FirstScene.Child(switcher.gameObject, "FrontArrow");
			switcher.ZoneFront = FirstScene.Child(switcher.gameObject, "ZoneFront");
			switcher.OnOpenZoneBack.AddListener(() => heard.Add("open back"));
			TileEventListener.TileEventTriggerCheck check = Trigger(TileEvent.Type.enter, new List<TileEvent>());
			check.triggerWithTileParam.AddListener(switcher.TriggerOnCharacterZoneFrontEnter);
			row[3].gameObject.AddComponent<TileEventListener>().autoTriggers = new[] { check };

			lamp = new GameObject("Lamp").AddComponent<PlayerProximitySensor>();
			// The lamp is 180 units from Leo at x = 20, beyond maxDistance 50. Once moved to x =
			// 60, it is 30 from Leo at x = 30 and switches on.
			lamp.transform.position = new Vector3(200, 0, 0);
			lamp.gameObject.AddComponent<Light>();
			lamp.maxDistance = 50;
			lamp.OnSwitchOn.AddListener(() => heard.Add("lamp on"));
			// Sits under row[4] and reacts only to colliders tagged Player. The Ear added to
			// row[4] receives its reports.
			sensor = FirstScene.Child<ProximitySensor>(row[4].gameObject, "Sensor");
			sensor.collisionTags.Add("Player");

			// Amy stands at (0, 0, 100). The beacon at x = 20 starts with Leo in range. At x = 200
			// every player is out of range. At (0, 0, 90) Amy is 10 away while Leo is about 95
			// away, so Amy alone turns it back on.
			Hero("PlayerAmy", Tile(0, 10));
			beacon = new GameObject("Beacon").AddComponent<PlayerProximitySensor>();
			beacon.transform.position = new Vector3(20, 0, 0);
			beacon.maxDistance = 25;
			beacon.onlyCheckLeader = false;
			beacon.OnSwitchOn.AddListener(() => beaconHeard.Add("on"));
			beacon.OnSwitchOff.AddListener(() => beaconHeard.Add("off"));
		});
		Run(0.8f);
		Assert.False(lamp.isOn);
		Assert.False(lamp.GetComponent<Light>().enabled);

		switcher.TriggerOnOpenZoneBack();
		Assert.False(switcher.BackArrow.activeSelf);
		Hop(1, row[3]);
		// Entering row[3] gives Leo ZoneFront as his parent, and his world x stays at 30.
		Assert.True(RunUntil(() => leo.transform.parent == switcher.ZoneFront.transform, 1f));
		Assert.Equal(30, leo.transform.position.x);

		lamp.transform.position = new Vector3(60, 0, 0);
		Run(0.8f);
		Assert.True(lamp.isOn);
		Assert.True(lamp.GetComponent<Light>().enabled);
		// Once switched off and locked, the lamp stays off even though Leo is still in range.
		lamp.SwitchOffAndLock();
		Run(0.8f);
		Assert.False(lamp.isOn);

		Ear ear = row[4].gameObject.AddComponent<Ear>();
		// The crate has no Player tag and is ignored. Leo is tagged before his enter and exit are
		// sent.
		sensor.SendMessage("OnTriggerEnter", new GameObject("Crate").AddComponent<BoxCollider>());
		leo.gameObject.tag = "Player";
		sensor.SendMessage("OnTriggerEnter", leo.gameObject.AddComponent<BoxCollider>());
		sensor.SendMessage("OnTriggerExit", leo.GetComponent<BoxCollider>());
		Assert.Equal(new[] { "enter PlayerLeo", "exit PlayerLeo" }, ear.heard);
		Assert.Equal(new[] { "open back", "lamp on" }, heard);

		// Checking every player: on while any of them is near, and the events only on a change.
		Assert.True(beacon.isOn);
		beacon.transform.position = new Vector3(200, 0, 0);
		Run(0.8f);
		beacon.transform.position = new Vector3(0, 0, 90);
		Run(1.6f);
		Assert.True(beacon.isOn);
		Assert.Equal(new[] { "off", "on" }, beaconHeard);
	}
	[Fact]
	public void DecorationsTurnPlayOnEnableVanishAndTheNewLeaderBlinks()
	{
		Rotate wheel = null;
		AudioSource music = null;
		GameObject smoke = null;
		MeshRenderer body = null;
		Level(() =>
		{
			wheel = new GameObject("Wheel").AddComponent<Rotate>();
			music = new GameObject("Music").AddComponent<AudioSource>();
			music.gameObject.AddComponent<AudioPlay>();
			smoke = new GameObject("Smoke");
			smoke.AddComponent<DestroyAfterTime>().seconds = 0.5f;
			GameObject avatar = leo.GetComponent<MovementHandler>().avatarObject;
			avatar.AddComponent<OnPlayerLeaderBlink>();
			body = FirstScene.Child<MeshRenderer>(avatar, "Body");
		});
		// Plays straight after the load; deactivating its object is expected to stop it.
		Assert.True(music.isPlaying);
		float turned = wheel.transform.eulerAngles.y;
		Run(0.5f);
		// 50 degrees in 0.5 seconds, that is 100 degrees a second, checked to 2 decimal places.
		Assert.Equal(50, wheel.transform.eulerAngles.y - turned, 2);
		Assert.True(smoke == null);
		// The new leader's body emission is expected to reach red within a second and to be black
		// again one second later.
		Assert.True(RunUntil(() => body.material.GetColor("_EmissionColor").Equals(Color.red), 1f));
		Run(1f);
		Assert.Equal(Color.black, body.material.GetColor("_EmissionColor"));
		music.gameObject.SetActive(false);
		Assert.False(music.isPlaying);
	}
}

// Where a scene would put the receiver of a proximity sensor's messages.
public class Ear : MonoBehaviour
{
	/// <summary>
	/// Each reported collider in arrival order, as "enter " or "exit " followed by its object's
	/// name.
	/// </summary>
	public List<string> heard = new List<string>();

	void ProximitySensorEnter(Collider other)
	{
		heard.Add("enter " + other.name);
	}

	void ProximitySensorExit(Collider other)
	{
		heard.Add("exit " + other.name);
	}
}
