/*
 * Runs the loader scene. Start hides the tip panel and logo, then checks connectivity by
 * downloading a fixed remote image. Initialize then resolves the locale, shows the localized logo
 * and stores the connection state in GameManager. When online it creates the LeChuckAPI instance
 * and starts PlayCoroutine only from the API's onReady callback; when offline it starts
 * PlayCoroutine at once. PlayCoroutine may slide in a tip, fades to the intro or main menu scene,
 * and sends a "load" analytics event.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.SceneManagement;
using System;
using System.Collections;
using System.Collections.Generic;
using DG.Tweening;
using UnityEngine.Analytics;

using LeChuckAPI;
using LeChuckAPI.Api;

using static Dialogue;

public class LoaderMenuManager : GameSceneManager
{
	public SceneFader sceneFader;
	public Image logo;
	public LocalizedSprite[] localizedLogos;

	public GameObject panelTip;
	public GameObject tipEnglish;
	public GameObject tipSpanish;

	/// <summary>
	/// Every tip object and the logo start hidden, so nothing shows until Initialize assigns the
	/// localized logo after the connectivity check finishes.
	/// </summary>
	public override void Start()
	{
		panelTip.SetActive(false);
		tipEnglish.SetActive(false);
		tipSpanish.SetActive(false);
		logo.enabled = false;

		StartCoroutine(checkInternetConnection((isConnected) =>
		{
			Initialize(isConnected);
		}));		
	}

	/// <summary>
	/// Time.timeScale is global and survives scene loads, so a scale of 0 set by the pause screen
	/// in an earlier scene would otherwise still apply here.
	/// </summary>
	protected override void Awake()
	{
		base.Awake();
		// Reset time to normal
		Time.timeScale = 1f;
	}

	public IEnumerator PlayCoroutine() 
	{
		// The tip test (< 3) and the scene test (> 3) differ. With bestLevel 2 the tip shows and
		// the scene is intro. With bestLevel 3 there is no tip but the scene is still intro. With
		// bestLevel 4 there is no tip and the scene is the main menu. Waits use real time, so they
		// do not depend on the time scale.
		if (GameManager.Instance.bestLevel < 3)
		{
			if (GameManager.Instance.locale == Locale.es)
				tipSpanish.SetActive(true);
			else
				tipEnglish.SetActive(true);

			panelTip.SetActive(true);

			// From(true) reads -150 as an offset, so the panel starts 150 units below its placed
			// position and eases up into place over one second.
			panelTip.gameObject.transform.DOLocalMoveY(-150, 1).SetEase(Ease.OutCubic).From(true);
			yield return new WaitForSecondsRealtime(4);
			// SetRelative moves the panel a further 150 units down from where it now sits, sliding
			// it out. The one-second wait after it lets that finish before the fade starts.
			panelTip.gameObject.transform.DOLocalMoveY(-150, 1).SetEase(Ease.InCubic).SetRelative();
			yield return new WaitForSecondsRealtime(1);
		}

		// Check if introduction video is needed.
		if (GameManager.Instance.bestLevel > 3) sceneFader.FadeToWithoutLoading( GameManager.Instance.GetMainMenuSceneName() );
		else sceneFader.FadeToWithoutLoading( GameManager.Instance.GetIntroSceneName() );

		// Analytics
        if( GameManager.Instance.IsLechuckApiReady() )
        {
            // Reads the API info and the current user, which exist only on the LeChuckAPI instance
            // that Initialize created.
            UnityEngine.Analytics.Analytics.CustomEvent("load", new Dictionary<string, object>
            {
                { "lechuck", true },
                { "internal", GameManager.Instance.lechuck.api.apiInfo.isInternal },
                { "guest", GameManager.Instance.lechuck.api.currentUser.isGuest },
                { "user", GameManager.Instance.lechuck.api.currentUser.uid },
                { "userLevel", GameManager.Instance.lechuck.api.currentUser.level }
            });

            // Records a level-start stat for the current level; the callback ignores the returned
            // result.
            GameManager.Instance.lechuck.api.putStat( (LeChuckAPI.Api.StatPut put ) => {
            }, GameManager.Instance.statLevelStart, GameManager.Instance.currentLevel, true);
        }
        else 
        {
            // Sends the same keys with placeholder values, so every "load" event has the same
            // shape whether or not the API is ready.
            UnityEngine.Analytics.Analytics.CustomEvent("load", new Dictionary<string, object>
            {
                { "lechuck", false },
                { "internal", false },
                { "guest", false },
                { "user", string.Empty },
                { "userLevel", 0 }
            });
        }

        // Ends the coroutine after one more frame; the scene change itself is left to the fader.
        yield return null; 
	}

	// ==============================================================================
	// INIT SECTION
	// ==============================================================================
	private void Initialize(bool isConnected)
	{
		// Locale model here for logo language
		if (PlayerPrefs.HasKey( GameManager.Instance.userLocaleKey ))
		{
			// A stored locale preference takes priority over the device language.
			GameManager.Instance.LoadUserLocaleConfig();
		}
		else
		{
			// Without a stored preference, a Spanish system language maps to es and any other
			// language maps to en. The choice is then persisted, so later launches take the stored
			// branch.
			if (Application.systemLanguage == SystemLanguage.Spanish)
			{
				GameManager.Instance.locale = Locale.es; // es
			}
			else
			{
				GameManager.Instance.locale = Locale.en; // en
			}

			GameManager.Instance.PersistUserLocaleConfig( GameManager.Instance.locale );
		}

		Locale locale = GameManager.Instance.locale;

		logo.sprite = DialogueManager.GetLocalizedSprite( locale, localizedLogos );
		logo.enabled = true;

		// This is cleared before the connected check, so an offline start never keeps an API
		// instance from an earlier run.
		GameManager.Instance.isConnected = isConnected;

		// Define LeChuckAPI inside GameManager singleton
		GameManager.Instance.lechuck = null;

		// Online, PlayCoroutine is started only by onLeChuckAPIReady, registered below; if onReady
		// never fires, the scene never advances.
		if (isConnected)
		{
			// Define LeChuckAPI inside GameManager singleton
			GameManager.Instance.lechuck = LeChuckAPI.LeChuckAPI.getInstance();
			GameManager.Instance.lechuck.api.getDemoUserInSimulationMode = false;
			
			if (debug)
			{
				GameManager.Instance.lechuck.api.debug = true;
				GameManager.Instance.lechuck.api.debugMethodCalls = true;

				Debug.Log("Waiting for LeChuck API onReady event...");
			}

			// Define LeChuckAPI inside GameManager singleton and start play coroutine if connection is online
			// If connection is offline, start play coroutine right now
			GameManager.Instance.lechuck.api.onReady(this.onLeChuckAPIReady);
		}
		else
		{
			StartCoroutine(PlayCoroutine());
		}
	}

	/// <summary>
	/// Logs only when debug is set; in every case it then starts the play coroutine.
	/// </summary>
	protected void onLeChuckAPIReady(bool simulationMode, Info apiInfo, User currentUser )
	{
		if (debug) Debug.Log("LeChuck API ready! " + apiInfo.unityApiVersion + " " + (simulationMode?"(Simulation mode)":string.Empty) );

		if (currentUser.isGuest)
		{
			if (debug) Debug.Log("Logged user: Guest");
		}
		else
		{
			if (debug) Debug.Log("Logged user: " + currentUser.uid);
		}

		// Starting first level
		StartCoroutine(PlayCoroutine());
	}

	/// <summary>
	/// Only the request's error field is checked: any non-empty error passes false to action,
	/// otherwise it passes true.
	/// </summary>
	private IEnumerator checkInternetConnection(Action<bool> action)
	{
		WWW www = new WWW("https://cdn.gameportal.example/media/brand/portal-logo.png");
		
		yield return www;
		
		if (!string.IsNullOrEmpty(www.error)) action(false);
		else action(true);
	}
}
