using UnityEngine;

/// <summary>
/// Receives the game events that can unlock achievements in a level: each dialogue trigger listed
/// here unlocks its achievement when its dialogue ends.
/// </summary>
public class AchievementsEventsReceiver : MonoBehaviour
{
	[System.Serializable]
	public class DialogueAchievement
	{
		public DialogueTrigger dialogueTrigger;
		public AchievementItem achievementItem;
	}

	public DialogueAchievement[] dialogueAchievements = new DialogueAchievement[0];

	public void OnDialogueEnded(DialogueTrigger dialogueTrigger)
	{
		foreach (DialogueAchievement dialogueAchievement in dialogueAchievements)
		{
			if (dialogueTrigger != null && dialogueAchievement.dialogueTrigger == dialogueTrigger)
			{
				GameManager.Instance.achievementsManager.UnlockAchievementAndNotify(dialogueAchievement.achievementItem.uid);
			}
		}
	}
}
