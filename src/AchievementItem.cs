using UnityEngine;

[CreateAssetMenu(fileName = "AchievementItem", menuName = "AchievementItems", order = 1)]
public class AchievementItem : ScriptableObject {
    public string uid;
    /// <summary>
    /// Completing this level number unlocks the achievement; 0 ties it to no level.
    /// </summary>
    public int levelToAchieve;
    public Sprite iconCompleted;
    public Dialogue.LocalizedSentence[] title;

    public string GetLocalizedTitle(Dialogue.Locale locale) {
      return DialogueManager.GetLocalizedSentence(locale, title);
    }
}
