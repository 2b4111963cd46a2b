/*
 * Checks the screens around the levels: main menu, settings, scene fades, the level map, and the
 * quality and platform switches. It also checks GameManager's stored choices, AudioManager and
 * DisplayedDialogues. Each test resets the host through StartScene, which also builds a
 * GameManager. It then builds the scene's manager by hand with the Build helpers, filling every
 * field the manager reads. Where a test stores PlayerPrefs, it does so after the reset and before
 * the first EngineHost.Frame. The test then drives the host with frames, timed runs, mouse, touch
 * and axis input, and reads the OpenURL and LoadScene lines in its log.
 */
using System;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using TMPro;
using Xunit;

// Jobs 2-5, 34 and 35: main menu, settings, scene fades, the level map and the quality switches.
public class FrontEndTests
{
	static GameManager StartScene(string scene)
	{
		EngineHost.Reset(scene);
		return FirstScene.BuildGameManager();
	}

	static string ActiveScene()
	{
		return SceneManager.GetActiveScene().name;
	}

	/// <summary>
	/// Appends a NamedAudio backed by a new child AudioSource. The array is passed by ref, so
	/// Array.Resize replaces the manager's field itself with the longer array. The list must not be
	/// null, since its Length is read. Example: with sounds empty, adding tick leaves one entry
	/// named tick.
	/// </summary>
	static AudioSource AddAudio(GameManager gameManager, ref AudioManager.NamedAudio[] list, string name)
	{
		AudioSource source = FirstScene.Child<AudioSource>(gameManager.gameObject, name);
		Array.Resize(ref list, list.Length + 1);
		list[list.Length - 1] = new AudioManager.NamedAudio { name = name, audioSource = source };
		return source;
	}

	/// <summary>
	/// The play button gets an Animator because the menu sets its starred bool. The subtitles come
	/// in Spanish and English so the chosen sprite shows which locale was picked.
	/// </summary>
	static MainMenuManager BuildMainMenu()
	{
		MainMenuManager menu = new GameObject("MainMenuManager").AddComponent<MainMenuManager>();
		menu.sceneFader = FirstScene.BuildFader();
		menu.userImage = FirstScene.Child<Image>(menu.gameObject, "UserImage");
		menu.panelLogin = FirstScene.Child(menu.gameObject, "PanelLogin");
		menu.panelLoginButton = FirstScene.Child(menu.panelLogin, "PanelLoginButton");
		menu.panelExternal = FirstScene.Child(menu.gameObject, "PanelExternal");
		menu.playButton = FirstScene.Child<Button>(menu.gameObject, "PlayButton");
		menu.playButton.gameObject.AddComponent<Animator>();
		menu.subtitle = FirstScene.Child<Image>(menu.gameObject, "Subtitle");
		menu.localizedSubtitles = new Dialogue.LocalizedSprite[] {
			FirstScene.LocalizedSprite(Dialogue.Locale.es, "subtitulo"), FirstScene.LocalizedSprite(Dialogue.Locale.en, "subtitle") };
		return menu;
	}

	/// <summary>
	/// The Image goes on the button's own GameObject, where Selectable.image falls back to it;
	/// Sprites reads the button's state from it.
	/// </summary>
	static Button SettingsButton(SettingsMenuManager settings, string name)
	{
		Button button = FirstScene.Child<Button>(settings.gameObject, name);
		button.gameObject.AddComponent<Image>();
		return button;
	}

