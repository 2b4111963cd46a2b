// Stand-in for the engine's UI MaskableGraphic so that the game's scripts run without it.
namespace UnityEngine.UI;

public abstract class MaskableGraphic : Graphic
{
}
