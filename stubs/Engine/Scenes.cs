// Stand-in for the Unity engine (scenes, analytics) so the game's scripts run without it.
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine.SceneManagement
{
	public struct Scene
	{
		internal Scene(string name) => this.name = name;
		public string name { get; }
	}

	public static class SceneManager
	{
		internal static string active = "Loader";

		public static Scene GetActiveScene() => new Scene(active);

		// At the end of the frame (of the next frame when called between frames); see EngineHost.
		public static void LoadScene(string sceneName)
		{
			EngineHost.Write("LoadScene: " + sceneName);
			EngineHost.nextScene = sceneName;
		}
	}
}

namespace UnityEngine.Analytics
{
	public enum AnalyticsResult
	{
		Ok, NotInitialized, AnalyticsDisabled, TooManyItems, SizeLimitReached, TooManyRequests, InvalidData, UnsupportedPlatform
	}

	// Writes the event to the log.
	public static class Analytics
	{
		public static AnalyticsResult CustomEvent(string customEventName, IDictionary<string, object> eventData)
		{
			EngineHost.Write("Analytics: " + customEventName + " {" + string.Join(", ", (eventData ?? new Dictionary<string, object>()).Select(p => p.Key + ": " + p.Value)) + "}");
			return AnalyticsResult.Ok;
		}
	}
}
