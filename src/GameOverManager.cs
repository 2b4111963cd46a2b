using UnityEngine;
using UnityEngine.UI;
using UnityEngine.SceneManagement;
using TMPro;

/// <summary>
/// Game over overlay showing the dead player's avatar and the localized reason of its death, with
/// retry and menu actions.
/// </summary>
public class GameOverManager : MonoBehaviour
{
	public GameObject graphicsObject;
	public SceneFader sceneFader;

	public Image playerAvatar;
	public TextMeshProUGUI textReason;
	public DeathType[] deathTypes = new DeathType[0];

	public void Inactive()
	{
		graphicsObject.SetActive(false);
	}

	public void GameOver(Character character)
	{
		// All game elements are stopped while the overlay is shown.
		Time.timeScale = 0;
		GameManager.Instance.gameScenePlayLevelManager.gamePlayUIManager.Hide();

		playerAvatar.sprite = character.role.deadAvatar;

		// The reason comes from the death type matching the last damage taken.
		DeathType deathType = System.Array.Find(deathTypes, death => death.deathType == character.lastHealthDecrement.type);
		if (deathType != null)
		{
			textReason.text = DialogueManager.GetLocalizedSentence(GameManager.Instance.locale, deathType.localizedDeadReasons);
		}
		else
		{
			textReason.text = string.Empty;
		}

		graphicsObject.SetActive(true);
	}

	public void Retry()
	{
		// Fade out and reload the scene
		sceneFader.FadeTo(SceneManager.GetActiveScene().name);
	}

	public void Menu()
	{
		// Fade out and jump to the level map
		sceneFader.FadeTo(GameManager.Instance.GetLevelManagerName());
	}

	public bool IsActive()
	{
		return graphicsObject.activeInHierarchy;
	}
}
