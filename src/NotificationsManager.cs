/*
 * Shows two overlays: a loading panel and an achievement popup. Displaying an achievement sets its
 * icon and localized title, plays the DOTween tween tagged "showAchNotif" and schedules a hide 3.5
 * unscaled seconds later. Update carries out that hide by playing "hideAchNotif". The loading
 * panel uses displayLoadingTime as a pending deadline, with negative infinity meaning none is set.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.SceneManagement;
using TMPro;
using DG.Tweening;

using static Dialogue;

public class NotificationsManager : MonoBehaviour
{
    public GameObject graphicsObject;

    [Header("Loading section")]
	public Image loadingTitle;
    public GameObject panelLoading;
	public LocalizedSprite[] localizedLoadingSprites;

	[Header("Achievements section")]
	public LocalizedSentence[] localizedAchievementText;
	public TextMeshProUGUI achievementUnlockedText;
	public TextMeshProUGUI achievementTitle;
	public Image achievementIcon;
	public GameObject panelAchievements;
	public string soundAchievement;

	/// <summary>
	/// Positive infinity means no hide is scheduled, because no time value is greater than it.
	/// </summary>
	private float hideAchievementNotificationTime = float.PositiveInfinity;
	/// <summary>
	/// Negative infinity is the "no pending display" marker tested in Update.
	/// </summary>
	private float displayLoadingTime = float.NegativeInfinity;


	/// <summary>
	/// The loading panel starts hidden through HideLoading, which also clears any pending deadline.
	/// </summary>
	public void Awake()
	{
		graphicsObject.SetActive(true);
		panelAchievements.SetActive(true);
		HideLoading();
    }
	
	// ==============================================================================
	// INIT SECTION
	// ==============================================================================
	public void Start()
	{
		Initialize();
	}

	/// <summary>
	/// SettingsMenuManager also calls Start after a language change, so this must be safe to run
	/// again with a new locale.
	/// </summary>
	protected void Initialize()
	{
		Locale locale = GameManager.Instance.locale;
		
		achievementUnlockedText.text = DialogueManager.GetLocalizedSentence( locale, localizedAchievementText );

		Sprite newLoadingTitleSprite = DialogueManager.GetLocalizedSprite( locale, localizedLoadingSprites );

		// Apply localization to loading game sprite
        if( newLoadingTitleSprite != null) 
        {
            // If the lookup returns null, the sprite already set on loadingTitle stays.
            loadingTitle.sprite = newLoadingTitleSprite;
        }
	}

    // ==============================================================================
    // PUBLIC API
    // ==============================================================================
	public void DisplayAchievementNotification( AchievementItem achievementItem )
	{
		Locale locale = GameManager.Instance.locale;

		achievementIcon.sprite = achievementItem.iconCompleted;
		achievementTitle.text = achievementItem.GetLocalizedTitle( locale );

		panelAchievements.SetActive(true);

		ShowAchievementNotification();
	}

    // ==============================================================================
    // INNER WORKING
    // ==============================================================================
    protected void HideAchievementNotification()
	{
		// Resetting the deadline first stops Update from calling this again on every later frame.
		hideAchievementNotificationTime = float.PositiveInfinity;
		DOTween.Rewind("hideAchNotif"); // Rewind if it was running
		DOTween.Play("hideAchNotif");
	}
	
	protected void ShowAchievementNotification()
	{
		// Calling again while the popup is shown pushes the hide back. For example, a show at t=10
		// and another at t=12 give a hide at 15.5.
		hideAchievementNotificationTime = Time.unscaledTime + 3.5f;
		DOTween.Rewind("showAchNotif"); // Rewind if it was running
		DOTween.Play("showAchNotif");
	}

	protected void Update()
	{
		// Both checks use unscaled time, so they still fire while the pause screen holds the time
		// scale at 0.
		if (displayLoadingTime != float.NegativeInfinity && Time.unscaledTime >= displayLoadingTime)
		    DoDisplayLoading();

		if (Time.unscaledTime > hideAchievementNotificationTime)
			HideAchievementNotification();
	}
	
	protected void DoDisplayLoading()
	{
		panelLoading.SetActive(true);
		displayLoadingTime = float.NegativeInfinity;
    }
	
	public void DisplayLoading()
	{
		// The 0.3 s deadline is set, but DoDisplayLoading then shows the panel at once and clears
		// the deadline.
		displayLoadingTime = Time.unscaledTime + .3f;
		DoDisplayLoading();
    }
	
	public void HideLoading()
	{
		displayLoadingTime = float.NegativeInfinity;
		panelLoading.SetActive(false);
    }
}
