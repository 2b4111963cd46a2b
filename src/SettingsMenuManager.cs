/*
 * Runs the settings screen for language, sound and HD quality. Awake restores each setting by
 * invoking the matching public button handler by name, so startup and a button press share one
 * path, and then fills in the localized title and labels. Each handler saves its choice through
 * GameManager and swaps the sprites on its paired buttons, looked up by name in availableSprites.
 * A language change that GameManager reports as updated reloads the scene and re-localizes the
 * notifications overlay.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.SceneManagement;
using TMPro;
using System;
using DG.Tweening;
using static Dialogue;

using LeChuckAPI;
using LeChuckAPI.Api;

public class SettingsMenuManager : GameSceneManager
{
	public SceneFader sceneFader;

	public Button enableHDButton;
	public Button disableHDButton;
	public Button unmuteButton;
	public Button muteButton;
	public Button langESButton;
	public Button langENButton;

	public Image title;
	public TextMeshProUGUI qualityText;
	public TextMeshProUGUI soundsText;
	public TextMeshProUGUI languageText;

	public LocalizedSprite[] localizedTitles;
	public LocalizedSentence[] localizedQuality;
	public LocalizedSentence[] localizedSound;
	public LocalizedSentence[] localizedLanguage;

    /// <summary>
    /// A name and sprite pair for button states. Handlers find entries with Array.Find, which
    /// returns null for a missing name, so every name used below must be present in
    /// availableSprites.
    /// </summary>
    [Serializable]
    public class MenuSprite
    {
        public string name;
        public Sprite sprite;
	}
	public MenuSprite[] availableSprites;

	/// <summary>
	/// Invoke calls a handler by its method name as a string, so renaming any handler breaks its
	/// lookup here.
	/// </summary>
	protected override void Awake()
	{
		base.Awake();
		// Reset time to normal
		Time.timeScale = 1.0f;		
		GetUserLocalePrefs();
		GetUserSoundPrefs();
		GetUserHDPrefs();
		Initialize();
	} 

	// ==============================================================================
	// CONFIGURATION SECTION
    // ==============================================================================
	protected void GetUserLocalePrefs() 
	{
		if (debug) Debug.Log("Selected lang " + GameManager.Instance.locale);

		// Builds the handler name from the locale: es gives SelectESLang, and en gives "Select" +
		// "EN" + "Lang" = SelectENLang. Each Locale value therefore needs a method with that exact
		// name.
		string selected = "SelectESLang";
		Locale locale = GameManager.Instance.locale;

		if (locale != Locale.es)
			selected = "Select" + locale.ToString().ToUpper() + "Lang";

		Invoke(selected, 0f);
	}

	protected void GetUserSoundPrefs()
	{
		if (debug) Debug.Log("Selected sounds " + (GameManager.Instance.soundsOn ? "ON" : "OFF") );

		// Without a stored userSound key, the screen shows Unmute whatever soundsOn holds.
		string selected = "Unmute";

		// Sound selection is available
		if (PlayerPrefs.HasKey("userSound"))
			selected = (GameManager.Instance.soundsOn ? "Unmute" : "Mute");
		
		Invoke(selected, 0f);
	}	

	protected void GetUserHDPrefs()
	{
		if (debug) Debug.Log("Selected quality " + (GameManager.Instance.lowQuality ? "LOW" : "HIGH") );

		// Both branches choose from lowQuality. For example, lowQuality true gives DisableHD
		// whether or not the userLowQuality key exists.
		string selected = GameManager.Instance.lowQuality ? "DisableHD" : "EnableHD";

		if (PlayerPrefs.HasKey("userLowQuality"))
			selected = (GameManager.Instance.lowQuality ? "Disable" : "Enable") + "HD";
		
		Invoke(selected, 0f);
	}

	public void SelectESLang() 
	{
		if (debug) Debug.Log("Selected ES lang");

		// Awake reaches this on every load, so the scene reloads only when PersistUserLocaleConfig
		// returns true.
		bool updated = GameManager.Instance.PersistUserLocaleConfig(Locale.es);
		
		// Update language buttons
		MenuSprite spriteON  = Array.Find(availableSprites, sprite => sprite.name == "esOn");
		MenuSprite spriteOFF = Array.Find(availableSprites, sprite => sprite.name == "enOff");
		langESButton.image.sprite = spriteON.sprite;
		langENButton.image.sprite = spriteOFF.sprite;

		if (updated)
		{
			// Reloading reruns this manager's Awake with the new locale. NotificationsManager sets
			// its localized text only in Initialize, which is reached here through its Start.
			sceneFader.FadeTo( SceneManager.GetActiveScene().name );
			GameManager.Instance.notificationsManager.Start();
        }
	}

	public void SelectENLang()
	{
		if (debug) Debug.Log("Selected EN lang");

		bool updated = GameManager.Instance.PersistUserLocaleConfig(Locale.en);

		// Update language buttons
		MenuSprite spriteOFF = Array.Find(availableSprites, sprite => sprite.name == "esOff");
		MenuSprite spriteON  = Array.Find(availableSprites, sprite => sprite.name == "enOn");
		langESButton.image.sprite = spriteOFF.sprite;
		langENButton.image.sprite = spriteON.sprite;
		
		if (updated)
		{
			sceneFader.FadeTo( SceneManager.GetActiveScene().name );
			GameManager.Instance.notificationsManager.Start();
        }
	}

	public void Mute()
	{
		if (debug) Debug.Log("Sounds muted");

		// The selected option shows its highlighted variant: the mute button gets crossOn and the
		// unmute button gets checkOff.
		GameManager.Instance.PersistUserSoundConfig( false );

		// Update mute/unmute buttons
		MenuSprite spriteOn  = Array.Find(availableSprites, sprite => sprite.name == "crossOn");
		MenuSprite spriteOFF = Array.Find(availableSprites, sprite => sprite.name == "checkOff");
		muteButton.image.sprite = spriteOn.sprite;
		unmuteButton.image.sprite = spriteOFF.sprite;
	}

	public void Unmute()
	{
		if (debug) Debug.Log("Sounds enabled");

		// The inverse of Mute: the mute button gets crossOff and the unmute button gets checkOn.
		GameManager.Instance.PersistUserSoundConfig( true );

		// Update mute/unmute buttons
		MenuSprite spriteOff  = Array.Find(availableSprites, sprite => sprite.name == "crossOff");
		MenuSprite spriteOn = Array.Find(availableSprites, sprite => sprite.name == "checkOn");
		muteButton.image.sprite = spriteOff.sprite;
		unmuteButton.image.sprite = spriteOn.sprite;
	}

	public void EnableHD()
	{
		if (debug) Debug.Log("HD mode enabled");

		// Saving false as the low-quality flag means HD is on; the enable button gets checkOn and
		// the disable button gets crossOff.
		GameManager.Instance.PersistUserLowQualityConfig( false );

		// Update HD buttons
		MenuSprite spriteOff  = Array.Find(availableSprites, sprite => sprite.name == "crossOff");
		MenuSprite spriteOn = Array.Find(availableSprites, sprite => sprite.name == "checkOn");
		enableHDButton.image.sprite = spriteOn.sprite;
		disableHDButton.image.sprite = spriteOff.sprite;
	}

	public void DisableHD()
	{
		if (debug) Debug.Log("HD mode disabled");

		// The inverse of EnableHD: the enable button gets checkOff and the disable button gets
		// crossOn.
		GameManager.Instance.PersistUserLowQualityConfig(true);

		// Update HD buttons
		MenuSprite spriteOff  = Array.Find(availableSprites, sprite => sprite.name == "crossOn");
		MenuSprite spriteOn = Array.Find(availableSprites, sprite => sprite.name == "checkOff");
		enableHDButton.image.sprite = spriteOn.sprite;
		disableHDButton.image.sprite = spriteOff.sprite;
	}

	// ==============================================================================
	// INIT SECTION
	// ==============================================================================
	protected void Initialize()
	{
		// Reads the locale already set in GameManager, so the labels follow whatever language the
		// loader or a language handler chose.
		Locale locale = GameManager.Instance.locale;

		title.sprite = DialogueManager.GetLocalizedSprite( locale, localizedTitles );
		qualityText.text = DialogueManager.GetLocalizedSentence( locale, localizedQuality );
		soundsText.text = DialogueManager.GetLocalizedSentence( locale, localizedSound );
		languageText.text = DialogueManager.GetLocalizedSentence( locale, localizedLanguage );
	}

	// ==============================================================================
	// CALLBACKS
    // ==============================================================================
	public void Back()
	{
		// Returns to the main menu without touching the time scale, which Awake already set to 1.
		sceneFader.FadeTo( GameManager.Instance.GetMainMenuSceneName() );
	}
}
