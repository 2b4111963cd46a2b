// Stand-in for the portal SDK's stat result so that the game's scripts run without it.
namespace LeChuckAPI.Api;

public class StatPut
{
	public string stat;
	public int value;
}
