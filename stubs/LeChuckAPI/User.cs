// Stand-in for the portal SDK's user so that the game's scripts run without it.
namespace LeChuckAPI.Api;

public class User
{
	public bool isGuest;
	public string uid;
	public int level;
	public string avatarBig;
}
