// Stand-in for TextMeshPro's TextMeshPro so that the game's scripts run without it.
namespace TMPro;

public class TextMeshPro : TMP_Text
{
}
