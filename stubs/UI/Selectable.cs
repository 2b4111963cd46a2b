// Stand-in for the engine's UI Selectable so that the game's scripts run without it.
namespace UnityEngine.UI;

public class Selectable : MonoBehaviour
{
	Image targetImage;

	// The Image set here, else the one on the same GameObject.
	public Image image
	{
		get => targetImage != null ? targetImage : GetComponent<Image>();
		set => targetImage = value;
	}
}
