/*
 * Drives one level's button on the map. Awake resets the Level asset to blocked and hides the
 * number; SetStatus, called by MapZone with the best level, marks it next or played, and
 * PrepareButton picks the sprite for that status, shows the number and starts the animator. Status
 * is written into the Level asset itself, so the Awake reset discards any earlier value.
 */
using TMPro;
using UnityEngine;

[System.Serializable]
public class LevelButton : MonoBehaviour {
  public Level level;
  protected Animator animator;
  protected SpriteRenderer sprite;
  public TextMeshPro textNumber;
  [SerializeField]
  public LevelSpriteStatus[] levelSprites;

  void Awake() {
    this.sprite = GetComponent<SpriteRenderer>();
    this.animator = GetComponent<Animator>();
    if (this.animator) {
      this.animator.enabled = false;
      this.animator.SetBool("best-level", false);
    }
    this.level.status = Level.LevelStatus.blocked;
    this.textNumber.enabled = false;
  }

  public void SetStatus(int bestLevel) {
    // With a best level of 5, level 5 becomes next, level 3 played, and level 7 stays blocked.
    if (bestLevel == level.levelNumber) {
      level.status = Level.LevelStatus.next;
    } else if (bestLevel > level.levelNumber) {
      level.status = Level.LevelStatus.played;
    }
    PrepareButton();
  }

  protected void PrepareButton() {
    // Without a SpriteRenderer the button keeps its Awake appearance.
    if (sprite == null) {
      return;
    }

    sprite.sprite = GetSprite();
    textNumber.text = level.levelNumber.ToString();
    if (level.status == Level.LevelStatus.blocked) {
      animator.enabled = false;
      textNumber.enabled = false;
    } else {
      textNumber.enabled = true;
      animator.enabled = true;
      if (level.status == Level.LevelStatus.next) {
        animator.SetBool("best-level", true);
      }
    }
  }

  public bool IsActive() {
    return level.status != Level.LevelStatus.blocked;
  }

  protected Sprite GetSprite() {
    foreach (LevelSpriteStatus levelSpriteStatus in this.levelSprites) {
      if (levelSpriteStatus.status == level.status) {
        return levelSpriteStatus.sprite;
      }
    }
    // No entry for the status leaves the renderer with no sprite.
    return null;
  }

  [System.Serializable]
  public class LevelSpriteStatus {
    public Level.LevelStatus status;
    public Sprite sprite;
  }
}
