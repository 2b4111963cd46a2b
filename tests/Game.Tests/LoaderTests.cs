/*
 * Drives the loader scene through EngineHost. Each test resets to the first scene, seeds the
 * system language and PlayerPrefs, builds the scene and steps one frame. It then runs frames until
 * a condition holds or 30 seconds pass. The assertions check the locale picked and stored under
 * the user-locale key, the tip and logo shown, and the scene that follows. Parallel runs are
 * disabled because the tests share static state such as EngineHost, PlayerPrefs and
 * GameManager.Instance.
 */
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

// The loader picks and stores the locale, shows the tip and fades to the next scene.
public class LoaderTests
{
	/// <summary>
	/// Leaving storedLocale null skips writing the key, so the loader must choose a locale itself.
	/// bestLevel defaults to 1, the value that leads to the intro.
	/// </summary>
	static LoaderMenuManager StartLoader(string storedLocale = null, int bestLevel = 1, SystemLanguage language = SystemLanguage.English)
	{
		EngineHost.Reset(FirstScene.name);
		EngineHost.systemLanguage = language;
		if (storedLocale != null) PlayerPrefs.SetString("userLocale", storedLocale);
		PlayerPrefs.SetInt("bestLevel", bestLevel);
		LoaderMenuManager loader = FirstScene.Build();
		EngineHost.Frame();
		return loader;
	}

	static void RunToNextScene()
	{
		// Fails the test if the active scene is still the first one after 30 seconds of run time.
		Assert.True(EngineHost.RunUntil(() => SceneManager.GetActiveScene().name != FirstScene.name, 30f));
	}

	[Fact]
	public void NewPlayerStoresEnglishSeesTheTipAndGoesToTheIntro()
	{
		LoaderMenuManager loader = StartLoader();

		Assert.True(EngineHost.RunUntil(() => loader.panelTip.activeSelf, 30f));
		Assert.True(loader.tipEnglish.activeSelf);
		Assert.False(loader.tipSpanish.activeSelf);
		Assert.Equal("logo-en", loader.logo.sprite.name);
		Assert.Equal("en", PlayerPrefs.GetString(GameManager.Instance.userLocaleKey));
		Assert.False(GameManager.Instance.isConnected);

		RunToNextScene();
		Assert.Equal(GameManager.Instance.GetIntroSceneName(), SceneManager.GetActiveScene().name);
	}

	[Fact]
	public void StoredSpanishPlayerPastLevelThreeKeepsSpanishAndGoesToTheMainMenu()
	{
		// With a stored "es" and bestLevel 4, the stored locale is kept and the next scene is the
		// main menu instead of the intro.
		LoaderMenuManager loader = StartLoader("es", 4);

		RunToNextScene();
		Assert.Equal(Dialogue.Locale.es, GameManager.Instance.locale);
		Assert.Equal("es", PlayerPrefs.GetString(GameManager.Instance.userLocaleKey));
		Assert.False(loader.tipSpanish.activeSelf);
		Assert.Equal(GameManager.Instance.GetMainMenuSceneName(), SceneManager.GetActiveScene().name);
	}

	[Fact]
	public void SpanishSystemLanguageChoosesSpanish()
	{
		LoaderMenuManager loader = StartLoader(language: SystemLanguage.Spanish);

		Assert.True(EngineHost.RunUntil(() => loader.panelTip.activeSelf, 30f));
		Assert.True(loader.tipSpanish.activeSelf);
		Assert.Equal("es", PlayerPrefs.GetString(GameManager.Instance.userLocaleKey));
	}
}
