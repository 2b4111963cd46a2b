// Stand-in for the portal SDK LeChuckAPI so that the game's scripts run without it.
namespace LeChuckAPI;

public class LeChuckAPI
{
	static LeChuckAPI instance;

	public global::LeChuckAPI.Api.ApiClient api = new global::LeChuckAPI.Api.ApiClient();

	public static LeChuckAPI getInstance() => instance ??= new LeChuckAPI();

	// For the host's reset between runs: the next getInstance() starts afresh.
	internal static void Clear() => instance = null;
}
