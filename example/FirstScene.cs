/*
 * Assembles the loader scene in code. Build first makes the GameManager object with its audio,
 * achievement and notification managers. It then makes the loader menu with its own fader, logo
 * and tip panels, and returns the menu for the caller to poll. The Child helpers create a named
 * object under a parent, and the localized helpers pair a locale with a sentence or with a Sprite
 * that holds only a name. References are set as plain fields, in place of the wiring a scene asset
 * would carry.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;

/// <summary>
/// The loader scene as the engine would load it: the persistent GameManager object with its
/// managers, the scene fader and the loader menu with its logo and tips.
/// </summary>
public static class FirstScene
{
	public const string name = "Loader";

	public static GameObject Child(GameObject parent, string name)
	{
		GameObject child = new GameObject(name);
		child.transform.parent = parent.transform;
		return child;
	}

	/// <summary>
	/// Returns the added component rather than the object, so callers reach the new child again
	/// through the component's gameObject when they nest further objects under it.
	/// </summary>
	public static T Child<T>(GameObject parent, string name) where T : Component
	{
		return Child(parent, name).AddComponent<T>();
	}

	public static Dialogue.LocalizedSentence Sentence(Dialogue.Locale locale, string text)
	{
		return new Dialogue.LocalizedSentence { locale = locale, text = text };
	}

	public static Dialogue.LocalizedSprite LocalizedSprite(Dialogue.Locale locale, string name)
	{
		// Only the Sprite's name is set, so a reader can tell which locale's entry ended up on an
		// Image.
		return new Dialogue.LocalizedSprite { locale = locale, sprite = new Sprite { name = name } };
	}

	public static GameManager BuildGameManager()
	{
		GameObject root = new GameObject("GameManager");
		GameManager gameManager = root.AddComponent<GameManager>();
		gameManager.audioManager = root.AddComponent<AudioManager>();
		gameManager.achievementsManager = root.AddComponent<AchievementsManager>();

		NotificationsManager notifications = Child<NotificationsManager>(root, "Notifications");
		notifications.graphicsObject = Child(notifications.gameObject, "Graphics");
		notifications.panelLoading = Child(notifications.graphicsObject, "PanelLoading");
		notifications.loadingTitle = Child<Image>(notifications.panelLoading, "LoadingTitle");
		notifications.localizedLoadingSprites = new Dialogue.LocalizedSprite[] {
			LocalizedSprite(Dialogue.Locale.es, "cargando"), LocalizedSprite(Dialogue.Locale.en, "loading") };
		notifications.panelAchievements = Child(notifications.graphicsObject, "PanelAchievements");
		notifications.achievementUnlockedText = Child<TextMeshProUGUI>(notifications.panelAchievements, "UnlockedText");
		notifications.achievementTitle = Child<TextMeshProUGUI>(notifications.panelAchievements, "Title");
		notifications.achievementIcon = Child<Image>(notifications.panelAchievements, "Icon");
		notifications.localizedAchievementText = new Dialogue.LocalizedSentence[] {
			Sentence(Dialogue.Locale.es, "Logro desbloqueado"), Sentence(Dialogue.Locale.en, "Achievement unlocked") };
		gameManager.notificationsManager = notifications;
		return gameManager;
	}

	public static SceneFader BuildFader()
	{
		SceneFader fader = new GameObject("SceneFader").AddComponent<SceneFader>();
		fader.image = fader.gameObject.AddComponent<Image>();
		// The curve runs in a straight line from 0 to 1, so evaluating it at 0.5 gives 0.5.
		fader.curve = AnimationCurve.Linear(0f, 0f, 1f, 1f);
		return fader;
	}

	public static LoaderMenuManager Build()
	{
		// The result is not kept because other code reaches it through GameManager.Instance, which
		// GameManager's Awake sets.
		BuildGameManager();
		LoaderMenuManager loader = new GameObject("LoaderMenuManager").AddComponent<LoaderMenuManager>();
		// The fader gets its own root object rather than becoming a child of the loader.
		loader.sceneFader = BuildFader();
		loader.logo = Child<Image>(loader.gameObject, "Logo");
		loader.localizedLogos = new Dialogue.LocalizedSprite[] {
			LocalizedSprite(Dialogue.Locale.es, "logo-es"), LocalizedSprite(Dialogue.Locale.en, "logo-en") };
		loader.panelTip = Child(loader.gameObject, "PanelTip");
		loader.tipEnglish = Child(loader.panelTip, "TipEnglish");
		loader.tipSpanish = Child(loader.panelTip, "TipSpanish");
		return loader;
	}
}
