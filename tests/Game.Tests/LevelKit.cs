/*
 * Plays each level on the engine host by explicit steps. Play resets the host and the static
 * contact state, wakes the GameManager, registers a scene whose loader runs the caller's build,
 * then Managers, then setup, and loads it. Run and RunUntil advance time Step by Step, and each
 * Step reports contacts before the frame so scripts handle them within it. The builders lay out
 * objects on a grid of Box-sized cells and give tiles and characters their sensors as prefabs.
 * Between steps, Contacts remembers what each sensor touched and which character pairs met, and
 * sends only the changes as messages.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.SceneManagement;
using TMPro;
using static FirstScene;

/// <summary>
/// A play level as its scene would hold it: the GameManager of the first scene, then a level scene
/// (registered, so a retry reloads it) with the tiles, heroes and enemies a test builds and the
/// play-level manager with its managers. Contacts() does the engine's physics part: trigger
/// enter/exit of movement colliders and floor checks with tile boxes, landing, and collisions
/// between characters.
/// </summary>
public static class LevelKit
{
	/// <summary>
	/// The edge length of a grid cell and of a tile's box. Cell (x, z) sits at world (x * Box, y, z
	/// * Box), so cell 3 is at x = 30.
	/// </summary>
	public const int Box = 10;
	/// <summary>
	/// The layer index of walls. Characters get the mask 1 &lt;&lt; 10 = 1024 as their
	/// sceneryLayers.
	/// </summary>
	public const int SceneryLayer = 10;
	/// <summary>
	/// For each sensor, the colliders that contained its position at the last step. Sense compares
	/// against this to send only changes, and Play clears it so that no sensor carries over from an
	/// earlier level.
	/// </summary>
	static readonly Dictionary<Component, HashSet<Collider>> touching = new Dictionary<Component, HashSet<Collider>>();
	/// <summary>
	/// Ordered pairs of characters already in contact. Both (a, b) and (b, a) are kept, so each
	/// side gets its own OnCollisionEnter once per meeting; a pair leaves the set when the two
	/// part.
	/// </summary>
	static readonly HashSet<(GameObject, GameObject)> bumping = new HashSet<(GameObject, GameObject)>();

	public static GameScenePlayLevelManager manager => GameManager.Instance.gameScenePlayLevelManager;

	// Resets the engine, wakes the GameManager in the first scene, then loads "LevelNN": build()
	// makes the tiles and characters, the managers come after them; setup() may change the manager
	// before it wakes.
	public static GameScenePlayLevelManager Play(Action build, int levelNumber = 1, string defaultPlayerName = "PlayerLeo", Action<GameScenePlayLevelManager> setup = null)
	{
		EngineHost.Reset(FirstScene.name);
		touching.Clear();
		bumping.Clear();
		BuildGameManager();
		// One frame so the GameManager has woken before the level scene loads.
		EngineHost.Frame();
		// "00" pads the number with a zero: level 1 loads "Level01", level 12 loads "Level12".
		string scene = "Level" + levelNumber.ToString("00");
		// The loader runs on every load of this scene, so a reload builds the whole level again,
		// in the same order: build first, then the managers.
		EngineHost.RegisterScene(scene, () =>
		{
			build?.Invoke();
			GameScenePlayLevelManager m = Managers(NewLevel(levelNumber, defaultPlayerName));
			setup?.Invoke(m);
		});
		Load(scene);
		return manager;
	}

	// Loads a scene at the end of a frame and runs the next one, so its objects have started.
	public static void Load(string scene)
	{
		SceneManager.LoadScene(scene);
		EngineHost.Frame();
		// Running steps for one frame time calls Contacts once more, so new objects get their
		// first trigger messages before the caller goes on.
		Run(EngineHost.frameTime);
	}

	public static void Reload()
	{
		Load(SceneManager.GetActiveScene().name);
	}

	public static void Run(float seconds)
	{
		// The 1e-4 margin absorbs float rounding. When seconds is a whole number of frames, a
		// clock landing a hair under the end would otherwise run one extra step.
		float end = Time.unscaledTime + seconds - 1e-4f;
		while (Time.unscaledTime < end) Step();
	}

	public static bool RunUntil(Func<bool> done, float maxSeconds = 30f)
	{
		// done is checked before each step, so a condition that is already true costs no frame.
		// The final recheck returns false on a timeout and true when the condition was met on the
		// last step.
		float end = Time.unscaledTime + maxSeconds;
		while (!done() && Time.unscaledTime < end) Step();
		return done();
	}

	static void Step()
	{
		// Contacts runs before the frame, so messages come from the positions the previous frame
		// left and are handled in this one.
		Contacts();
		EngineHost.Frame();
	}

	public static Level NewLevel(int levelNumber, string defaultPlayerName)
	{
		return new Level { name = "Level" + levelNumber.ToString("00"), levelNumber = levelNumber, defaultPlayerName = defaultPlayerName,
			levelName = new[] { Sentence(Dialogue.Locale.es, "El bosque"), Sentence(Dialogue.Locale.en, "The woods") } };
	}

	static Dialogue.LocalizedSentence[] Words(string es, string en)
	{
		return new[] { Sentence(Dialogue.Locale.es, es), Sentence(Dialogue.Locale.en, en) };
	}

	static T Overlay<T>(string name, out GameObject graphics) where T : Component
	{
		T overlay = new GameObject(name).AddComponent<T>();
		graphics = Child(overlay.gameObject, "Graphics");
		return overlay;
	}

	public static GameScenePlayLevelManager Managers(Level level)
	{
		GameScenePlayLevelManager m = new GameObject("GameScenePlayLevelManager").AddComponent<GameScenePlayLevelManager>();
		m.currentLevel = level;
		// After the heroes' Start, which takes user control away.
		m.autoEnablePlayerTime = 0.1f;
		// One scene fader, shared by every overlay manager wired below.
		m.sceneFader = BuildFader();

		GameObject camera = new GameObject("Main Camera") { tag = "MainCamera" };
		camera.AddComponent<Camera>();
		camera.AddComponent<AudioListener>();
		m.mainCamera = camera.AddComponent<CameraController>();

		DialogueManager dialogues = new GameObject("DialogueManager").AddComponent<DialogueManager>();
		dialogues.dialogCanvas = Child(dialogues.gameObject, "DialogCanvas");
		dialogues.dialogueText = Child<TextMeshProUGUI>(dialogues.dialogCanvas, "Text");
		dialogues.skipButton = Child<Button>(dialogues.dialogCanvas, "Skip");
		dialogues.nextButton = Child<Button>(dialogues.dialogCanvas, "Next");
		dialogues.nextButton.gameObject.AddComponent<Image>();
		dialogues.speakerIcon = Child<Image>(dialogues.dialogCanvas, "Speaker");
		dialogues.dialogBox = Child<Image>(dialogues.dialogCanvas, "Box");
		dialogues.defaultRole = Role("Narrator");
		dialogues.defaultContext = new DialogueContext { dialogBox = new Sprite { name = "box" } };
		m.dialogueManager = dialogues;

		GameOverManager gameOver = Overlay<GameOverManager>("GameOverManager", out GameObject gameOverGraphics);
		gameOver.graphicsObject = gameOverGraphics;
		gameOver.sceneFader = m.sceneFader;
		gameOver.playerAvatar = Child<Image>(gameOver.graphicsObject, "Avatar");
		gameOver.textReason = Child<TextMeshProUGUI>(gameOver.graphicsObject, "Reason");
		m.gameOverManager = gameOver;

		PauseManager pause = Overlay<PauseManager>("PauseManager", out GameObject pauseGraphics);
		pause.graphicsObject = pauseGraphics;
		pause.sceneFader = m.sceneFader;
		pause.playerLeft = Child<Image>(pauseGraphics, "Left");
		pause.playerCenter = Child<Image>(pauseGraphics, "Center");
		pause.playerRight = Child<Image>(pauseGraphics, "Right");
		pause.textLevel = Child<TextMeshProUGUI>(pauseGraphics, "Level");
		pause.localizedSentences = Words("Nivel", "Level");
		m.pauseManager = pause;

		CompleteLevelManager complete = Overlay<CompleteLevelManager>("CompleteLevelManager", out GameObject completeGraphics);
		complete.graphicsObject = completeGraphics;
		complete.sceneFader = m.sceneFader;
		complete.levelCompletedObject = Child(completeGraphics, "LevelCompleted");
		complete.pathCompletedObject = Child(completeGraphics, "PathCompleted");
		complete.playerLeft = Child<Image>(completeGraphics, "Left");
		complete.playerCenter = Child<Image>(completeGraphics, "Center");
		complete.playerRight = Child<Image>(completeGraphics, "Right");
		complete.titleLevel = Child<Image>(complete.levelCompletedObject, "Title");
		complete.titlePath = Child<Image>(complete.pathCompletedObject, "Title");
		complete.textLevel = Child<TextMeshProUGUI>(complete.levelCompletedObject, "Text");
		complete.textPath = Child<TextMeshProUGUI>(complete.pathCompletedObject, "Text");
		complete.localizedSpritesLevel = new[] { LocalizedSprite(Dialogue.Locale.es, "nivel-completado"), LocalizedSprite(Dialogue.Locale.en, "level-completed") };
		complete.localizedSpritesPath = new[] { LocalizedSprite(Dialogue.Locale.es, "camino-completado"), LocalizedSprite(Dialogue.Locale.en, "path-completed") };
		complete.localizedLevelSentences = Words("Nivel", "Level");
		complete.localizedPathSentences = Words("Camino", "Path");
		m.completeLevelManager = complete;

		GameCompletedManager completed = Overlay<GameCompletedManager>("GameCompletedManager", out GameObject completedGraphics);
		completed.graphicsObject = completedGraphics;
		completed.sceneFader = m.sceneFader;
		completed.title = Child<Image>(completedGraphics, "Title");
		completed.localizedTitles = new[] { LocalizedSprite(Dialogue.Locale.es, "juego-completado"), LocalizedSprite(Dialogue.Locale.en, "game-completed") };
		m.gameCompletedManager = completed;

		m.gamePlayUIManager = GamePlayUI();
		return m;
	}

	static GamePlayUIManager GamePlayUI()
	{
		GamePlayUIManager ui = new GameObject("GamePlayUIManager").AddComponent<GamePlayUIManager>();
		ui.graphicsObject = Child(ui.gameObject, "Graphics");
		ui.textLevel = Child<TextMeshProUGUI>(ui.graphicsObject, "Level");
		ui.localizedSentences = Words("Nivel", "Level");
		ui.controlsPanel = Child(ui.graphicsObject, "Controls");
		Button Pad(string name)
		{
			Button button = Child<Button>(ui.controlsPanel, name);
			button.gameObject.AddComponent<Animator>();
			return button;
		}
		ui.buttonFront = Pad("Front");
		ui.buttonBack = Pad("Back");
		ui.buttonLeft = Pad("Left");
		ui.buttonRight = Pad("Right");
		for (int i = 0; i < 3; i++)
		{
			GameObject slotObject = Child(ui.graphicsObject, "Slot" + i);
			// The slots are stacked 100 apart: Slot0 at y = 0, Slot1 at -100 and Slot2 at -200.
			slotObject.AddComponent<RectTransform>().localPosition = new Vector3(0, -100 * i, 0);
			PlayerSlot slot = slotObject.AddComponent<PlayerSlot>();
			slot.container = Child(slotObject, "Container");
			slot.image = Child<Image>(slot.container, "Avatar");
			slot.text = Child<TextMeshProUGUI>(slot.container, "Countdown");
			slot.animator = slotObject.AddComponent<Animator>();
			ui.playerSlots.Add(slot);
		}
		return ui;
	}

	public static CharacterRole Role(string name, int health = 1)
	{
		// uid is the lower-cased name, so "Leo" becomes "leo". The sprites are named name-avatar
		// and name-dead, names that the game-over checks read back.
		return new CharacterRole { uid = name.ToLowerInvariant(), name = name, health = health,
			avatar = new Sprite { name = name + "-avatar" }, deadAvatar = new Sprite { name = name + "-dead" } };
	}

	// A tile of the grid at cell (x, z), its top at height y; its floor checks find the neighbours.
	public static GroundTile Tile(int x, int z, float y = 0f)
	{
		GameObject go = new GameObject("Tile" + x + "_" + z);
		BoxCollider box = go.AddComponent<BoxCollider>();
		// The box spans from 1 below the tile's y up to y itself, so its top face is the tile's
		// surface. GroundPosition, the child at local zero, marks that surface for characters.
		box.center = new Vector3(0, -0.5f, 0);
		box.size = new Vector3(Box, 1, Box);
		go.AddComponent<Rigidbody>().isKinematic = true;
		GroundTile tile = go.AddComponent<GroundTile>();
		tile.groundPosition = Child(go, "GroundPosition").transform;
		GameObject checks = new GameObject("FloorChecks");
		void Check(GroundTileFloorCheck.ColliderType type, Vector3 at)
		{
			GroundTileFloorCheck check = Child<GroundTileFloorCheck>(checks, type.ToString());
			check.colliderType = type;
			check.transform.localPosition = at;
		}
		// The offsets are relative to the FloorChecks root: each check is one cell out and half a
		// unit below the top, inside a neighbour tile's box of the same height. With the root at
		// Tile(3, 0), the right check lies at (40, -0.5, 0), in Tile(4, 0)'s box.
		Check(GroundTileFloorCheck.ColliderType.front, new Vector3(0, -0.5f, Box));
		Check(GroundTileFloorCheck.ColliderType.back, new Vector3(0, -0.5f, -Box));
		Check(GroundTileFloorCheck.ColliderType.left, new Vector3(-Box, -0.5f, 0));
		Check(GroundTileFloorCheck.ColliderType.right, new Vector3(Box, -0.5f, 0));
		tile.prefabFloorChecks = EngineHost.Prefab(checks);
		go.transform.position = new Vector3(x * Box, y, z * Box);
		return tile;
	}

	// A row of tiles from cell x0 to x1 at z.
	public static GroundTile[] Row(int x0, int x1, int z = 0)
	{
		// x1 must not be below x0. Row(0, 4) gives five tiles, and index i holds cell x0 + i.
		GroundTile[] tiles = new GroundTile[x1 - x0 + 1];
		for (int x = x0; x <= x1; x++) tiles[x - x0] = Tile(x, z);
		return tiles;
	}

	// A box of the scenery layer filling cell (x, z): it blocks the side colliders touching it.
	public static GameObject Wall(int x, int z)
	{
		GameObject wall = new GameObject("Wall" + x + "_" + z) { layer = SceneryLayer };
		// Centred at height Box / 2 = 5 with a 10-unit cube, the wall fills y 0 to 10. That is
		// above tile tops, where the side movement colliders sit at height 1.
		wall.transform.position = new Vector3(x * Box, Box / 2, z * Box);
		wall.AddComponent<BoxCollider>().size = new Vector3(Box, Box, Box);
		return wall;
	}

	static Character Body(string name, GroundTile tile, CharacterRole role, out GameObject statusPlaceholder)
	{
		GameObject go = new GameObject(name);
		Character character = go.AddComponent<Character>();
		character.role = role;
		character.uid = role.uid;
		MovementHandler movement = go.AddComponent<MovementHandler>();
		movement.sceneryLayers = 1 << SceneryLayer;
		movement.avatarObject = Child(go, "Avatar");
		movement.avatarContainerAnimator = movement.avatarObject.AddComponent<Animator>();
		movement.avatarObjectBackTransform = Child(movement.avatarObject, "Back").transform;
		movement.avatarObjectBackTransform.localPosition = new Vector3(0, 0, -Box * 0.6f);
		statusPlaceholder = Child(go, "StatusPlaceholder");
		go.transform.position = tile.groundPosition.position;
		return character;
	}

	static GameObject MovementColliders()
	{
		GameObject root = new GameObject("MovementColliders");
		void Side(MovementCollider.ColliderType type, Vector3 at)
		{
			MovementCollider side = Child<MovementCollider>(root, type.ToString());
			side.colliderType = type;
			side.transform.localPosition = at;
		}
		// The bottom sensor is 0.25 below the feet, inside the box of the tile stood on. The side
		// sensors are 6 units out at height 1, inside the neighbouring cell but above the tile
		// tops, so they meet walls and not floors.
		Side(MovementCollider.ColliderType.bottom, new Vector3(0, -0.25f, 0));
		Side(MovementCollider.ColliderType.front, new Vector3(0, 1, Box * 0.6f));
		Side(MovementCollider.ColliderType.back, new Vector3(0, 1, -Box * 0.6f));
		Side(MovementCollider.ColliderType.left, new Vector3(-Box * 0.6f, 1, 0));
		Side(MovementCollider.ColliderType.right, new Vector3(Box * 0.6f, 1, 0));
		return EngineHost.Prefab(root);
	}

	static GameObject StatusPrefab()
	{
		GameObject status = new GameObject("Status");
		Child<Animator>(status, "Icons");
		return EngineHost.Prefab(status);
	}

	// PlayerLeo, PlayerAmy or PlayerSam standing on the tile.
	public static Player Hero(string name, GroundTile tile, CharacterRole role = null)
	{
		// "PlayerLeo" gets Role("Leo"), matching the "Leo-dead" sprite name, whereas Foe uses the
		// name unchanged.
		Character character = Body(name, tile, role ?? Role(name.Replace("Player", "")), out GameObject placeholder);
		character.gameObject.AddComponent<AudioListener>().enabled = false;
		Player player = character.gameObject.AddComponent<Player>();
		player.prefabMovementColliders = MovementColliders();
		player.prefabPlayerStatus = StatusPrefab();
		player.playerStatusPlaceholder = placeholder;
		return player;
	}

	public static Enemy Foe(string name, GroundTile tile, CharacterRole role = null)
	{
		Character character = Body(name, tile, role ?? Role(name), out GameObject placeholder);
		Enemy enemy = character.gameObject.AddComponent<Enemy>();
		enemy.prefabMovementColliders = MovementColliders();
		enemy.prefabEnemyStatus = StatusPrefab();
		enemy.enemyStatusPlaceholder = placeholder;
		return enemy;
	}

	// Moves the character onto the tile and reports the contacts as the engine would.
	public static void Place(Component character, GroundTile tile)
	{
		// Contacts runs at once, without a frame, so the enter messages for the new tile arrive
		// before the caller's next line.
		character.transform.position = tile.groundPosition.position;
		Contacts();
	}

	// -------------------------------------------------------------------------------------------
	// The engine's physics, reduced to what the level needs.

	static bool Contains(BoxCollider box, Vector3 point)
	{
		// Moves the point into the box's local frame with the inverse rotation and the centre,
		// then compares it with half the size plus 1e-3. A point on a face, like feet on a top,
		// therefore counts as inside. The transform's scale is not applied.
		Vector3 local = Quaternion.Inverse(box.transform.rotation) * (point - box.transform.position) - box.center;
		Vector3 half = box.size * 0.5f;
		return Mathf.Abs(local.x) <= half.x + 1e-3f && Mathf.Abs(local.y) <= half.y + 1e-3f && Mathf.Abs(local.z) <= half.z + 1e-3f;
	}

	static List<BoxCollider> Boxes()
	{
		List<BoxCollider> boxes = new List<BoxCollider>();
		foreach (BoxCollider box in UnityEngine.Object.FindObjectsOfType(typeof(BoxCollider)))
		{
			Rigidbody body = box.GetComponent<Rigidbody>();
			// A Rigidbody with detectCollisions off removes its box from every check. That is how
			// a sunk or invisible tile stops holding characters and sensors.
			if (box.enabled && (body == null || body.detectCollisions)) boxes.Add(box);
		}
		return boxes;
	}

	static void Sense(Component sensor, GameObject owner, List<BoxCollider> boxes)
	{
		HashSet<Collider> now = new HashSet<Collider>();
		foreach (BoxCollider box in boxes)
		{
			// A sensor tests a single point, its own position. Boxes on the owner's own object are
			// skipped, so a character never touches itself.
			if (box.gameObject != owner && Contains(box, sensor.transform.position)) now.Add(box);
		}
		// before is null on a sensor's first step, so every contact then counts as an enter and no
		// exits are checked.
		touching.TryGetValue(sensor, out HashSet<Collider> before);
		touching[sensor] = now;
		foreach (Collider c in now)
		{
			if (before == null || !before.Contains(c)) sensor.SendMessage("OnTriggerEnter", c, SendMessageOptions.DontRequireReceiver);
		}
		if (before == null) return;
		foreach (Collider c in before)
		{
			// Colliders destroyed since the last step are skipped, because a destroyed Unity
			// object tests false.
			if (!now.Contains(c) && c) sensor.SendMessage("OnTriggerExit", c, SendMessageOptions.DontRequireReceiver);
		}
	}

	public static void Contacts()
	{
		List<BoxCollider> boxes = Boxes();
		MovementHandler[] movers = (MovementHandler[])UnityEngine.Object.FindObjectsOfType(typeof(MovementHandler));
		// Landing: a character whose feet touch no box falls onto the highest top below them.
		foreach (MovementHandler mover in movers)
		{
			// Feet are 0.25 below the position. For each box, a probe goes 0.25 below its top at
			// the feet's x and z; of the probes below the feet that fall inside their box, the
			// highest sets the new height. Example: a character at y = 5 over a tile with its top
			// at 0 has feet at 4.75, which are in no box. The probe at -0.25 lies in the tile, so
			// the character drops to y = 0 in one step.
			Vector3 feet = mover.transform.position + new Vector3(0, -0.25f, 0);
			if (boxes.Exists(b => Contains(b, feet))) continue;
			float top = float.NegativeInfinity;
			foreach (BoxCollider box in boxes)
			{
				Vector3 under = feet;
				under.y = box.transform.position.y + box.center.y + box.size.y / 2 - 0.25f;
				if (under.y < feet.y && Contains(box, under)) top = Mathf.Max(top, under.y + 0.25f);
			}
			if (top > float.NegativeInfinity) mover.transform.position = new Vector3(mover.transform.position.x, top, mover.transform.position.z);
		}
		// Sensors of inactive objects drop their contacts without messages, as the engine does.
		foreach (Component sensor in new List<Component>(touching.Keys))
		{
			// Once removed, the sensor's later contacts count as new, so it gets fresh enter
			// messages when active again.
			if (!sensor || !sensor.gameObject.activeInHierarchy) touching.Remove(sensor);
		}
		foreach (MovementCollider mc in UnityEngine.Object.FindObjectsOfType(typeof(MovementCollider)))
		{
			Sense(mc, mc.movementScript != null ? mc.movementScript.gameObject : null, boxes);
		}
		foreach (GroundTileFloorCheck check in UnityEngine.Object.FindObjectsOfType(typeof(GroundTileFloorCheck)))
		{
			Sense(check, check.groundTileScript != null ? check.groundTileScript.gameObject : null, boxes);
		}
		// Two characters in one cell collide, once a meeting.
		foreach (MovementHandler a in movers)
		{
			foreach (MovementHandler b in movers)
			{
				if (a == b) continue;
				Vector3 d = a.transform.position - b.transform.position;
				// The two must be less than 6 units apart horizontally and less than 5 vertically.
				// Tiles are 10 apart, so only characters in the same cell meet.
				bool near = new Vector2(d.x, d.z).magnitude < Box * 0.6f && Mathf.Abs(d.y) < Box / 2;
				// Add returns false for a pair already in contact, so an overlap that lasts sends
				// nothing more.
				if (near && bumping.Add((a.gameObject, b.gameObject)))
				{
					a.SendMessage("OnCollisionEnter", new Collision(b.gameObject), SendMessageOptions.DontRequireReceiver);
				}
				else if (!near)
				{
					bumping.Remove((a.gameObject, b.gameObject));
				}
			}
		}
	}
}
