// Stand-in for the engine's UI Button so that the game's scripts run without it.
using UnityEngine.Events;

namespace UnityEngine.UI;

public class Button : Selectable
{
	// Wired by the scene (host); a press is onClick.Invoke().
	public UnityEvent onClick = new UnityEvent();
}
