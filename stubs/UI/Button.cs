// Stand-in for the engine's UI Button so that the game's scripts run without it.
namespace UnityEngine.UI;

public class Button : Selectable
{
}
