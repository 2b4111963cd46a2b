// Stand-in for the engine's UI Graphic so that the game's scripts run without it.
namespace UnityEngine.UI;

public abstract class Graphic : MonoBehaviour
{
	public Color color = Color.white;
}