	static SettingsMenuManager BuildSettings()
	{
		SettingsMenuManager settings = new GameObject("SettingsMenuManager").AddComponent<SettingsMenuManager>();
		settings.sceneFader = FirstScene.BuildFader();
		settings.langESButton = SettingsButton(settings, "LangES");
		settings.langENButton = SettingsButton(settings, "LangEN");
		settings.muteButton = SettingsButton(settings, "Mute");
		settings.unmuteButton = SettingsButton(settings, "Unmute");
		settings.enableHDButton = SettingsButton(settings, "EnableHD");
		settings.disableHDButton = SettingsButton(settings, "DisableHD");
		settings.title = FirstScene.Child<Image>(settings.gameObject, "Title");
		settings.qualityText = FirstScene.Child<TextMeshProUGUI>(settings.gameObject, "QualityText");
		settings.soundsText = FirstScene.Child<TextMeshProUGUI>(settings.gameObject, "SoundsText");
		settings.languageText = FirstScene.Child<TextMeshProUGUI>(settings.gameObject, "LanguageText");
		settings.localizedTitles = new Dialogue.LocalizedSprite[] {
			FirstScene.LocalizedSprite(Dialogue.Locale.es, "ajustes"), FirstScene.LocalizedSprite(Dialogue.Locale.en, "settings") };
		settings.localizedLanguage = new Dialogue.LocalizedSentence[] {
			FirstScene.Sentence(Dialogue.Locale.es, "Idioma"), FirstScene.Sentence(Dialogue.Locale.en, "Language") };
		// Eight sprites, an on and an off one for each of es, en, cross and check; each is named
		// as its entry, so a button's state reads back as a name like esOn.
		settings.availableSprites = Array.ConvertAll(
			new[] { "esOn", "esOff", "enOn", "enOff", "crossOn", "crossOff", "checkOn", "checkOff" },
			name => new SettingsMenuManager.MenuSprite { name = name, sprite = new Sprite { name = name } });
		return settings;
	}

	/// <summary>
	/// Sprite names in argument order; a button whose image has no sprite would throw here.
	/// </summary>
	static string[] Sprites(params Button[] buttons)
	{
		return Array.ConvertAll(buttons, button => button.image.sprite.name);
	}

	/// <summary>
	/// Creates a button named Level plus the two-digit number, at x along its zone's path. It gets
	/// one sprite per LevelStatus, named after the status, so the sprite name reveals the status.
	/// Example: number 2 gives Level02.
	/// </summary>
	static LevelButton BuildLevelButton(GameObject path, int number, float x)
	{
		GameObject go = FirstScene.Child(path, "Level" + number.ToString("00"));
		go.tag = "Level";
		go.transform.localPosition = new Vector3(x, 0f, 0f);
		go.AddComponent<Animator>();
		go.AddComponent<SpriteRenderer>();
		go.AddComponent<BoxCollider>();
		LevelButton button = go.AddComponent<LevelButton>();
		button.textNumber = FirstScene.Child<TextMeshPro>(go, "Number");
		button.level = new Level { name = go.name, levelNumber = number };
		button.levelSprites = Array.ConvertAll((Level.LevelStatus[])Enum.GetValues(typeof(Level.LevelStatus)),
			status => new LevelButton.LevelSpriteStatus { status = status, sprite = new Sprite { name = status.ToString() } });
		return button;
	}

	static MapZone BuildZone(GameObject map, string name, Vector3 position, int minLevel, int maxLevel)
	{
		MapZone zone = FirstScene.Child<MapZone>(map, name);
		zone.minLevel = minLevel;
		zone.maxLevel = maxLevel;
		zone.marker = FirstScene.Child<SpriteRenderer>(zone.gameObject, "Marker");
		zone.path = FirstScene.Child(zone.gameObject, "Path");
		// Only a zone's first three levels get buttons, 1.5 apart from 1.5 left of the path.
		// Example: minLevel 1 puts Level01 at -1.5, Level02 at 0 and Level03 at 1.5; AmyZone, 6 to
		// 10, gets 6 to 8.
		for (int level = minLevel; level <= Math.Min(maxLevel, minLevel + 2); level++)
		{
			BuildLevelButton(zone.path, level, (level - minLevel - 1) * 1.5f);
		}
		zone.transform.position = position;
		return zone;
	}

	// The map scene: camera, manager, a far zone (levels 6-10) and the first zone (levels 1-3 shown) at (3, 2).
	static GameSceneLevelSelectorManager BuildMap()
	{
		GameObject cameraObject = new GameObject("MapCamera");
		// Tagged MainCamera so the tests can read its orthographicSize through Camera.main.
		cameraObject.tag = "MainCamera";
		cameraObject.transform.position = new Vector3(0f, 0f, -10f);
		cameraObject.AddComponent<Camera>();
		GameSceneLevelSelectorManager map = new GameObject("LevelSelectorManager").AddComponent<GameSceneLevelSelectorManager>();
		map.mainCamera = cameraObject.AddComponent<CameraPointController>();
		map.sceneFader = FirstScene.BuildFader();
		map.necromancer = new GameObject("Necromancer");
		map.mapObject = new GameObject("Map");
		map.mapBG = FirstScene.Child<SpriteRenderer>(map.mapObject, "Background");
		BuildZone(map.mapObject, "AmyZone", new Vector3(-6f, 0f, 0f), 6, 10);
		// With bestLevel 2 the map is expected to move by minus this zone's (3, 2), which puts
		// Level02 at the origin.
		BuildZone(map.mapObject, "LeoZone", new Vector3(3f, 2f, 0f), 1, 5);
		return map;
	}

