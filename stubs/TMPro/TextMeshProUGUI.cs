// Stand-in for TextMeshPro's TextMeshProUGUI so that the game's scripts run without it.
namespace TMPro;

public class TextMeshProUGUI : TMP_Text
{
}
