/*
 * Asset holding the dialogue box sprite and text color for a line.
 */
using UnityEngine;

[CreateAssetMenu(fileName = "DialogueContext", menuName = "DialogueContexts", order = 1)]
public class DialogueContext : ScriptableObject
{
    public Sprite dialogBox;
    public Color fontColor = Color.black;
}
