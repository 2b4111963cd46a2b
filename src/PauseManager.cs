/*
 * Drives the in-level pause overlay. Start reads the level's players, fills up to three avatar
 * slots and sets a localized level label. Pause freezes time, shows the overlay, hides the
 * gameplay UI and mutes audio, and UnPause reverses each of those steps. Toggle uses whether the
 * overlay is active to choose between them. Retry and Menu leave the level through the scene
 * fader.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.SceneManagement;
using TMPro;
using DG.Tweening;

using static Dialogue;

public class PauseManager : MonoBehaviour
{
	public GameObject graphicsObject;
	public SceneFader sceneFader;

	public Image playerLeft;
	public Image playerCenter;
	public Image playerRight;

	public TextMeshProUGUI textLevel;
	protected Player [] activePlayers;

	public LocalizedSentence [] localizedSentences;

	public void Awake()
	{
		// The overlay starts inactive, so the first Toggle pauses.
		graphicsObject.SetActive(false);
	}
	
    // ==============================================================================
	// INIT SECTION
    // ==============================================================================
    public void Start()
	{
		// This runs in Start rather than Awake, so the level manager's player list must be filled
		// by then.
		activePlayers = GameManager.Instance.gameScenePlayLevelManager.allPlayers;
		Initialize();
    }

	private void Initialize()
	{
		// All slots are cleared first, so any player count other than 1 to 3 leaves every avatar
		// hidden. One player uses the centre slot. Two players use left and right and leave the
		// centre empty.
		playerLeft.enabled = false;
		playerCenter.enabled = false;
		playerRight.enabled = false;

		// Assign player sprites
		switch (activePlayers.Length)
		{
			case 1:
				playerCenter.sprite = activePlayers[0].myCharacter.role.avatar;
				playerCenter.enabled = true;
				break;
			
			case 2:
				playerLeft.sprite = activePlayers[0].myCharacter.role.avatar;
				playerRight.sprite =  activePlayers[1].myCharacter.role.avatar;
				playerLeft.enabled = true;
				playerRight.enabled = true;
				break;
			
			case 3:
				playerLeft.sprite = activePlayers[0].myCharacter.role.avatar;
				playerCenter.sprite = activePlayers[1].myCharacter.role.avatar;
				playerRight.sprite =  activePlayers[2].myCharacter.role.avatar;
				playerLeft.enabled = true;
				playerRight.enabled = true;
				playerCenter.enabled = true;
				break;
		}

		// Set level info
		Locale locale = GameManager.Instance.locale;
		string localizedLevel = DialogueManager.GetLocalizedSentence( locale, localizedSentences );
		// The level number is padded to two digits, so level 7 shows as "07" after the localized
		// word.
		textLevel.text = localizedLevel + " " + GameManager.Instance.gameScenePlayLevelManager.currentLevel.levelNumber.ToString("00");
	}

	// ==============================================================================
	// CALLBACKS
    // ==============================================================================
	public void Pause()
	{			
		// Avoiding pause during (a lot) of scenarios
        if (GameManager.Instance.gameScenePlayLevelManager.dialogueManager.IsDialogueEnabled() ||
			GameManager.Instance.gameScenePlayLevelManager.gameOverManager.IsActive() || 
			GameManager.Instance.gameScenePlayLevelManager.completeLevelManager.IsActive()
        ) return;

		// Pause timescale to 0
		Time.timeScale = 0;

		// Overlay visibility is the pause state that Toggle reads, so it must change together with
		// the time scale.
		graphicsObject.SetActive(true);
		GameManager.Instance.gameScenePlayLevelManager.gamePlayUIManager.Hide();

		GameManager.Instance.audioManager.TempMute(true);
    }

	public void UnPause()
	{
		// Normalize timescale to 1
		Time.timeScale = 1;

		graphicsObject.SetActive(false);
		// The gameplay UI is restored through DisplayIfPlayerActive instead of being shown
		// unconditionally.
		GameManager.Instance.gameScenePlayLevelManager.gamePlayUIManager.DisplayIfPlayerActive();

		GameManager.Instance.audioManager.TempMute(false);
    }

	/// <summary>
	/// Neither Retry nor Menu restores the time scale or the audio mute itself; the scene that
	/// loads next must do that.
	/// </summary>
	public void Retry()
	{
		// Fade out and reload the scene
		sceneFader.FadeTo( SceneManager.GetActiveScene().name );
	}
	
	public void Menu()
	{
		// Fade out and jump to menu scene
		sceneFader.FadeTo( GameManager.Instance.GetLevelManagerName() );
	}

	/// <summary>
	/// If a blocking condition makes Pause return early, the overlay stays inactive and the next
	/// Toggle tries to pause again.
	/// </summary>
	public void Toggle()
	{
		// Unpause
		if (graphicsObject.activeSelf)
			UnPause();

		// Pause
		else
			Pause();
    }
}
