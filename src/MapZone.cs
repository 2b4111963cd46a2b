/*
 * Marks a level range used to find the player's current zone and sets up the level buttons under
 * its path object. Start logs an inverted range, then Initialize shows the path, collects its
 * LevelButton children and passes each the best level. GetLevelButton searches them in order,
 * returning null when none matches.
 */
using UnityEngine;

public class MapZone : MonoBehaviour {

  public SpriteRenderer marker;
  public int minLevel;
  public int maxLevel;
  public bool isActive;
  public GameObject path;
  public LevelButton[] levelButtons;

  void Start() {
    if (minLevel > maxLevel) {
      Debug.LogError("Min level cannot be greater than max level for zone " + gameObject.name);
    }
    path.SetActive(false);
    Initialize();
  }

  protected void Initialize() {
    isActive = true;
    path.SetActive(true);

    // Default GetComponentsInChildren skips inactive children, so only buttons active under the
    // path get a status.
    levelButtons = path.GetComponentsInChildren<LevelButton>();
    foreach (LevelButton levelButton in levelButtons) {
      levelButton.SetStatus(GameManager.Instance.bestLevel);
    }
  }

  public LevelButton GetLevelButton(int levelNumber) {
    foreach (LevelButton levelBtn in this.levelButtons) {
      if (levelBtn.level.levelNumber == levelNumber) {
        return levelBtn;
      }
    }
    return null;
  }
}
