/*
 * Data asset for one level: its number, a progress status set at runtime by LevelButton, whether
 * it ends a path and its name per locale. GetLocalizedName gives an empty string when no names are
 * set.
 */
using UnityEngine;

[CreateAssetMenu(fileName = "Level", menuName = "Levels", order = 1)]
public class Level : ScriptableObject {
    public enum LevelStatus { blocked, played, next }
    public int levelNumber;
    public LevelStatus status;
    public string defaultPlayerName;
    public bool endPath;
    public Dialogue.LocalizedSentence[] levelName;

    public string GetLocalizedName() {
      if (levelName.Length > 0) {
        Dialogue.Locale locale = GameManager.Instance.locale;
        return DialogueManager.GetLocalizedSentence(locale, levelName);
      }
      return string.Empty;
    }
}