	static LevelButton MapButton(string name)
	{
		return GameObject.Find(name).GetComponent<LevelButton>();
	}

	/// <summary>
	/// Press on one frame and release on the next at the same point, so a button sees a click with
	/// no drag between.
	/// </summary>
	static void Tap(Vector3 screenPosition)
	{
		EngineHost.SetMouse(screenPosition, true);
		EngineHost.Frame();
		EngineHost.SetMouse(screenPosition, false);
		EngineHost.Frame();
	}

	[Fact]
	public void MainMenuButtonsFadeToTheirScenesAndTheStoreButtonsOpenTheirUrls()
	{
		GameManager gameManager = StartScene("MainMenu");
		MainMenuManager menu = BuildMainMenu();
		EngineHost.Frame();

		Assert.True(menu.panelExternal.activeSelf);
		Assert.False(menu.panelLogin.activeSelf);
		Assert.True(menu.playButton.GetComponent<Animator>().bools["starred"]);
		Assert.Equal("subtitle", menu.subtitle.sprite.name);
		menu.AppleStore();
		menu.GoogleStore();
		// The portal URL gets the locale code appended, en here, as the English subtitle also
		// shows.
		menu.SelrivoWeb();
		Assert.Equal(new[] { "OpenURL: " + gameManager.urlAppleStore, "OpenURL: " + gameManager.urlGooglePlay, "OpenURL: " + gameManager.urlPortal + "en" },
			EngineHost.log.FindAll(line => line.StartsWith("OpenURL")));

		(Action<MainMenuManager> press, string scene)[] buttons = {
			(m => m.Play(), "LevelSelector"), (m => m.Settings(), "Settings"), (m => m.Credits(), "Credits"),
			(m => m.Achievements(), "Achievements"), (m => m.ViewIntro(), "Intro") };
		// Each button gets a fresh scene and menu because a press fades out of MainMenu; the scene
		// name labels a failed assertion.
		foreach (var (press, scene) in buttons)
		{
			StartScene("MainMenu");
			menu = BuildMainMenu();
			EngineHost.Frame();
			press(menu);
			Assert.True(EngineHost.RunUntil(() => ActiveScene() == scene, 3f), scene);
		}
	}

