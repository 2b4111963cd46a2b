// Stand-in for the engine's UI Image so that the game's scripts run without it.
namespace UnityEngine.UI;

public class Image : MaskableGraphic
{
	public Sprite sprite;
}
