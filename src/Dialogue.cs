/*
 * Serializable data for one conversation, which DialogueManager plays line by line. Each Line
 * names a speaker by role uid, may override the visual context, holds sentences per locale and may
 * fire a trigger when closed. The dialogue also has its own trigger and callback, fired when it
 * ends. The completed flag and the uid are set at runtime, by DialogueManager and DialogueTrigger.
 */
using UnityEngine;
using UnityEngine.Events;

[System.Serializable]
public class Dialogue
{
    [System.Serializable]
    public class TriggerWithTileParam : UnityEvent<TileEvent>
    {
    }
    public TriggerWithTileParam onCompleteTrigger;
    public UnityAction onCompleteCallback;

    [HideInInspector]
    public bool completed = false;
    public bool allowRepetition = false;
    public bool skipInGameplay = false;

    protected string uid = string.Empty;

    public Line[] lines;
    /// <summary>
    /// The empty value marks a fallback entry, used when no entry matches the requested locale.
    /// </summary>
    public enum Locale
    {
        empty, es, en
    }

    [System.Serializable]
    public class LocalizedSentence
    {
        public Dialogue.Locale locale;
        [TextArea(2, 4)]
        public string text = string.Empty;
    }

    [System.Serializable]
    public class LocalizedSprite
    {
        public Dialogue.Locale locale;
        public Sprite sprite;
    }

    [System.Serializable]
    public class Line
    {
        public DialogueContext dialogContext;
        public string roleUid;
        public LocalizedSentence[] localizedSentences;
        public TriggerWithTileParam onCompleteTrigger;
        public bool canSkip = true;
    }

    public void SetUid(string uid)
    {
        this.uid = uid;
    }

    public string GetUid()
    {
        return uid;
    }
}