	[Fact]
	public void SettingsShowTheStoredChoicesAndStoreTheNewOnesReloadingOnALanguageChange()
	{
		StartScene("Settings");
		PlayerPrefs.SetString("userLocale", "es");
		PlayerPrefs.SetInt("userSound", 1);
		PlayerPrefs.SetInt("userLowQuality", 0);
		SettingsMenuManager settings = BuildSettings();
		// A later load of Settings rebuilds the manager, so a reload shows up as a new settings
		// object.
		EngineHost.RegisterScene("Settings", () => settings = BuildSettings());
		EngineHost.Frames(3);

		// Spanish, sound on and high quality stored give es on, en off, the mute cross off, the
		// unmute check on, enable HD on and disable HD off.
		Assert.Equal(new[] { "esOn", "enOff", "crossOff", "checkOn", "checkOn", "crossOff" }, Sprites(settings.langESButton, settings.langENButton,
			settings.muteButton, settings.unmuteButton, settings.enableHDButton, settings.disableHDButton));
		Assert.Equal("ajustes", settings.title.sprite.name);
		// Starting with the stored choices must not reload the scene.
		Assert.DoesNotContain("LoadScene: Settings", EngineHost.log);

		// Mute and DisableHD store at once; only the language change reloads the scene, with the
		// loading title shown meanwhile.
		settings.Mute();
		settings.DisableHD();
		settings.SelectENLang();
		Assert.Equal("en", PlayerPrefs.GetString("userLocale"));
		Assert.Equal(0, PlayerPrefs.GetInt("userSound"));
		Assert.Equal(1, PlayerPrefs.GetInt("userLowQuality"));
		Assert.Equal("loading", GameManager.Instance.notificationsManager.loadingTitle.sprite.name);
		SettingsMenuManager before = settings;
		Assert.True(EngineHost.RunUntil(() => settings != before, 3f));
		EngineHost.Frames(2);
		Assert.Equal(new[] { "esOff", "enOn", "crossOn", "checkOff", "checkOff", "crossOn" }, Sprites(settings.langESButton, settings.langENButton,
			settings.muteButton, settings.unmuteButton, settings.enableHDButton, settings.disableHDButton));
		Assert.Equal("settings", settings.title.sprite.name);
		Assert.Equal("Language", settings.languageText.text);

		// Choosing English again changes nothing, so after 2 s the log still holds one LoadScene
		// of Settings.
		settings.SelectENLang();
		EngineHost.Run(2f);
		Assert.Single(EngineHost.log.FindAll(line => line == "LoadScene: Settings"));
		settings.Back();
		Assert.True(EngineHost.RunUntil(() => ActiveScene() == "MainMenu", 3f));
	}

	[Fact]
	public void FadeToShowsTheLoadingPanelLoadsTheSceneAndTheNextFaderHidesIt()
	{
		GameManager gameManager = StartScene("MainMenu");
		SceneFader fader = FirstScene.BuildFader();
		SceneFader next = null;
		EngineHost.RegisterScene("Credits", () => next = FirstScene.BuildFader());
		EngineHost.Run(1.5f);
		// Alpha 0 after 1.5 s means the opening fade-in has finished.
		Assert.Equal(0f, fader.image.color.a);

		fader.FadeTo("Credits");
		// Half a second into FadeTo the old scene is still active. The load follows with the old
		// fader opaque and the loading panel up.
		EngineHost.Run(0.5f);
		Assert.Equal("MainMenu", ActiveScene());
		Assert.True(EngineHost.RunUntil(() => next != null, 1f));
		Assert.Equal("Credits", ActiveScene());
		Assert.Equal(1f, fader.image.color.a);
		Assert.True(gameManager.notificationsManager.panelLoading.activeSelf);

		// One frame later the panel is hidden, and within 1.2 s the new fader is at alpha 0;
		// GameManager outlives the load.
		EngineHost.Frame();
		Assert.False(gameManager.notificationsManager.panelLoading.activeSelf);
		EngineHost.Run(1.2f);
		Assert.Equal(0f, next.image.color.a);
		Assert.True(gameManager);
	}

	// Jobs 5 and 34
	[Fact]
	public void LevelMapCentresTheBestZoneAndATapOnTheNextLevelLoadsIt()
	{
		GameManager gameManager = StartScene("LevelSelector");
		// bestLevel 2 makes Level02 the next level and LeoZone, which holds it, the zone to
		// centre. currentLevel 3 is expected to reach the dialogues record.
		PlayerPrefs.SetInt("bestLevel", 2);
		PlayerPrefs.SetInt("currentLevel", 3);
		AudioSource tick = AddAudio(gameManager, ref gameManager.audioManager.sounds, "tick");
		GameSceneLevelSelectorManager map = BuildMap();
		EngineHost.Frame();

		Assert.True(map.mapObject.transform.position == new Vector3(-3f, -2f, 0f));
		Assert.Equal(4f, Camera.main.orthographicSize);
		Assert.Equal(3, gameManager.displayedDialogues.GetLevel());
		LevelButton next = MapButton("Level02");
		// Statuses follow bestLevel 2: level 1 played, 2 next, 3 blocked. Only the next one gets
		// the best-level bool and the next sprite.
		Assert.Equal(new[] { "played", "next", "blocked" }, Array.ConvertAll(new[] { "Level01", "Level02", "Level03" }, name => MapButton(name).level.status.ToString()));
		Assert.True(next.GetComponent<Animator>().bools["best-level"]);
		Assert.Equal("next", next.GetComponent<SpriteRenderer>().sprite.name);

		// This point is expected to hit Level02 at the origin: it hovers, fires click, plays tick
		// and loads its scene.
		Tap(new Vector3(400f, 300f, 0f));
		Assert.True(next.GetComponent<Animator>().bools["hover"]);
		Assert.Contains("click", next.GetComponent<Animator>().triggers);
		Assert.True(tick.isPlaying);
		Assert.True(EngineHost.RunUntil(() => ActiveScene() == "Level02", 2f));
	}

