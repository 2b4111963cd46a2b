/*
 * Shows the game-completed screen after a delay. TriggerGameCompleted starts a coroutine which
 * waits, pauses the game, hides the HUD, sets the localized title, switches the audio, then shows
 * the screen and marks the level completed. GoForward fades to the credits scene.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using UnityEngine.UI;

public class GameCompletedManager : MonoBehaviour {

	public bool debug = false;
	public GameObject graphicsObject;
	public SceneFader sceneFader;
    public Image title;
    public Dialogue.LocalizedSprite[] localizedTitles;

    public float completedGameTimeOut = 0.5f;

    public void Awake()
	{
		// The screen stays hidden until the coroutine enables it, which also makes IsActive false
		// until then.
		if (graphicsObject.activeInHierarchy)
		{
			graphicsObject.SetActive(false);
		}
	}

    public void TriggerGameCompleted()
    {
        StartCoroutine(TriggerDisplayCompletedGameCoroutine(completedGameTimeOut));
    }

    protected void Initialize()
    {
        Time.timeScale = 0;

        //Hide gameplay ui
        GameManager.Instance.gameScenePlayLevelManager.gamePlayUIManager.Hide();

        Dialogue.Locale locale = GameManager.Instance.locale;
        Sprite localizedSprite = DialogueManager.GetLocalizedSprite(locale, localizedTitles);
        // Without a matching or fallback sprite the title keeps its existing sprite.
        if (localizedSprite != null)
        {
            title.sprite = localizedSprite;
        }
    }

    protected IEnumerator TriggerDisplayCompletedGameCoroutine(float delayTime)
	{
		// The scaled-time wait runs before Initialize pauses the game.
		yield return new WaitForSeconds(delayTime);

        Initialize();

        //Stop gameplay sound and play completed game sounds
        GameManager.Instance.audioManager.StopAll();
        GameManager.Instance.audioManager.PlayThemeInChannel(string.Empty, 0);

        //Show game completed screen
        yield return new WaitForSecondsRealtime(0.5f);
        graphicsObject.SetActive(true);

        //Mark level as completed
        GameManager.Instance.gameScenePlayLevelManager.completeLevelManager.CompleteCurrentLevel();

        yield return null;
	}

	public void GoForward()
	{
		sceneFader.FadeTo(GameManager.Instance.GetCreditsSceneName());
	}

    public bool IsActive()
    {
        return graphicsObject.activeInHierarchy;
    }
}
