using UnityEngine;

/// <summary>
/// Keeps the achievements of the game and unlocks them once, storing each one in PlayerPrefs and
/// showing its notification.
/// </summary>
public class AchievementsManager : MonoBehaviour
{
	public AchievementItem[] availableAchievements = new AchievementItem[0];
	public string unlockedKeyPrefix = "achievement_";

	protected bool IsUnlocked(AchievementItem achievementItem)
	{
		return PlayerPrefs.GetInt(unlockedKeyPrefix + achievementItem.uid, 0) == 1;
	}

	public void UnlockAchievementAndNotify(string uid)
	{
		AchievementItem achievementItem = System.Array.Find(availableAchievements, item => item.uid == uid);
		if (achievementItem != null && !IsUnlocked(achievementItem))
		{
			UnlockAchievementWithoutCheck(achievementItem);
		}
	}

	public void UnlockAchievementWithoutCheck(AchievementItem achievementItem)
	{
		PlayerPrefs.SetInt(unlockedKeyPrefix + achievementItem.uid, 1);
		GameManager.Instance.notificationsManager.DisplayAchievementNotification(achievementItem);
	}
}
