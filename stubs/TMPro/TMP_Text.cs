// Stand-in for TextMeshPro's TMP_Text so that the game's scripts run without it.
using UnityEngine.UI;

namespace TMPro;

public abstract class TMP_Text : MaskableGraphic
{
	public string text = "";
}
