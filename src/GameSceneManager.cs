using UnityEngine;

/// <summary>
/// Base of the scene managers. It hands a play-level manager to GameManager, so the scripts of
/// the scene find it there from their Awake on.
/// </summary>
public abstract class GameSceneManager : MonoBehaviour
{
	public bool debug = false;

	protected virtual void Awake()
	{
		GameManager.Instance.gameScenePlayLevelManager = this as GameScenePlayLevelManager;
	}

	public virtual void Start()
	{
	}

	protected void log(string msg)
	{
		if (debug)
		{
			Debug.Log(msg);
		}
	}

	protected void logWarning(string msg)
	{
		Debug.LogWarning(msg);
	}
}