	[Fact]
	public void QualityAndPlatformSwitchesFollowTheStoredChoice()
	{
		// Runs once with low quality stored and once without, each in a fresh Level01.
		foreach (bool low in new[] { true, false })
		{
			StartScene("Level01");
			PlayerPrefs.SetInt("userLowQuality", low ? 1 : 0);
			GameObject hide = new GameObject("HDParticles");
			hide.AddComponent<LowQualityHide>();
			LowQualityShow show = new GameObject("ShowSwitch").AddComponent<LowQualityShow>();
			show.target = new GameObject("FlatShadow");
			LowQualityShowHide both = new GameObject("ShowHideSwitch").AddComponent<LowQualityShowHide>();
			both.showTargetLow = new GameObject("LowTree");
			both.hideTargetLow = new GameObject("HDTree");
			PlatformShowHide platform = new GameObject("PlatformSwitch").AddComponent<PlatformShowHide>();
			platform.platform = RuntimePlatform.Android;
			platform.trueShowTarget = new GameObject("AndroidButton");
			platform.falseShowTarget = new GameObject("OtherButton");
			EngineHost.Frame();

			// After one frame, LowQualityHide has turned its own object off in low quality and
			// LowQualityShow shows its target only then. The show/hide switch does both ways.
			Assert.Equal(new[] { !low, low, low, !low }, new[] { hide.activeSelf, show.target.activeSelf, both.showTargetLow.activeSelf, both.hideTargetLow.activeSelf });
			Assert.True(platform.trueShowTarget.activeSelf);
			Assert.False(platform.falseShowTarget.activeSelf);
			EngineHost.Run(0.6f);
			// 0.6 s later the objects left inactive have been destroyed: each == null is true
			// exactly for those seen inactive, plus the other-platform button.
			Assert.Equal(new[] { low, !low, !low, low, true }, new[] { hide == null, show.target == null, both.showTargetLow == null, both.hideTargetLow == null, platform.falseShowTarget == null });
		}
	}

	[Fact]
	public void GameManagerLoadsTheStoredChoicesAndPersistsTheLocaleReportingOnlyChanges()
	{
		GameManager gameManager = StartScene(FirstScene.name);
		PlayerPrefs.SetString("userLocale", "es");
		PlayerPrefs.SetInt("userSound", 0);
		PlayerPrefs.SetInt("userLowQuality", 1);
		PlayerPrefs.SetInt("bestLevel", 7);
		PlayerPrefs.SetInt("currentLevel", 6);
		EngineHost.Frame();

		Assert.Equal(Dialogue.Locale.es, gameManager.locale);
		Assert.False(gameManager.soundsOn);
		Assert.True(gameManager.lowQuality);
		Assert.Equal(7, gameManager.bestLevel);
		Assert.Equal(6, gameManager.currentLevel);

		// Returns true only on a change and stores it: es to es gives false, es to en true with en
		// stored, en again false.
		Assert.False(gameManager.PersistUserLocaleConfig(Dialogue.Locale.es));
		Assert.True(gameManager.PersistUserLocaleConfig(Dialogue.Locale.en));
		Assert.Equal("en", PlayerPrefs.GetString("userLocale"));
		Assert.False(gameManager.PersistUserLocaleConfig(Dialogue.Locale.en));

		gameManager.bestLevel = 8;
		gameManager.currentLevel = 7;
		gameManager.PersistGameUserConfig();
		Assert.Equal(8, PlayerPrefs.GetInt("bestLevel"));
		Assert.Equal(7, PlayerPrefs.GetInt("currentLevel"));
		EngineHost.RegisterScene("MainMenu", () => { });
		// Loading MainMenu keeps the same GameManager as Instance, still alive.
		SceneManager.LoadScene("MainMenu");
		EngineHost.Frame();
		Assert.Same(gameManager, GameManager.Instance);
		Assert.True(gameManager);
	}

