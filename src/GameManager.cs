/*
 * Holds the state every scene shares. On Awake it registers itself as the static instance,
 * survives scene loads and reads the user's locale, sound, quality and level progress from
 * PlayerPrefs, falling back to the field defaults. The Persist methods write each choice back
 * under the key fields, while the scene-name and URL getters only hand out the configured strings.
 * Other scripts reach the managers and the current play-level manager through Instance, which
 * stays null until an Awake has run, as hasInstance reports.
 */
using System.Collections.Generic;
using UnityEngine;
using LeChuckAPI.Ad;

/// <summary>
/// Persistent singleton of the first scene: user preferences and progress (kept in PlayerPrefs),
/// the scene names, and the managers every scene reaches through it.
/// </summary>
public class GameManager : MonoBehaviour
{
	/// <summary>
	/// Holds the most recent GameManager to run Awake.
	/// </summary>
	private static GameManager instance;

	public static GameManager Instance
	{
		get { return instance; }
	}

	public static bool hasInstance()
	{
		return instance != null;
	}

	[Header("Managers")]
	public NotificationsManager notificationsManager;
	public AudioManager audioManager;
	public AchievementsManager achievementsManager;
	public AdManager adManager = new AdManager();
	/// <summary>
	/// Each GameSceneManager's Awake sets this, and it becomes null when that manager is not a
	/// play-level one.
	/// </summary>
	[HideInInspector] public GameScenePlayLevelManager gameScenePlayLevelManager;
	[HideInInspector] public LeChuckAPI.LeChuckAPI lechuck;
	[HideInInspector] public bool isConnected;

	// In memory only: kept across scene loads, lost when the game closes.
	public DisplayedDialogues displayedDialogues = new DisplayedDialogues();
	public Dictionary<string, int> volatileIntRegistry = new Dictionary<string, int>();

	[Header("User configuration")]
	public Dialogue.Locale locale = Dialogue.Locale.en;
	public bool soundsOn = true;
	public bool lowQuality = false;
	/// <summary>
	/// Both level values are defaults that LoadUserConfig keeps when PlayerPrefs has no entry for
	/// their keys.
	/// </summary>
	public int bestLevel = 1;
	public int currentLevel = 1;

	[Header("PlayerPrefs keys")]
	public string userLocaleKey = "userLocale";
	public string userSoundKey = "userSound";
	public string userLowQualityKey = "userLowQuality";
	public string bestLevelKey = "bestLevel";
	public string currentLevelKey = "currentLevel";
	public string viewedIntroKey = "viewedIntro";

	[Header("Stats")]
	public string statGameStart = "game-start";
	public string statLevelStart = "level-start";
	public string statLevelCompleted = "level-completed";

	[Header("Scenes")]
	public string mainMenuSceneName = "MainMenu";
	public string introSceneName = "Intro";
	public string levelManagerSceneName = "LevelSelector";
	public string settingsSceneName = "Settings";
	public string creditsSceneName = "Credits";
	public string achievementsSceneName = "Achievements";

	[Header("URLs")]
	public string urlAppleStore = "https://apps.apple.com/app/id0000000000";
	public string urlGooglePlay = "https://play.google.com/store/apps/details?id=com.game";
	public string urlPortal = "https://www.gameportal.example/";

	void Awake()
	{
		instance = this;
		// Without this call, the managers on this object would be destroyed with the loader scene
		// when the next scene loads.
		DontDestroyOnLoad(gameObject);
		LoadUserConfig();
	}

	protected void LoadUserConfig()
	{
		if (PlayerPrefs.HasKey(userLocaleKey))
		{
			LoadUserLocaleConfig();
		}
		// A missing key reads as sound on (1) and low quality off (0), and any stored value other
		// than 1 counts as off.
		soundsOn = PlayerPrefs.GetInt(userSoundKey, 1) == 1;
		lowQuality = PlayerPrefs.GetInt(userLowQualityKey, 0) == 1;
		bestLevel = PlayerPrefs.GetInt(bestLevelKey, bestLevel);
		currentLevel = PlayerPrefs.GetInt(currentLevelKey, currentLevel);
	}

	public void LoadUserLocaleConfig()
	{
		// A stored name that is not a Locale member makes Enum.Parse throw.
		locale = (Dialogue.Locale)System.Enum.Parse(typeof(Dialogue.Locale), PlayerPrefs.GetString(userLocaleKey));
	}

	/// <summary>
	/// Always writes the locale; returns true only when it differs from the current one.
	/// </summary>
	public bool PersistUserLocaleConfig(Dialogue.Locale newLocale)
	{
		// For example, with current locale en and new es, updated is true and "es" is saved; a
		// second call with es saves again and returns false.
		bool updated = newLocale != locale;
		locale = newLocale;
		PlayerPrefs.SetString(userLocaleKey, locale.ToString());
		return updated;
	}

	public void PersistUserSoundConfig(bool on)
	{
		soundsOn = on;
		PlayerPrefs.SetInt(userSoundKey, on ? 1 : 0);
		// Turning sound off stops what is playing, while turning it on starts nothing, because
		// AudioManager only checks soundsOn on its next play call.
		if (!on)
		{
			audioManager.StopAll();
		}
	}

	public void PersistUserLowQualityConfig(bool low)
	{
		lowQuality = low;
		PlayerPrefs.SetInt(userLowQualityKey, low ? 1 : 0);
	}

	/// <summary>
	/// Only this call stores level changes; setting the fields alone is lost when the game closes.
	/// </summary>
	public void PersistGameUserConfig()
	{
		PlayerPrefs.SetInt(bestLevelKey, bestLevel);
		PlayerPrefs.SetInt(currentLevelKey, currentLevel);
	}

	public bool IsLechuckApiReady()
	{
		// Gives false when no API object is attached, without asking it whether it is ready.
		return lechuck != null && lechuck.api.isReady();
	}

	public string GetMainMenuSceneName()
	{
		return mainMenuSceneName;
	}

	public string GetIntroSceneName()
	{
		return introSceneName;
	}

	public string GetLevelManagerName()
	{
		return levelManagerSceneName;
	}

	public string GetSettingsSceneName()
	{
		return settingsSceneName;
	}

	public string GetCreditsSceneName()
	{
		return creditsSceneName;
	}

	public string GetAchievementsSceneName()
	{
		return achievementsSceneName;
	}

	public string GetLocalizedMJUrl()
	{
		// Appends the locale's enum name, so es gives the portal address followed by es.
		return urlPortal + locale.ToString();
	}

	// Fade phases reported by SceneFader; no script of the game listens to them.
	public void TriggerStartFadeIn(float duration)
	{
	}

	public void TriggerEndFadeIn()
	{
	}

	public void TriggerStartFadeOut(float duration)
	{
	}

	public void TriggerEndFadeOut()
	{
	}
}
