/*
 * Asset pairing a character health-decrement type with the localized sentences giving reasons for
 * a death.
 */
using UnityEngine;

[CreateAssetMenu(fileName = "DeathType", menuName = "DeathTypes", order = 1)]
public class DeathType : ScriptableObject
{
    public Character.HealthDecrementType deathType;
    public Dialogue.LocalizedSentence[] localizedDeadReasons;
}