	[Fact]
	public void AudioManagerPlaysOnlyKnownNamesWhileSoundIsOnAndNotMuted()
	{
		GameManager gameManager = StartScene("Level25");
		AudioManager audio = gameManager.audioManager;
		AudioSource tick = AddAudio(gameManager, ref audio.sounds, "tick");
		AudioSource success = AddAudio(gameManager, ref audio.themes, "success");
		AudioSource low = AddAudio(gameManager, ref audio.themes, "theme_low");
		EngineHost.Frame();

		// Empty, null and unknown names do nothing and throw nothing.
		audio.PlaySound("");
		audio.PlaySound(null);
		audio.PlaySound("unknown");
		audio.PlayTheme("unknown");
		audio.PlaySound("tick");
		audio.PlayTheme("success");
		Assert.True(tick.isPlaying && success.isPlaying);
		// Playing theme_low in channel 0 replaces the running success theme.
		audio.PlayThemeInChannel("theme_low", 0);
		Assert.False(success.isPlaying);
		Assert.True(low.isPlaying);

		// TempMute stops what plays and blocks new sounds; unmuting resumes the theme and leaves
		// soundsOn true.
		audio.TempMute(true);
		Assert.False(tick.isPlaying || low.isPlaying);
		audio.PlaySound("tick");
		Assert.False(tick.isPlaying);
		audio.TempMute(false);
		Assert.True(low.isPlaying);
		Assert.True(gameManager.soundsOn);

		audio.PlayThemeInChannel(string.Empty, 0);
		Assert.False(low.isPlaying);
		audio.PlaySound("tick");
		audio.StopAll();
		Assert.False(tick.isPlaying);

		audio.PlayTheme("success");
		// Turning sound off through PersistUserSoundConfig stops the theme and keeps later sounds
		// and themes from starting.
		gameManager.PersistUserSoundConfig(false);
		Assert.False(success.isPlaying);
		audio.PlaySound("tick");
		audio.PlayTheme("success");
		Assert.False(tick.isPlaying || success.isPlaying);
	}

	[Fact]
	public void DisplayedDialoguesResetTiesTheRecordToTheCurrentLevel()
	{
		GameManager gameManager = StartScene("Level04");
		EngineHost.Frame();
		DisplayedDialogues record = gameManager.displayedDialogues;
		Dialogue dialogue = new Dialogue();
		dialogue.SetUid("TriggerLevel04");

		gameManager.currentLevel = 4;
		// Reset ties the record to currentLevel and clears it, so after the move to level 5 the
		// level 4 dialogue counts as not shown.
		record.Reset();
		Assert.Equal(4, record.GetLevel());
		Assert.False(record.AlreadyDisplayed(dialogue));
		record.AddDialogue(dialogue);
		Assert.True(record.AlreadyDisplayed(dialogue));

		gameManager.currentLevel = 5;
		record.Reset();
		Assert.Equal(5, record.GetLevel());
		Assert.False(record.AlreadyDisplayed(dialogue));
	}

	[Fact]
	public void MainMenuInAPortalSessionShowsTheLoginToGuestsAndSendsTheGameStart()
	{
		foreach (bool guest in new[] { true, false })
		{
			GameManager gameManager = StartScene("MainMenu");
			gameManager.lechuck = new LeChuckAPI.LeChuckAPI();
			// An internal session with onReady set; guest decides whether the login button shows.
			gameManager.lechuck.api.apiInfo.isInternal = true;
			gameManager.lechuck.api.currentUser.isGuest = guest;
			gameManager.lechuck.api.onReady((simulation, info, user) => { });
			MainMenuManager menu = BuildMainMenu();
			EngineHost.Frames(2);

			Assert.True(menu.panelLogin.activeSelf);
			Assert.False(menu.panelExternal.activeSelf);
			Assert.Equal(guest, menu.panelLoginButton.activeSelf);
			Assert.NotNull(menu.userImage.sprite);
			menu.ShowMJLogin();
			Assert.Contains("LeChuck login", EngineHost.log);
			menu.Play();
			// Play sends exactly one stat, the game start one.
			Assert.Equal(gameManager.statGameStart, Assert.Single(gameManager.lechuck.api.stats).stat);
		}
	}

