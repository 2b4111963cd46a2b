using UnityEngine;
using UnityEngine.SceneManagement;

/// <summary>
/// The start: plays the host's part for the first scene, the loader, and runs the engine loop
/// until the loader fades to the next scene. The engine log is printed as it runs.
/// </summary>
public static class Program
{
	public static int Main()
	{
		EngineHost.Reset(FirstScene.name);
		LoaderMenuManager loader = FirstScene.Build();

		EngineHost.RunUntil(() => loader.logo.sprite != null, 30f);
		GameManager gameManager = GameManager.Instance;
		Debug.Log("Locale chosen: " + gameManager.locale + (gameManager.isConnected ? " (online)" : " (offline)"));

		if (EngineHost.RunUntil(() => loader.panelTip.activeSelf, 5f))
		{
			Debug.Log("Tip shown: " + (loader.tipEnglish.activeSelf ? "English" : "Spanish"));
		}

		bool moved = EngineHost.RunUntil(() => SceneManager.GetActiveScene().name != FirstScene.name, 30f);
		Debug.Log("Next scene: " + SceneManager.GetActiveScene().name);
		return moved ? 0 : 1;
	}
}
