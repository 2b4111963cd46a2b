using System.Collections.Generic;

/// <summary>
/// The uids of the dialogues already shown in one level.
/// </summary>
public class DisplayedDialogues
{
	protected int level = 0;
	protected List<string> uids = new List<string>();

	public int GetLevel()
	{
		return level;
	}

	/// <summary>
	/// Clears the record and ties it to GameManager's current level.
	/// </summary>
	public void Reset()
	{
		uids.Clear();
		level = GameManager.Instance.currentLevel;
	}

	public bool AlreadyDisplayed(Dialogue dialogue)
	{
		return uids.Contains(dialogue.GetUid());
	}

	public void AddDialogue(Dialogue dialogue)
	{
		if (!AlreadyDisplayed(dialogue))
		{
			uids.Add(dialogue.GetUid());
		}
	}
}