	[Fact]
	public void LevelMapIgnoresBlockedLevelsPansZoomsWithinLimitsAndGoesBack()
	{
		StartScene("LevelSelector");
		PlayerPrefs.SetInt("bestLevel", 2);
		GameSceneLevelSelectorManager map = BuildMap();
		EngineHost.Frame();

		LevelButton blocked = MapButton("Level03");
		// Level03, 1.5 units right of Level02, is blocked: the tap fires click but loads nothing
		// within 1.5 s.
		Tap(new Vector3(512.5f, 300f, 0f));
		Assert.Contains("click", blocked.GetComponent<Animator>().triggers);
		EngineHost.Run(1.5f);
		Assert.Equal("LevelSelector", ActiveScene());

		// A 150 px drag right moves the map from -3 to between -2 and -1 in x, keeps y at -2 and
		// loads no level.
		EngineHost.SetMouse(new Vector3(400f, 300f, 0f), true);
		EngineHost.Frame();
		EngineHost.SetMouse(new Vector3(550f, 300f, 0f), true);
		EngineHost.Frame();
		EngineHost.SetMouse(new Vector3(550f, 300f, 0f), false);
		EngineHost.Run(2f);
		Vector3 dragged = map.mapObject.transform.position;
		Assert.InRange(dragged.x, -2f, -1f);
		Assert.Equal(-2f, dragged.y);
		Assert.Equal("LevelSelector", ActiveScene());

		// The touches were 220 px apart last frame (position minus delta) and are 200 now. The
		// pinch raises the size from 4 to 4.5 and shifts the map by (0.5, 0.5).
		Touch closer0 = new Touch { phase = TouchPhase.Moved, position = new Vector2(300f, 300f), deltaPosition = new Vector2(10f, 0f) };
		Touch closer1 = new Touch { phase = TouchPhase.Moved, position = new Vector2(500f, 300f), deltaPosition = new Vector2(-10f, 0f) };
		EngineHost.SetTouches(closer0, closer1);
		EngineHost.Frame();
		Assert.Equal(4.5f, Camera.main.orthographicSize);
		Assert.True(map.mapObject.transform.position == dragged + new Vector3(0.5f, 0.5f, 0f));
		// Held 20 frames more, the pinch stops at maxZoom, and one frame further leaves the map
		// where it was.
		EngineHost.Frames(20);
		Assert.Equal(map.mainCamera.maxZoom, Camera.main.orthographicSize);
		Vector3 atLimit = map.mapObject.transform.position;
		EngineHost.Frame();
		Assert.True(map.mapObject.transform.position == atLimit);
		EngineHost.SetTouches();

		// A drag 60 px down and back to 12 px below, 6 px a frame: the map ends within the glide's 1 unit of 12 px lower.
		for (int i = 0; i <= 18; i++)
		{
			// i runs 0 to 18, so the offset 6 × min(i, 20 − i) climbs to 60 at i 10 and falls back
			// to 12 at i 18, matching the release at y 288.
			EngineHost.SetMouse(new Vector3(400f, 300f - 6 * Mathf.Min(i, 20 - i), 0f), true);
			EngineHost.Frame();
		}
		EngineHost.SetMouse(new Vector3(400f, 288f, 0f), false);
		EngineHost.Run(2f);
		Assert.InRange(map.mapObject.transform.position.y, atLimit.y - 0.34f - 1f, atLimit.y - 0.34f + 1f);

		// A tap on empty ground at (-1.7, -1.7), map point (0.3, 0.3), glides the shifted map to centre it.
		map.mapObject.transform.position = new Vector3(-2f, -2f, 0f);
		Tap(new Vector3(340f, 240f, 0f));
		EngineHost.Run(2f);
		Assert.True(Vector3.Distance(new Vector3(-0.3f, -0.3f, 0f), map.mapObject.transform.position) < 1f);

		// BackToMenu fades to MainMenu.
		map.BackToMenu();
		Assert.True(EngineHost.RunUntil(() => ActiveScene() == "MainMenu", 2f));
	}
}
