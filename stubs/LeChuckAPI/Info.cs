// Stand-in for the portal SDK's session info so that the game's scripts run without it.
namespace LeChuckAPI.Api;

public class Info
{
	public bool isInternal;
	public string unityApiVersion;
}
