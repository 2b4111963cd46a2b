/*
 * Data asset describing one character type: identity and avatars, side flags, health and damage,
 * movement limits, following distances and player-only settings. It holds values for other code to
 * read and has no behaviour of its own. The Header, Range and Tooltip attributes only shape how
 * the fields appear in the Inspector.
 */
using UnityEngine;

[CreateAssetMenu(fileName = "CharacterRole", menuName = "CharacterRoles", order = 1)]
public class CharacterRole : ScriptableObject {
  public string uid;
  /// <summary>
  /// This field hides UnityEngine.Object.name, so reading role.name through this type gives the
  /// field, not the asset's name.
  /// </summary>
  public string name;
  public Sprite avatar;
  /// <summary>
  /// The results screen in CompleteLevelManager shows the avatar sprite.
  /// </summary>
  public Sprite deadAvatar;

  // ==============================================================
  //  🤖 Flags
  // ==============================================================
  public bool isPlayer;
  public bool isEnemy;
  public float waitBetweenMovements;

  // ==============================================================
  //  💛 Character properties
  // ==============================================================

  [Header("Character properties")]
  public int health = 1;
  public Character.HealthDecrementType damageType;
  public int damageAmount;
  public bool killEnemies;
  public bool canBreakBoxes = false;

  // ==============================================================
  //  💚 Movement properties
  // ==============================================================
  [Header("Movement properties")]
  [Range(0.1f, 100f)]
  public float speed = 40f;
  public float animatorJumpSpeedMultiplier = 1f;
  public float maxCharacterStepHeight = 5f;
  public float maxCharacterDropHeight = 10f;
  public float jumpHeight = 3f;

  // ==============================================================
  //  🛡 Player & enemy properties
  // ==============================================================
  [Header("Player & enemy properties")]
  public float maxDistanceToFollow = 20f;
  public float maxHeightToFollow = 5f;
  public float maxDistanceToLooseLeader = 50f;
  public float maxHeightToLooseLeader = 15f;
  public bool killPlayers = true;

  // ==============================================================
  //  💙 Player properties
  // ==============================================================
  [Header("Player properties")]
  [Tooltip("The enemy detection ranges will be divided by this factor")]
  public float stealthModeFactor = 1f;
  public KeyCode switchKey = KeyCode.Escape;
}
