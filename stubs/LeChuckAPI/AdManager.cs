// Stand-in for the portal SDK's ad manager so that the game's scripts run without it.
using UnityEngine;

namespace LeChuckAPI.Ad;

public class AdManager
{
	public void FBLogLevelCompletedEvent(int levelNumber) => Debug.Log("LeChuck FBLogLevelCompletedEvent " + levelNumber);
}
